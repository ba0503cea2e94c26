using System;

// The start: builds the scene, hosts, then turns each line of standard input into input or frames
Scene scene = new Scene();
Console.WriteLine(scene.Status());
for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
{
    string status = scene.Command(line);
    if (status != null)
    {
        Console.WriteLine(status);
    }
}
