using UnityEngine;

public class CrosshairController : MonoBehaviour
{
    public RectTransform crosshair;

    // The crosshair grows with the spread
    public void SetCrosshairSpread(float spread)
    {
        crosshair.sizeDelta = new Vector2(spread, spread);
    }
}
