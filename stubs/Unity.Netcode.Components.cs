// Stand-in for Unity Netcode's components: NetworkTransform keeps nothing in step, as one process holds every object.
namespace Unity.Netcode.Components
{
    public class NetworkTransform : NetworkBehaviour { }
}
