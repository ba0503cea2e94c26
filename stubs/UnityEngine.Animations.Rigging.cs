// Stand-in for Unity's Animation Rigging package: a constraint keeps its weight; no rig is solved.
namespace UnityEngine.Animations.Rigging
{
    public class ChainIKConstraint : Behaviour
    {
        public float weight = 1f;
    }
}
