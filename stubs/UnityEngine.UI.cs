// Stand-in for Unity's UI package (UnityEngine.UI): an Image keeps its colour; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color;
    }
}
