using System;

// A player's standing in the match
[Serializable]
public class PlayerMatchInfo
{
    public int gold;
    public int score;
}
