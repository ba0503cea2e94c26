using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public CrosshairController crosshairController;
    public Image overlay;                   // Full-screen image for the death and hurt overlays

    public void SetDeathOverlay(Color color)
    {
        overlay.color = color;
    }
}
