using System;

// The player's own settings
[Serializable]
public class GameSettings
{
    public float lookSensitivity = 1f;
}
