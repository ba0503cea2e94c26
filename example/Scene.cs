using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using WeaponType = WeaponScriptableObject.WeaponType;

// What a Unity scene and its prefabs would hold, art as blank placeholders: the host (client 0) with its
// local player at the origin facing +z, and client 1's player 10 m ahead. Typed commands become input.
public class Scene
{
    public GameManager gameManager;
    public PlayerController local;
    public PlayerController target;
    public WeaponPickup pickup;

    public Scene()
    {
        Engine.Reset();
        BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.center = new Vector3(0, -0.5f, 0);
        ground.size = new Vector3(100, 1, 100);
        new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();

        GameObject managers = new GameObject("GameManager");
        gameManager = managers.AddComponent<GameManager>();
        gameManager.uiManager = managers.AddComponent<UIManager>();
        gameManager.uiManager.crosshairController = managers.AddComponent<CrosshairController>();
        gameManager.uiManager.crosshairController.crosshair = new GameObject("Crosshair").AddComponent<RectTransform>();
        gameManager.uiManager.overlay = new GameObject("Overlay").AddComponent<Image>();
        gameManager.settingsManager = managers.AddComponent<SettingsManager>();
        gameManager.respawnPoints = new[] { new GameObject("RespawnPoint").transform };
        gameManager.respawnPoints[0].position = new Vector3(-20, 0, -20);
        gameManager.sounds = new[] { "impact_sound", "hit", "headshot", "heal", "dash_whoosh", "kill_player", "slide", "rifle_shot", "launcher_shot" }
            .Select(soundName => new AudioClip { name = soundName }).ToList();
        gameManager.effects = new List<GameObject> { Effect("impact"), Effect("gold") };

        GameObject rocket = Prefab("rocket");
        rocket.AddComponent<NetworkObject>();
        rocket.AddComponent<Projectile>();
        gameManager.allWeapons = new List<WeaponScriptableObject>
        {
            new WeaponScriptableObject { name = "rifle", gunPrefab = Model("rifle_model"), weaponType = WeaponType.Rifle,
                isAutomatic = true, canScope = true, scopeFov = 60, fireRate = 10, range = 100, damage = 2, magazineCount = 30, curMagazineCount = 30,
                baseSpread = 0.5f, maxSpread = 3, spreadGain = 0.5f, scopedSpreadMultiplier = 0.5f, spreadDecay = 5, spreadLinearFalloff = 1, spreadExponentialFalloff = 1,
                recoil = 2, recoilSway = 0.5f, recoilDecay = 5, recoilBackOffset = 0.1f, recoilBackTilt = 5, recoilBackwardsTime = 0.05f, recoilForwardsTime = 0.2f, shootSoundID = "rifle_shot" },
            new WeaponScriptableObject { name = "launcher", gunPrefab = Model("launcher_model"), projectilePrefab = rocket, weaponType = WeaponType.Launcher,
                isProjectile = true, fireRate = 2, windup = 0.1f, damage = 5, projectileSpeed = 40, magazineCount = 4, curMagazineCount = 4, baseSpread = 1, spreadDecay = 5,
                recoilBackOffset = 0.2f, recoilBackTilt = 10, recoilBackwardsTime = 0.1f, recoilForwardsTime = 0.4f, shootSoundID = "launcher_shot" },
            new WeaponScriptableObject { name = "knife", gunPrefab = Model("knife_model"), weaponType = WeaponType.Melee,
                isMelee = true, isOneHanded = true, fireRate = 2, baseSpread = 1, spreadDecay = 5 },
        };

        local = Player(0, Vector3.zero, gameManager.allWeapons[0], gameManager.allWeapons[1]);
        local.utilityItems.Add(new UtilityItemSO { name = "medkit", healthGain = 10, ammoGains = new[] { 60, 8, 0 } });
        GameObject turret = Prefab("turret");
        turret.AddComponent<NetworkObject>();
        turret.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
        local.deployables.Add(new DeployableSO { name = "turret", prefab = turret });
        target = Player(1, new Vector3(0, 0, 10), gameManager.allWeapons[0], null);

        GameObject knife = new GameObject("knife_pickup");
        knife.transform.position = new Vector3(3, 1.8f, 0);
        knife.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        pickup = knife.AddComponent<WeaponPickup>();
        pickup.weapon = gameManager.allWeapons[2];

        Engine.Run(0.1f);
    }

