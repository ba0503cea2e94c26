using UnityEngine;

// Easing curves from 0 to 1
public static class Easings
{
    public static float EaseOutExpo(float t)
    {
        return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
    }
}
