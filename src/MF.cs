using UnityEngine;

// Miscellaneous functions
public static class MF
{
    // Who a projectile may damage
    public enum TargetType
    {
        Players,
        Enemies,
        Both,
    }

    // The first descendant with the tag, else null
    public static Transform FindChildWithTag(Transform parent, string tag)
    {
        foreach (Transform child in parent)
        {
            if (child.CompareTag(tag))
            {
                return child;
            }
            Transform found = FindChildWithTag(child, tag);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
