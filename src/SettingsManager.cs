using UnityEngine;

public class SettingsManager : MonoBehaviour
{
    public GameSettings gameSettings = new GameSettings();
}