    // As the player prefab would be: built inactive, its fields set, then activated and spawned as the client's player
    private PlayerController Player(ulong clientId, Vector3 position, WeaponScriptableObject slot1, WeaponScriptableObject slot2)
    {
        GameObject root = new GameObject("Player" + clientId);
        root.SetActive(false);
        root.transform.position = position;
        root.AddComponent<NetworkObject>();
        root.AddComponent<CharacterController>();
        root.AddComponent<PlayerInput>().enabled = false;
        PlayerController player = root.AddComponent<PlayerController>();
        player.maxStamina = 50;
        player.staminaRegen = 10;
        player.dashStaminaCost = 40;
        player.inAirControlMultiplier = 0.5f;
        player.fovSmoothing = 0.005f;
        player.speedCutoffFOV = 10;
        player.slideDecay = 1;
        player.slideLinearFalloff = 2;
        player.slideExponentialFalloff = 1;
        player.shootLayerMask = ~0;
        player.armMesh = new Mesh { name = "arms" };
        player.weapons = new List<WeaponScriptableObject> { slot1, slot2, null };
        player.utilityItems = new List<UtilityItemSO>();
        player.deployables = new List<DeployableSO>();

        player.cameraHolder = Child("CameraHolder", root.transform, new Vector3(0, 1.8f, 0)).transform;
        GameObject view = Child("Camera", player.cameraHolder, Vector3.zero);
        view.AddComponent<Camera>().fieldOfView = player.fov;
        view.AddComponent<AudioListener>();
        player.gunHolder = Child("GunHolder", player.cameraHolder, Vector3.zero).transform;
        player.anim = player.gunHolder.gameObject.AddComponent<Animator>();
        player.leftHandIK = player.gunHolder.gameObject.AddComponent<ChainIKConstraint>();
        player.shootPoint = Child("ShootPoint", player.gunHolder, Vector3.zero).transform;
        player.shootEffect = Effect("muzzle_flash");

        player.SlideParent = Child("SlideParent", root.transform, Vector3.zero).transform;
        player.slideEffect = Child("slide", player.SlideParent, Vector3.zero).AddComponent<ParticleSystem>();
        player.slideSoundEffect = player.slideEffect.gameObject.AddComponent<AudioSource>();
        player.slideSoundEffect.clip = gameManager.sounds.Find(s => s.name == "slide");

        player.thirdPersonParent = Child("ThirdPerson", root.transform, Vector3.zero).transform;
        player.thirdPersonParent.gameObject.AddComponent<Animator>();
        player.rc = player.thirdPersonParent.gameObject.AddComponent<RagdollController>();
        GameObject body = Child("Body", player.thirdPersonParent, Vector3.zero);
        body.AddComponent<SkinnedMeshRenderer>();
        body.AddComponent<BoxCollider>().center = new Vector3(0, 0.75f, 0);
        body.GetComponent<BoxCollider>().size = new Vector3(1, 1.5f, 1);
        GameObject head = Child("Head", player.thirdPersonParent, new Vector3(0, 1.75f, 0));
        head.tag = "Head";
        head.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        foreach (GameObject part in new[] { body, head })
        {
            part.AddComponent<Rigidbody>().isKinematic = true;
        }

        root.SetActive(true);
        root.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
        return player;
    }

    private static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent;
        child.transform.localPosition = localPosition;
        return child;
    }

    // Prefab templates stay inactive; Instantiate makes active copies
    private static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        return prefab;
    }

    private static GameObject Effect(string name)
    {
        GameObject effect = Prefab(name);
        effect.AddComponent<ParticleSystem>();
        return effect;
    }

    // A held model with its tagged shoot point
    private static GameObject Model(string name)
    {
        GameObject model = Prefab(name);
        Child("Shootpoint", model.transform, new Vector3(0.2f, -0.2f, 0.8f)).tag = "Shootpoint";
        return model;
    }

    // One typed line: "<Action> [x y | 1 | 0]" through the local player's PlayerInput, "hurt <damage>" from client 1,
    // or "wait <seconds>", which runs frames and gives back the status line
    public string Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return null;
        }
        float[] numbers = words.Skip(1).Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
        switch (words[0])
        {
            case "wait":
                Engine.Run(numbers[0]);
                return Status();
            case "hurt":
                local.TakeDamage(numbers[0], 1, true);
                return null;
            default:
                object value = numbers.Length == 2 ? (object)new Vector2(numbers[0], numbers[1]) : numbers.Length == 1 ? numbers[0] : 1f;
                local.GetComponent<PlayerInput>().Send(words[0], value);
                return null;
        }
    }

    public string Status()
    {
        WeaponScriptableObject gun = local.curGun;
        string clients = string.Join(" ", gameManager.playerMatchInfos.Select(p => $"client{p.Key} score {p.Value.score} gold {p.Value.gold}"));
        return FormattableString.Invariant($"t {Time.time:F2} | pos {local.transform.position} forward {local.cameraHolder.forward} {local.curMovementState} | ")
            + FormattableString.Invariant($"health {local.health.Value} stamina {local.curStamina:F1} fov {local.cameraHolder.GetComponentInChildren<Camera>().fieldOfView:F0} | ")
            + $"{gun.name} {gun.curMagazineCount}/{local.ammo[gun.weaponType]} | utility {local.utilityItems.Count} deployables {local.deployables.Count} | "
            + $"overlay {gameManager.uiManager.overlay.color} | {clients} | target health {target.health.Value} dead {target.isDead}";
    }
}
