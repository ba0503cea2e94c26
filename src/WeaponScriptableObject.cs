using UnityEngine;

// A weapon: its models, how it fires, its spread and its recoil
public class WeaponScriptableObject : ScriptableObject
{
    // Each weapon type has one ammo reserve
    public enum WeaponType
    {
        Rifle,
        Launcher,
        Melee,
    }

    [Header("Models")]
    public GameObject gunPrefab;            // Held model, with a "Shootpoint" tagged child
    public GameObject projectilePrefab;

    [Header("Type")]
    public WeaponType weaponType;
    public bool isAutomatic;
    public bool isMelee;
    public bool isProjectile;
    public bool isOneHanded;
    public bool canScope;
    public float scopeFov;

    [Header("Firing")]
    public float fireRate;                  // Shots per second
    public float windup;                    // Seconds between pulling the trigger and the shot
    public int bulletsPerShot = 1;
    public float range;
    public float damage;
    public float projectileSpeed;
    public int magazineCount;
    public int curMagazineCount;
    [HideInInspector]
    public float shotTimer;

    [Header("Spread")]
    public float baseSpread;
    public float maxSpread;
    public float spreadGain;
    public float scopedSpreadMultiplier;
    public float spreadDecay;
    public float spreadLinearFalloff;
    public float spreadExponentialFalloff;

    [Header("Recoil")]
    public float recoil;
    public float recoilSway;
    public float recoilDecay;
    public float recoilBackOffset;
    public float recoilBackTilt;
    public float recoilBackwardsTime;
    public float recoilForwardsTime;

    [Header("Sound")]
    public string shootSoundID;
}
