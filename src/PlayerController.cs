using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine.Animations.Rigging;
using Random = UnityEngine.Random;

public class PlayerController : NetworkBehaviour, IHealth
{
    // Look - Movement Settings
    public float lookSensitivity = 300f;
    public float moveSpeed = 6f;
    public float jumpForce = 10f;
    // Stamina - Regen - In Air Control 
    public float maxStamina;           // Maximum stamina value
    public float staminaRegen;         // The amount of stamina to regenerate per second
    public float inAirControlMultiplier; // Multiplier for how much the player can move in the air
    // FOV Settings
    public float fovSmoothing; // How long it takes for the fov to effect our field of view
    public float speedCutoffFOV; // The event that needs to happen for the FOV to change
    // What is the max health the player can have
    public float maxHealth = 20f;
    public float fov = 110f;
    public NetworkVariable<int> curGlobalWeaponIndex = new NetworkVariable<int>(0, readPerm: NetworkVariableReadPermission.Everyone, writePerm: NetworkVariableWritePermission.Owner);
    public Dictionary<WeaponScriptableObject.WeaponType, int> ammo = new Dictionary<WeaponScriptableObject.WeaponType, int>();

    // Dash
    public float dashStaminaCost; // Cost of dashing in stamina
    private bool isDashing;
    [Header("Dash Settings")]
    public float dashDuration = 0.5f; // Duration of the dash in seconds
    private Vector3 dashDirection; // Direction of the dash
    public float dashVelocity = 20f; // Speed of the dash
    public float dashFov = 140f;

    [Header("Slide Settings")]
    public ParticleSystem slideEffect;
    public Transform SlideParent;
    public float slideDecay; // The Lerp in a velocity vector for sliding
    public float slideLinearFalloff; // Linear falloff speed for sliding velocity
    public float slideExponentialFalloff; // Exponential falloff speed for sliding velocity

    [Header("Shoot Settings")]
    public LayerMask shootLayerMask; // What the raycast for shooting can hit

    // The current gun running. - the animation, the shoot stuff
    public WeaponScriptableObject curGun;
    public int curWeaponIndex; // Maps to the inventory slot weapon we are currently running an instance of

    // This we can shoot the raycast for guns
    private List<CameraForce> cameraForces = new List<CameraForce>();
    public Transform shootPoint;
    private float recoilProgress;

    [Header("References")]
    // refrences used in the player controller
    public Transform cameraHolder;
    public Transform gunHolder;
    public Animator anim;
    // The player that is rendered to other players
    public Transform thirdPersonParent;
    private Camera cam;
    public RagdollController rc;
    public GameObject shootEffect;
    // Mesh to render when we are the local player
    public Mesh armMesh;

    // Sounds
    public AudioSource slideSoundEffect;

    // Player inventory
    [Header("Inventory")]
    // Inventory that stores our items, weapons, deployables, utility items
    public List<DeployableSO> deployables;
    public List<WeaponScriptableObject> weapons;
    public List<UtilityItemSO> utilityItems;
    private int maxWeaponCount = 3;			// The max weapon count our players weapons cannot exceed
    // Armor
    [HideInInspector]
    public CharacterController cc;
    
    // Instance of the held weapon model
    private Transform curGunPrefab;
    private SkinnedMeshRenderer thirdPersonRend;
    private Collider[] thirdPersonColliders;
    
    private Animator thirdPersonAnim;
    
    // Used to animate our hands for our arm model see PlayerController.cs OnMove
    private Vector2 moveInput;
    private Vector2 lookInput;
    private float cameraPitch;
    private float playerYaw;
    [Header("IK Settings")]
    public ChainIKConstraint leftHandIK;        // IK Rig that is used to display the guns being held with both hands
    // Player death and dying bools
    // Player pressed inputs
    [HideInInspector]
    public bool isDead;
    [HideInInspector]
    public bool isFrozen;
    private bool isReloading;
    private bool isGrounded;
    private bool fireInput;
    private bool scopeInput;
    private float healCooldown;
    private bool isScoped;
    private float timeSinceJump;
    private bool slideInput;
    // FOV changing var
    private float targetFov;

    // Current spread
    private float curSpread;
    // Player stamina bar
    [HideInInspector]
    public float curStamina;
    // Movement update vars
    private bool isSliding;
    private Vector3 playerVelocity;
    private float verticalVelocity;
    private Vector3 inAirVelocity;
    private Vector3 slideVelocity;
    private Vector3 velocityTransient;

    // Define Enum Player States
    public enum PlayerMovementState
    {
        Walking,
        InAir,
        Sliding,
        Dashing,
    }
    public PlayerMovementState curMovementState;


