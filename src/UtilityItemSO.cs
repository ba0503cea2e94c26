using UnityEngine;

// A consumable that heals and refills ammo
public class UtilityItemSO : ScriptableObject
{
    public float healthGain;
    public int[] ammoGains;                 // Indexed by WeaponScriptableObject.WeaponType
}