    //networked health that updates on servers
    public NetworkVariable<float> health { get; set; }
    public void Awake()
    {
        health = new NetworkVariable<float>(maxHealth);
        // Every weapon type starts with an empty reserve
        foreach (WeaponScriptableObject.WeaponType type in System.Enum.GetValues(typeof(WeaponScriptableObject.WeaponType))) ammo[type] = 0;
        // Start the player with max energy
        curStamina = maxStamina;
    }
    // Subscribe to network variable changes
    public override void OnNetworkSpawn()
    {
        curGlobalWeaponIndex.OnValueChanged += GlobalWeaponIndexChanged;
        health.OnValueChanged += OnHealthChange;
        // Register the player under its client id
        GameManager.instance.players[(int)OwnerClientId] = this;
        GameManager.instance.playerMatchInfos[(int)OwnerClientId] = new PlayerMatchInfo();
    }

    private void Start()
    {
        cc = GetComponent<CharacterController>();
        thirdPersonRend = thirdPersonParent.GetComponentInChildren<SkinnedMeshRenderer>();
        thirdPersonAnim = thirdPersonParent.GetComponent<Animator>();
        thirdPersonColliders = thirdPersonParent.GetComponentsInChildren<Collider>();
        cam = cameraHolder.GetComponentInChildren<Camera>();

        if (IsServer)
        {
            health.Value = maxHealth;
        }

        // Remote copies keep their camera, listener and input off so each client has exactly one
        // of each.
        if (!IsLocalPlayer)
        {
            //Camera
            GetComponentInChildren<Camera>().enabled = false;
            GetComponentInChildren<AudioListener>().enabled = false;
            slideEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            return;
        }

        // Enable player input only on the player that is local to the client
        GetComponent<PlayerInput>().enabled = true;
        
        // The local player sees only arms on its camera. Its body colliders are turned off so rays
        // cast from inside the body don't stop on it.
        thirdPersonRend.sharedMesh = armMesh;
        thirdPersonParent.parent = cameraHolder;
        
        foreach(Collider c in thirdPersonColliders)
        {
            c.enabled = false;
        }

        
    }

    private void Update()
    {
        if (curGun == null && IsLocalPlayer)
        {
            ChangeWeapon(curWeaponIndex);
        }

        // As long as curGunPrefab is  not set
        if (curGunPrefab == null)
        {
            UpdateHeldWeapon();
        }

        // When this player dies
        if (this.health.Value <= 0 && !isDead)
        {
            this.Die();
        }

        // The player is resuming play
        if(this.health.Value > 0 && isDead)
        {
            this.Respawn();
        }

        // Changes world state of the player
        if (!IsLocalPlayer)
        {
            return;
        }

        // This section contains all local player changes that need to be made

        // Camera movement
        this.CameraMovementUpdate();

        // Firing logic
        curGun.shotTimer -= Time.deltaTime;

        if(fireInput && curGun.shotTimer <= 0 && curGun.isAutomatic && !isReloading && !isDead)
        {
            StartFire();
        }

        isReloading = anim.GetCurrentAnimatorStateInfo(0).IsTag("Reloading");
        // WeaponAiming
        isScoped = scopeInput && !isReloading && !isDashing && curGun.canScope;

        anim.SetBool("IsScoped", isScoped);

        // Set Field Of View
        if(isScoped)
        {
            // The step is Time.deltaTime / fovSmoothing degrees, so fovSmoothing is seconds per
            // degree. For example, 0.01 gives 100 degrees per second.
            cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, curGun.scopeFov, Time.deltaTime / fovSmoothing);
        }
        else
        {
            cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, targetFov, Time.deltaTime / fovSmoothing);
        }

        // Movement
        Vector3 tempVelocity = cc.velocity;
        tempVelocity.y = 0;
        if (tempVelocity.magnitude > speedCutoffFOV)
        {
            targetFov = dashFov;
        }
        else 
        {
            targetFov = fov;
        }


        // Timers
        timeSinceJump += Time.deltaTime;
        healCooldown -= Time.deltaTime;
        // The ray starts 1 unit above the pivot, so ground counts as found within 0.2 below it.
        // Only jumping and the camera drop use this check; movement uses cc.isGrounded.
        isGrounded = Physics.Raycast(transform.position + Vector3.up, Vector3.down, 1.2f);

        // Camera Slide Movement
        if (slideInput && isGrounded)
        {
            Vector3 cameraPosition = cameraHolder.localPosition;
            // At 10 units per second, dropping from 1.8 to 1 takes 0.08 s.
            cameraPosition.y = Mathf.MoveTowards(cameraHolder.localPosition.y, 1f, Time.deltaTime * 10);
            cameraHolder.localPosition = cameraPosition;
        }
        // Not Sliding
        else
        {
            Vector3 cameraPosition = cameraHolder.localPosition;
            cameraPosition.y = Mathf.MoveTowards(cameraHolder.localPosition.y, 1.8f, Time.deltaTime * 10);
            cameraHolder.localPosition = cameraPosition;
        }

        // Update the spread
        float baseSpread = curGun.baseSpread;
        if (isScoped)
        {
            baseSpread *= curGun.scopedSpreadMultiplier;
        }

        // Spread recovers toward base in three stages: proportional, linear, then a step scaled by
        // base/current. With base 1 and current 4, the last step runs at a quarter of
        // spreadExponentialFalloff. The equality test avoids 0/0 when both are zero.
        curSpread = Mathf.Lerp(curSpread, baseSpread, Time.deltaTime * curGun.spreadDecay);
        curSpread = Mathf.MoveTowards(curSpread, baseSpread, Time.deltaTime * curGun.spreadLinearFalloff);
        curSpread = Mathf.MoveTowards(curSpread, baseSpread, Time.deltaTime * (baseSpread == curSpread ? 1 : baseSpread / curSpread) * curGun.spreadExponentialFalloff);
        // Update UI for crosshair


        float crosshairScale = 5;
        GameManager.instance.uiManager.crosshairController.SetCrosshairSpread(curSpread * crosshairScale);
        curStamina = Mathf.MoveTowards(curStamina, maxStamina, staminaRegen * Time.deltaTime);

        if (isSliding && !slideEffect.isPlaying)
        {
            slideEffect.Play();
            slideSoundEffect.Play();
        }
        else if (slideEffect.isPlaying && isSliding == false)
        {
            slideEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            slideSoundEffect.Pause();
        }

        // Update slide direction
        SlideParent.transform.rotation = quaternion.LookRotationSafe(dashDirection, Vector3.up);

        // Recoil
        recoilProgress += Time.deltaTime;
        RecoilUpdate();
        
        // Update move
        MovementUpdate();
    }

    /// <summary>
    /// The weapon comes from the replicated global index, so this also works on copies that don't
    /// own the player. Only the shoot point's local position is copied.
    /// </summary>
    private void UpdateHeldWeapon()
    {
        // Instantiate the 3D model for the held weapon
        curGunPrefab = Instantiate(GameManager.instance.allWeapons[curGlobalWeaponIndex.Value].gunPrefab, gunHolder).transform;
        Transform newShootPoint = MF.FindChildWithTag(curGunPrefab, "Shootpoint");

        if (newShootPoint != null)
        {
            shootPoint.localPosition = newShootPoint.localPosition;
        }

        if (GameManager.instance.allWeapons[curGlobalWeaponIndex.Value].isOneHanded)
        {
            leftHandIK.weight = 0;
        }
        else
        {
            leftHandIK.weight = 1;
        }
    }

    /// <summary>
    /// The holder kicks back with an exponential ease over recoilBackwardsTime, then returns
    /// linearly over recoilForwardsTime. Lerp clamps t2 at 1, so afterwards it rests at zero.
    /// </summary>
    private void RecoilUpdate()
	{
        if (curGun == null || curGun.isMelee) return;
		
        Vector3 backwardStartPos = new Vector3(0, 0, -curGun.recoilBackOffset);
        Quaternion backwardStartRot = Quaternion.Euler(-curGun.recoilBackTilt, 0, 0);
		
        float t = recoilProgress / curGun.recoilBackwardsTime;
        float t2 = (recoilProgress - curGun.recoilBackwardsTime) / curGun.recoilForwardsTime;
		
        gunHolder.localPosition = Vector3.zero;
        if (recoilProgress < curGun.recoilBackwardsTime)
        {
            gunHolder.localPosition = Vector3.Lerp(Vector3.zero, backwardStartPos, Easings.EaseOutExpo(t));
            gunHolder.localRotation = Quaternion.Lerp(quaternion.identity, backwardStartRot, Easings.EaseOutExpo(t));
        }   
        if (recoilProgress >= curGun.recoilBackwardsTime)
        {
            gunHolder.localPosition = Vector3.Lerp(backwardStartPos, Vector3.zero, t2);
            gunHolder.localRotation = Quaternion.Lerp(backwardStartRot, quaternion.identity, t2);
        }
    }

    // Code Related to updating the camera - rotation of the camera (pitch and transform handled by code here)
    private void CameraMovementUpdate()
    {
        // Don't move the camera when we are dead or frozen
        if (isFrozen || isDead)
        {
            return;
        }

        // Sensitivity of the camera
        float modifiedSensitivity = lookSensitivity;
        if (isScoped)
        {
            // Scale the sensitivity down with the zoomed field of view
            modifiedSensitivity *= cam.fieldOfView / fov;
        }

        // The player's own sensitivity and the settings value multiply together.
        cameraPitch -= lookInput.y * Time.deltaTime * modifiedSensitivity * GameManager.instance.settingsManager.gameSettings.lookSensitivity;

        // Handles the camera Force when player is shooting gun.
        List<CameraForce> newForces = new List<CameraForce>();
        
        // The List indexer returns a copy of the struct, so each surviving force is rebuilt into a
        // new list instead of being changed in place. A force shifts the view in proportion to its
        // remaining lifetime, and the lifetime falls by decay per second. For example, lifetime 1
        // with decay 2 fades out over 0.5 s.
        for (int i = 0; i < cameraForces.Count; i++)
        {
            cameraPitch -= cameraForces[i].force.y * Time.deltaTime * cameraForces[i].lifetime * 10;
            playerYaw -= cameraForces[i].force.x * Time.deltaTime * cameraForces[i].lifetime * 10;

            if (cameraForces[i].lifetime > 0f)
            {
                // Keep the force alive with a reduced lifetime
                newForces.Add(new CameraForce(cameraForces[i].force, cameraForces[i].decay, Mathf.MoveTowards(cameraForces[i].lifetime, 0f, Time.deltaTime * cameraForces[i].decay)));
            }
        }

        cameraForces = newForces;

        // The clamp stops the camera from flipping past straight up or straight down.
        cameraPitch = Mathf.Clamp(cameraPitch, -90, 90);
        cameraHolder.localRotation = Quaternion.Euler(cameraPitch, 0, 0);
        playerYaw += modifiedSensitivity * Time.deltaTime * lookInput.x * GameManager.instance.settingsManager.gameSettings.lookSensitivity;
        transform.rotation = Quaternion.Euler(new Vector3(0, playerYaw, 0));
    }

    // Player Movement Update
    private void MovementUpdate()
    {
        // Don't move the player when we are dead or frozen
        if (isFrozen || isDead || !IsOwner)
        {
            return;
        }

        RaycastHit hit;
        Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 2.0f);
        Vector3 forward = transform.forward * moveInput.y + transform.right * moveInput.x;
        // The input is tilted by a rotation whose up axis follows the ground normal, so walking
        // follows slopes.
        forward = Quaternion.LookRotation(Vector3.forward, hit.normal) * forward;

        // This untilted direction drives air control.
        Vector3 regularForward = transform.forward * this.moveInput.y + transform.right * moveInput.x;

        // Decreases speed when reloading and aiming
        float speed = 1f;
        if (isScoped || isReloading)
        {
            speed = speed * 0.5f;
        }

        // Vertical velocity - handling jump - does not apply friction in the air.
        if (cc.isGrounded && verticalVelocity <= 0f)
        {
            // A steady downward push keeps the CharacterController touching the ground so
            // cc.isGrounded stays true. The <= 0 test stops it from overwriting a jump on the
            // takeoff frame.
            verticalVelocity = -9.81f;
        }
        else
        {
            verticalVelocity -= 9.81f * Time.deltaTime;
        }
       
        // Handle changing state
        if (cc.isGrounded && slideInput)
        {
            curMovementState = PlayerMovementState.Sliding;
        }
        else if(isDashing)
        {
            curMovementState = PlayerMovementState.Dashing;
        }
        else if (!cc.isGrounded)
        {
            curMovementState = PlayerMovementState.InAir;
        }
        else
        {
            curMovementState = PlayerMovementState.Walking;
        }

        isSliding = false;


        // Simple state machine to calculate the velocity for each movement state
        switch (curMovementState)
        {
            // Player in Air move state
            case PlayerMovementState.InAir:
                Vector3 tempVelocity = inAirVelocity;
                tempVelocity.y = 0;
                // Player in air state
                if (tempVelocity.magnitude < moveSpeed + 1f)
                {
                    tempVelocity = regularForward * moveSpeed * inAirControlMultiplier;
                }
                tempVelocity.y = verticalVelocity;
                cc.Move( tempVelocity * Time.deltaTime);
                break;

            // Slide Move State
            case PlayerMovementState.Sliding:
                isSliding = true;
                // Vertical speed is removed before decaying so falling doesn't feed the horizontal
                // falloff, and it is put back after.
                slideVelocity.y = 0;
                // Decrement of the slide vector velocity
                slideVelocity = Vector3.Lerp(slideVelocity, Vector3.zero, slideDecay * Time.deltaTime);
                slideVelocity = Vector3.MoveTowards(slideVelocity, Vector3.zero, slideLinearFalloff * Time.deltaTime);
                // Dividing by the magnitude makes this step grow as the slide slows. A zero vector
                // already equals the target, so MoveTowards returns it unchanged.
                slideVelocity = Vector3.MoveTowards(slideVelocity, Vector3.zero, (slideExponentialFalloff * Time.deltaTime) / slideVelocity.magnitude);
                slideVelocity.y = verticalVelocity;
                cc.Move(slideVelocity * Time.deltaTime);
                break;

            // Dashing
            case PlayerMovementState.Dashing:
                // A dash keeps the direction captured at its start and ignores move input.
                forward = dashDirection;
                forward = Quaternion.LookRotation(Vector3.forward, hit.normal) * forward;
                this.playerVelocity = forward * dashVelocity;
                playerVelocity.y = verticalVelocity;
                cc.Move(this.playerVelocity * Time.deltaTime);
                
                break;

            // Regular Walking -- Grounded
            case PlayerMovementState.Walking:
                playerVelocity = forward * moveSpeed * speed;
                playerVelocity.y = verticalVelocity;
                cc.Move(playerVelocity * Time.deltaTime);
                break;
        }

        // playerVelocity is written only in the Walking and Dashing states, so this keeps the last
        // walk or dash velocity. Slides and jumps inherit it.
        velocityTransient = playerVelocity;
    }

    private void OnSlide(InputValue value)
    {
        slideInput = value.isPressed;
        // This runs on both press and release. Ending the dash lets dash speed carry into the
        // slide.
        slideVelocity = velocityTransient;

        EndDash();
    }

    // This controls the firing called by gun start and fire
    private void OnFire(InputValue value)
    {
        if (isFrozen || isDead)
        {
            return;
        }

        fireInput = value.isPressed;
        // Semi-automatic fire happens here; automatic fire repeats from Update.
        if (!curGun.isAutomatic && fireInput && !isReloading)
        {
            // Player needs to reload on emptyMagazine click
            if (curGun.curMagazineCount < 0 && !curGun.isMelee)
            {
                Reload();
                return;
            }

            // Fire once when the gun is ready
            if (curGun.shotTimer <= 0)
            {
                StartFire();
            }
        }
    }

    private void OnScope(InputValue value)
    {
        if (isFrozen || isDead)
        {
            return;
        }
        scopeInput = value.isPressed;
    }

    private void OnReload()
    {
        if (isFrozen || isDead)
        {
            return;
        }
        Reload();
    }

    private void Reload()
    {
        anim.SetTrigger("Reload");

        //Max amount to reload
        int missingRounds = curGun.magazineCount - curGun.curMagazineCount;

        // Do we have rounds to reload?
        if (missingRounds > 0)
        {
            int reloadAmount = Mathf.Min(missingRounds, ammo[curGun.weaponType]);
            curGun.curMagazineCount += reloadAmount;
            ammo[curGun.weaponType] -= reloadAmount;
        }
    }

    // Logic that, handles gun firing
    private void StartFire()
    {
        // The timer is set before the empty check, so even an empty click waits one interval. For
        // example, fireRate 10 gives 0.1 s.
        curGun.shotTimer = 1 / curGun.fireRate;

        // Melee weapons skip the empty check and are never blocked by the magazine count.
        if (curGun.curMagazineCount <= 0 && !curGun.isMelee)
        {
            Reload();
            return;
        }
        curGun.curMagazineCount--;

        if (curGun.isMelee)
        {
            anim.SetTrigger("MeleeAttack");
        }

        if (!curGun.isMelee)
        {
            // Fire runs after windup and reads curGun, aim and spread as they are at that moment,
            // not at the trigger.
            Invoke(nameof(Fire), curGun.windup);
        }
    }

    // Fire is run by startfire, and played the trigger for our "Fire" animation
    public void Fire()
    {
        // Stores the id of an entity we hit
        int hitSoundID = 0;
        bool impactSoundPlayed = false;
        // Fire the gun
        for (int i = 0; i < curGun.bulletsPerShot; i++)
        {
            // Raycast
            RaycastHit hit;
            Vector3 forward = cameraHolder.forward;
            Vector3 randomSpreadSphere = Random.insideUnitSphere;

            if (isScoped)
            {
                // Multiplying the sphere by its own magnitude pulls scoped shots toward the
                // centre. For example, a magnitude of 0.5 with a multiplier of 0.5 becomes 0.125.
                randomSpreadSphere *= randomSpreadSphere.magnitude * curGun.scopedSpreadMultiplier;
            }
            // The random vector is used as Euler degrees. A curSpread of 2 tilts each axis by up
            // to 2 degrees.
            forward = Quaternion.Euler(randomSpreadSphere * curSpread) * forward;
            // Projectile weapons spawn a projectile on the server
            if (curGun.isProjectile)
            {
                // The weapon is sent as its allWeapons index so the server can look up the same
                // asset.
                SpawnProjectileServerRPC(shootPoint.position, Quaternion.Euler(randomSpreadSphere * curSpread) * shootPoint.forward, GameManager.instance.allWeapons.IndexOf(curGun), NetworkManager.Singleton.LocalClientId);
            }
            else if (Physics.Raycast(cameraHolder.transform.position, forward, out hit, curGun.range, shootLayerMask))
            {
                if (!impactSoundPlayed)
                {
                    // Plays once per shot, not once per pellet.
                    GameManager.instance.PlaySound("impact_sound", hit.point, true, 0f); // Manager Handles the server call
                    impactSoundPlayed = true;
                }

                // Hit reg

                Debug.Log("Hit " + hit.transform.name);
                Debug.DrawRay(cameraHolder.position, hit.point - cameraHolder.position, Color.red, 5.0f, false);
                // Skip this ray when we hit ourselves
                if (hit.transform.root == transform)
                {
                    continue;
                }

                //Get entity that was hit
                IHealth damagableEntity = hit.transform.root.GetComponent<IHealth>();
                if (damagableEntity != null)
                {
                    // Targets already at zero health get no damage, no hit sound and no impact
                    // effect.
                    if (damagableEntity.health.Value <= 0)
                    {
                        continue;
                    }

                    if(hitSoundID != 2) { hitSoundID = 1; }
                    float mult = 1f;

                    // The tag is checked on the collider that was hit, not on the root, and it
                    // doubles the damage.
                    if (hit.transform.CompareTag("Head"))
                    {
                        mult = 2f;
                        hitSoundID = 2;
                    }

                    // Call the server to inflict damage
                    damagableEntity.TakeDamage(curGun.damage * mult, this.OwnerClientId, true);
                }

                // Spawn the impact effect
                GameManager.instance.SpawnEffect("impact", hit.point, true); // Manager Handles the server call
            }
        }

        // When the bullets effect for our damageable items both bodyshot and headshot are played.
        if (hitSoundID == 1)
        {
            GameManager.instance.PlaySound("hit", transform.position); // Play the normal hit Sound
        }
        if (hitSoundID == 2)
        {
            GameManager.instance.PlaySound("headshot", transform.position); // Play the head hit sound
        }

        // Apply the camera force
        if (isScoped)
        {
            // The kick applies only while scoped. Horizontal sway is random within ±recoilSway,
            // and vertical kick is 1, both scaled by recoil.
            cameraForces.Add(new CameraForce(new Vector2((Random.value - 0.5f) * 2 * curGun.recoilSway, 1) * curGun.recoil, curGun.recoilDecay, 1f));
        }


        // Play sound - shot for the gun
        GameManager.instance.PlaySound(curGun.shootSoundID, transform.position, true, 0f);

        // Increase spread
        if (!curGun.isMelee)
        {
            anim.SetTrigger("Fire");
            // Each shot adds spreadGain, up to maxSpread.
            curSpread = Mathf.MoveTowards(curSpread, curGun.maxSpread, curGun.spreadGain);
            recoilProgress = 0f;

            // Destroy shoot effect
            Destroy(Instantiate(shootEffect, shootPoint), 2f);
        }

    }
    [ServerRpc(RequireOwnership = false)]
    private void SpawnProjectileServerRPC(Vector3 pos, Vector3 dir, int weaponIndex, ulong originID)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        // We Are on the server
        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            SpawnProjectile(pos, dir, weaponIndex, originID);
        }
    }

    private void SpawnProjectile(Vector3 pos, Vector3 dir, int weaponIndex, ulong originID)
    {
        WeaponScriptableObject so = GameManager.instance.allWeapons[weaponIndex];
        GameObject projectile = Instantiate(so.projectilePrefab, pos, Quaternion.LookRotation(dir));
        projectile.GetComponent<Projectile>().Init(dir, so.projectileSpeed, so.damage, originID, MF.TargetType.Both);
        // Init runs before Spawn so the projectile replicates already set up.
        projectile.GetComponent<NetworkObject>().Spawn();
    }


    // Called when WASD keys are pressed
    private void OnMove(InputValue value)
    {
        moveInput = value.Get<Vector2>();

        SetMoveAnimValuesServerRPC(moveInput);
    }

    [ServerRpc]
    private void SetMoveAnimValuesServerRPC(Vector2 animInput)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }

        // We Are on the server
        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            thirdPersonAnim.SetFloat("X", animInput.x);
            thirdPersonAnim.SetFloat("Y", animInput.y);
        }
    }

    // Called when the mouse moves
    private void OnLook(InputValue value)
    {
        lookInput = value.Get<Vector2>();
    }

    // Called when jump is pressed
    private void OnJump()
    {
        if (isFrozen || isDead)
        {
            return;
        }

        // Only jump when standing on the ground
        if (isGrounded)
        {
            // Only a jump from the ground sets upward speed. The dash is still cancelled and the
            // timer reset either way.
            verticalVelocity = jumpForce;
            inAirVelocity = velocityTransient;
        }

        // Stop dashing
        isDashing = false;

        // Reset the jump timer
        timeSinceJump = 0f;
    }

    // This section handle death and respawning based on our boolean here
    private void Die()
    {
        isDead = true;
        if (IsLocalPlayer)
        {
            // The local player is moved to a random respawn point while dead, and the respawn is
            // scheduled 3 s later. Other clients show a ragdoll.
            transform.position = GameManager.instance.respawnPoints[Random.Range(0, GameManager.instance.respawnPoints.Length)].position;
            GameManager.instance.Invoke(nameof(GameManager.RespawnPlayer), 3f);
            GameManager.instance.uiManager.SetDeathOverlay(new Color(0.5f, 0.5f, 0.5f, 0.8f));
        }
        else
        {
            //Activate ragdoll
            rc.ActivateRagdoll();
        }
    }

    private void Respawn()
    {
        isDead = false;
        if (IsLocalPlayer)
        {
            // Re-equip the current weapon when respawned
            ChangeWeapon(curWeaponIndex);
            // Clear the overlay
            GameManager.instance.uiManager.SetDeathOverlay(new Color(0, 0, 0, 0));
        }
        else
        {
            //Deactivate the ragdoll
            rc.DeactivateRagdoll();
        }
    }

    // This section controls the handling of WEAPON SWAPPING and HEALING

    private void OnWeaponSwap1()
    {
        // Ignore input when the player is dead or frozen
        if (isFrozen || isDead)
        {
            return;
        }
        ChangeWeapon(0);
    }

    private void OnWeaponSwap2()
    {
        if (isFrozen || isDead)
        {
            return;
        }
        ChangeWeapon(1);
    }
    private void OnWeaponSwap3()
    {
        if (isFrozen || isDead)
        {
            return;
        }
        ChangeWeapon(2);
    }
    private void OnWeaponSwap4()
    {
        if (isFrozen || isDead)
        {
            // Do not perform action
            return;
        }
        ConsumeUtility();
    }

    private void OnDeploy()
    {
        if (isFrozen || isDead)
        {
            return;
        }
        DeployDeployable();
    }

    // Interact With Default E inputs
    private void OnInteract()
    {
        RaycastHit hit;
        //Perform a raycast to determine if interactable item. 
        if(Physics.Raycast(cameraHolder.transform.position, cameraHolder.transform.forward, out hit, 5.0f))
        {
            // Call the interface of the thing we are interacting with
            IInteractable hitInteractable = hit.transform.GetComponent<IInteractable>();
            if (hitInteractable != null) // Found an interactable
            {
                // Run the perform logic for interaction 
                hitInteractable.OnInteract();
            }
        }
    }

    // Logic Controls For Ability Management ( Deployables and Player Utilities)
    private void DeployDeployable()
    {
        // Deployables are used first in, first out.
        if (deployables.Count <= 0) { return; }

        GameManager.instance.DeployDeployable(deployables[0], transform.position + transform.forward);
        deployables.RemoveAt(0);
    }

    private void ConsumeUtility()
    {
        // Controls healing
        if (utilityItems.Count > 0 && healCooldown <= 0)
        {
            UtilityItemSO item = utilityItems[0];

            // Call the server to increase health

            this.RestoreHealthServerRPC(item.healthGain);
            utilityItems.RemoveAt(0);

            //Play the heal sound
            GameManager.instance.PlaySound("heal", Vector3.zero);

            healCooldown = 15;

            for (int i =0; i < item.ammoGains.Length; i++)
            {
                // Index i maps to the WeaponType with that value. ammoGains must not be longer
                // than the enum, or the key is missing and the add throws.
                this.ammo[(WeaponScriptableObject.WeaponType)i] += item.ammoGains[i];
            }
        }
    }

    // Counts the weapon slots that hold a weapon
    public int ActiveWeaponCount()
    {
        int count = 0;
        for(int i = 0; i < weapons.Count; i++)
        {
            if(weapons[i] != null)
            {
                count += 1;
            }
        }
        return count;
    }

    /// <summary>
    /// Skips empty slots forward, wrapping at maxWeaponCount, for at most 10 steps. For example,
    /// slots [A, null, C] with a request for 1 land on C. If every slot is empty, curGun stays null
    /// and Update calls this again each frame. weapons must hold at least maxWeaponCount entries,
    /// or indexing throws.
    /// </summary>
    public void ChangeWeapon(int newSlotIndex)
    {
        for (int i = 0; weapons[newSlotIndex] == null && i < 10; i++)
        {
            Debug.Log(newSlotIndex);
            newSlotIndex += 1;
            if (newSlotIndex == maxWeaponCount)
            {
                newSlotIndex = 0;
            }
        }

        curWeaponIndex = newSlotIndex;
        curGun = weapons[curWeaponIndex];

        // For how Multiplayer works
        this.curGlobalWeaponIndex.Value = GameManager.instance.allWeapons.IndexOf(this.curGun);

        // Destroy the currently equipped 3D model before holding a new weapon
        DestroyHeldWeapon();
    }

    void DestroyHeldWeapon()
    {  
        if (curGunPrefab != null)
        {
            Destroy(curGunPrefab.gameObject);
        }

    }

    // Used to control how changing guns is interpreted by the game world. (Controlling Third Person and First Person Weapons within playerController)
    public void GlobalWeaponIndexChanged(int before, int updated)
    {
        // The owner already dropped its model in ChangeWeapon.
        if (!IsOwner)
        {
            DestroyHeldWeapon();
        }
    }

    // HEALTH SYSTEM

    // Damage is a server rule that is then updated across the clients.
    // For that reason this is a [ServerRpc]. 
    [ServerRpc(RequireOwnership =false)]
    private void TakeDamageServerRPC(float damage, ulong originID, bool isPvp = true)
    {
        // We are taking damage, take damage on the server
        if (health.Value <= 0)
        {
            return;
        }

        health.Value -= damage;
        if(health.Value <= 0)
        {
            if (isPvp)
            {
                GameManager.instance.SpawnSoundTargetedClientRPC("kill_player", Vector3.zero, originID);
                GameManager.instance.SpawnEffect("gold", GameManager.instance.players[(int)originID].transform.position + Vector3.up * 1.8f, true);
                // The killer gains gold equal to the victim's current gold total.
                GameManager.instance.AddGold((int)originID, GameManager.instance.playerMatchInfos[(int)this.OwnerClientId].gold);
            } 
            // Award the score to the client that got the kill
            GameManager.instance.IncrementScore((int)originID);
        }
    }

    [ServerRpc]
    public void RestoreHealthServerRPC(float healthGain)
    {
        // Heal up to max health
        health.Value = Mathf.MoveTowards(health.Value, maxHealth, healthGain);
    }

    public void TakeDamage(float damage, ulong originID, bool isPvp)
    {
        this.TakeDamageServerRPC(damage, originID, isPvp);
    }

    // Logic with Dash and Dashing Operation controls
    private void OnDash()
    {
        // Stamina must be strictly above the cost. The dash ends after dashDuration, or earlier on
        // a jump or slide.
        if (!isDashing && curStamina > dashStaminaCost)
        {
            curStamina -= dashStaminaCost;
            GameManager.instance.PlaySound("dash_whoosh", transform.position);
            isDashing = true;
            dashDirection = transform.forward;
            Invoke(nameof(EndDash), dashDuration);
        }
    }

    private void EndDash()
    {
        isDashing = false;
    }

    // Effective Method Changes
    private void OnHealthChange(float before, float after)
    {
        if (IsOwner)
        {
            // Die sets the death overlay instead
            if (before>after && after > 0)
            {
                StartCoroutine("HurtFlash");
            }
        }
    }

    IEnumerator HurtFlash()
    {
        // Flash a red overlay with increasing opacity, then clear it
        GameManager.instance.uiManager.SetDeathOverlay(new Color(1, 0, 0, 0.1f));
        yield return new WaitForSeconds(0.05f);
        GameManager.instance.uiManager.SetDeathOverlay(new Color(1, 0, 0, 0.3f));
        yield return new WaitForSeconds(0.05f);
        GameManager.instance.uiManager.SetDeathOverlay(new Color(1, 0, 0, 0.5f));
        yield return new WaitForSeconds(0.05f);
        // A zero alpha clears the overlay.
        GameManager.instance.uiManager.SetDeathOverlay(new Color(0.5f, 0.5f, 0.5f, 0f));
    }

    // Camera Forces dictate how much the camera kicks when the player is firing their weapon.
    public struct CameraForce
    {
        public Vector2 force;
        public float decay;
        public float lifetime;

        public CameraForce(Vector2 force, float decay, float lifetime)
        {
            this.force = force;
            this.decay = decay;
            this.lifetime = lifetime;
        }
    }
}
