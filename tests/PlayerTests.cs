/*
 * Tests a networked first-person player controller end to end, with no mocks of its parts. Each
 * test starts from the scene built by the field initializer, sends text commands to it through Do,
 * and lets simulated time pass with "wait" commands. It then checks the state of the local and
 * remote PlayerController, the shared weapon assets and the UI. Sounds and effects are checked
 * through console lines captured by Printed.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using WeaponType = WeaponScriptableObject.WeaponType;

// Each test builds the example's scene and drives the local player through its PlayerInput and the frame loop
public class PlayerTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own scene and its own
    /// captured output.
    /// </summary>
    private readonly Scene scene = new Scene();
    private readonly StringWriter output = new StringWriter();
    private PlayerController Local => scene.local;
    private PlayerController Target => scene.target;
    private Color Overlay => scene.gameManager.uiManager.overlay.color;
    private float Crosshair => scene.gameManager.uiManager.crosshairController.crosshair.sizeDelta.x;

    /// <summary>
    /// Sends console output to the writer, so "sound …" and "effect …" lines written during a test
    /// can be checked later with Printed.
    /// </summary>
    public PlayerTests() => Console.SetOut(output);

    /// <summary>
    /// Runs each command in order; a "wait" command is the only way simulated time moves between
    /// input changes.
    /// </summary>
    private void Do(params string[] lines)
    {
        foreach (string line in lines) scene.Command(line);
    }

    private WeaponScriptableObject Weapon(int index) => scene.gameManager.allWeapons[index];
    /// <summary>
    /// Requires a line ending right after the text, so a longer line that starts with the same
    /// words does not match.
    /// </summary>
    private bool Printed(string line) => output.ToString().Contains(line + Environment.NewLine);
    /// <summary>
    /// Lists only direct children, in hierarchy order, which the swap test compares as an exact
    /// array.
    /// </summary>
    private static string[] Children(Transform parent) => parent.Cast<Transform>().Select(child => child.name).ToArray();
    /// <summary>
    /// Allows an error of 0.02 in vector length and prints the actual vector when it fails.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.02f, actual.ToString());
    /// <summary>
    /// Turns right for 0.3 s, stops, then interacts; InteractTakesThePickup shows that interacting
    /// while facing forward picks nothing up.
    /// </summary>
    private void PickUpKnife() => Do("Look 1 0", "wait 0.3", "Look 0 0", "Interact", "wait 0.1");

    [Fact]
    public void SpawnGivesInputAndViewToTheLocalPlayerOnlyAndHoldsSlotOne()
    {
        Assert.True(Local.GetComponent<PlayerInput>().enabled);
        Assert.False(Target.GetComponent<PlayerInput>().enabled);
        // The local player's third-person renderer is expected to show the arm mesh.
        Assert.Same(Local.armMesh, Local.thirdPersonParent.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh);
        Assert.True(Local.GetComponentInChildren<Camera>().enabled);
        Assert.False(Target.GetComponentInChildren<Camera>().enabled);
        Assert.False(Target.GetComponentInChildren<AudioListener>().enabled);
        Assert.Equal(20, Target.health.Value);
        Assert.Same(Weapon(0), Local.curGun);
        Assert.Equal(0.8f, Local.shootPoint.localPosition.z);
        Assert.Contains("rifle_model", Children(Local.gunHolder));
        Assert.Contains("rifle_model", Children(Target.gunHolder));
    }

    [Fact]
    public void LookUsesBothSensitivitiesClampsPitchAndSlowsWhenScoped()
    {
        scene.gameManager.settingsManager.gameSettings.lookSensitivity = 0.5f;
        // Looking right for 0.6 s at this sensitivity should give exactly a quarter turn, and
        // looking up for 2 s should stop at straight up, so pitch is clamped.
        Do("Look 1 0", "wait 0.6", "Look 0 1", "wait 2", "Look 0 0");
        Near(Vector3.right, Local.transform.forward);
        Near(Vector3.up, Local.cameraHolder.forward);
        Do("Scope 1", "wait 0.5", "Look 1 0", "wait 0.6");
        // Expected yaw is 90 degrees from the first turn plus 0.6 × 150 × 60 / 110 ≈ 49.1 degrees
        // while scoped, about 139.1 degrees in total.
        float yaw = (90 + 0.6f * 150 * 60 / 110) * MathF.PI / 180;
        Near(new Vector3(MathF.Sin(yaw), 0, MathF.Cos(yaw)), Local.transform.forward);
    }

    [Fact]
    public void MoveWalksAtMoveSpeedHalfWhenScopedAndSetsTheThirdPersonAnimator()
    {
        Do("Move 0 1", "wait 1");
        // One second of forward input gives 6 units; one more second while scoped adds only 3,
        // which is half speed.
        Assert.Equal(6, Local.transform.position.z, 0.05);
        Assert.Equal(1, Local.thirdPersonParent.GetComponent<Animator>().GetFloat("Y"));
        Do("Scope 1", "wait 1");
        Assert.Equal(9, Local.transform.position.z, 0.05);
    }

    [Fact]
    public void JumpOnlyFromTheGroundFallsBackAndSteersInTheAir()
    {
        Do("Jump", "wait 0.5");
        Assert.True(Local.transform.position.y > 2);
        Assert.Equal(PlayerController.PlayerMovementState.InAir, Local.curMovementState);
        // This second Jump is made in the air and must not add height: after 1.7 s the player is
        // back at y = 0, with forward steering worth 4 to 7 units.
        Do("Move 0 1", "Jump", "wait 1.7");
        Assert.Equal(0, Local.transform.position.y);
        Assert.InRange(Local.transform.position.z, 4, 7);
    }

    [Fact]
    public void SlideLowersTheCameraDecaysSpeedAndPlaysItsEffects()
    {
        Do("Move 0 1", "wait 0.5", "Slide 1", "wait 0.5");
        Assert.Equal(PlayerController.PlayerMovementState.Sliding, Local.curMovementState);
        // While sliding the camera holder drops to height 1, and it returns to 1.8 within 0.2 s of
        // releasing slide.
        Assert.Equal(1, Local.cameraHolder.localPosition.y, 0.01);
        Assert.InRange(Local.cc.velocity.z, 0.5f, 5.5f);
        Assert.True(Local.slideEffect.isPlaying);
        Assert.True(Printed("sound slide"));
        Do("Slide 0", "wait 0.2");
        Assert.False(Local.slideEffect.isPlaying);
        Assert.Equal(1.8, Local.cameraHolder.localPosition.y, 0.01);
    }

    [Fact]
    public void DashCostsStaminaMovesAtDashSpeedWidensTheFovAndIsRefusedWhenShort()
    {
        Do("Dash", "wait 0.3");
        Assert.Equal(140, Local.GetComponentInChildren<Camera>().fieldOfView);
        Assert.True(Printed("sound dash_whoosh"));
        Do("wait 0.3", "Dash", "wait 0.6");
        // Two dashes are expected to add up to about 10 units and leave stamina near 22.
        Assert.Equal(10, Local.transform.position.z, 0.5);
        Assert.Equal(22, Local.curStamina, 0.5);
        Do("wait 2", "Dash", "wait 0.6");
        Assert.Equal(20, Local.transform.position.z, 0.5);
    }

    [Fact]
    public void HitscanDoublesDamageOnTheHeadWithSoundsEffectsSpreadAndRecoil()
    {
        // A 0.04 s press fires a single round. The first shot is a headshot that takes 4 health
        // (20 → 16), and the later body shot takes 2 (16 → 14), so head damage is double.
        Do("Fire 1", "wait 0.04", "Fire 0");
        Assert.Equal(16, Target.health.Value);
        Assert.Equal(29, Weapon(0).curMagazineCount);
        foreach (string line in new[] { "sound headshot", "sound impact_sound", "effect impact", "sound rifle_shot", "effect muzzle_flash" })
        {
            Assert.True(Printed(line), line);
        }
        // Spread shows in the crosshair size, and recoil pushes the gun holder back along z.
        Assert.True(Crosshair > 3);
        Assert.True(Local.gunHolder.localPosition.z < 0);
        Do("wait 1", "Look 0 -1", "wait 0.02", "Look 0 0", "Fire 1", "wait 0.04", "Fire 0");
        Assert.Equal(14, Target.health.Value);
        Assert.True(Printed("sound hit"));
    }

    [Fact]
    public void AutomaticFiresWhileHeldAndSemiAutomaticOncePerPress()
    {
        Do("Fire 1", "wait 0.5", "Fire 0");
        // Holding fire on the automatic rifle for 0.5 s uses 4 to 6 rounds.
        Assert.InRange(Weapon(0).curMagazineCount, 24, 26);
        // The launcher, held for 1 s, fires once; only releasing and pressing again fires a second
        // round.
        Do("WeaponSwap2", "Fire 1", "wait 1");
        Assert.Equal(3, Weapon(1).curMagazineCount);
        Do("Fire 0", "Fire 1", "wait 1");
        Assert.Equal(2, Weapon(1).curMagazineCount);
    }

    [Fact]
    public void ProjectileWeaponSpawnsAProjectileThatDamagesTheTarget()
    {
        // Aims slightly down before firing the launcher; its projectile must take the target from
        // 20 to 15.
        Do("WeaponSwap2", "Look 0 -1", "wait 0.02", "Look 0 0", "wait 0.5", "Fire 1", "wait 0.5");
        Assert.Equal(15, Target.health.Value);
        Assert.True(Printed("sound launcher_shot"));
    }

    private class Enemy : MonoBehaviour, IHealth
    {
        public NetworkVariable<float> health { get; set; } = new NetworkVariable<float>(10);
        public void TakeDamage(float damage, ulong originID, bool isPvp) => health.Value -= damage;
    }

    [Theory]
    [InlineData(MF.TargetType.Both, true, true)]
    [InlineData(MF.TargetType.Players, true, false)]
    [InlineData(MF.TargetType.Enemies, false, true)]
    public void ProjectileDamagesOnlyItsTargetTypeAndEndsOnAnyHit(MF.TargetType targetType, bool hitsPlayer, bool hitsEnemy)
    {
        GameObject enemyObject = new GameObject("enemy");
        enemyObject.transform.position = new Vector3(5, 1, 5);
        enemyObject.AddComponent<BoxCollider>();
        Enemy enemy = enemyObject.AddComponent<Enemy>();
        // One projectile flies forward and one flies right toward the enemy at x = 5. Each must be
        // destroyed within 0.5 s even when its target type means it deals no damage.
        foreach (Vector3 direction in new[] { Vector3.forward, Vector3.right })
        {
            GameObject projectile = UnityEngine.Object.Instantiate(Weapon(1).projectilePrefab, new Vector3(0, 1, 5), Quaternion.LookRotation(direction));
            projectile.GetComponent<Projectile>().Init(direction, 40, 5, 0, targetType);
            projectile.GetComponent<NetworkObject>().Spawn();
            Do("wait 0.5");
            Assert.True(projectile == null);
        }
        Assert.Equal(hitsPlayer, Target.health.Value < 20);
        Assert.Equal(hitsEnemy, enemy.health.Value < 10);
    }

    [Fact]
    public void MeleeWeaponTriggersMeleeAttackAndNeverReloads()
    {
        PickUpKnife();
        // Press, release, wait and press again; the knife must set MeleeAttack and never set
        // Reload.
        Do("Fire 1", "Fire 0", "wait 1", "Fire 1", "wait 0.1");
        Assert.True(Local.anim.GetBool("MeleeAttack"));
        Assert.False(Local.anim.GetBool("Reload"));
    }

    [Fact]
    public void ScopeNarrowsFovAndSpreadAndKicksTheCameraOnFire()
    {
        Do("wait 1");
        float unscoped = Crosshair;
        Do("Scope 1", "wait 1");
        // Scoping sets the field of view to 60 and shrinks the crosshair.
        Assert.Equal(60, Local.GetComponentInChildren<Camera>().fieldOfView);
        Assert.True(Crosshair < unscoped);
        Do("Fire 1", "wait 0.04", "Fire 0", "wait 0.1");
        Assert.True(Local.cameraHolder.forward.y > 0.01f);
        // With base spread set to zero the crosshair must settle to zero, so its size follows
        // spread and nothing else.
        Weapon(0).baseSpread = 0;
        Do("wait 2");
        Assert.Equal(0, Crosshair);
    }

    [Fact]
    public void ReloadMovesRoundsFromTheWeaponTypesReserve()
    {
        Do("Fire 1", "wait 0.3", "Fire 0", "Reload");
        int left = Weapon(0).curMagazineCount;
        Assert.True(left < 30);
        Do("WeaponSwap4", "Reload");
        Assert.Equal(30, Weapon(0).curMagazineCount);
        // The reserve loses exactly the rounds moved; with 25 rounds left it goes 60 → 55.
        Assert.Equal(60 - (30 - left), Local.ammo[WeaponType.Rifle]);
    }

    [Fact]
    public void FiringAnEmptyMagazineReloadsInsteadOfShooting()
    {
        // Firing an empty magazine starts a reload instead of a shot, but the magazine stays at
        // zero until the utility adds reserve ammo.
        Weapon(0).curMagazineCount = 0;
        Do("Fire 1", "wait 0.3", "Fire 0");
        Assert.Equal(0, Weapon(0).curMagazineCount);
        Do("WeaponSwap4", "wait 0.2", "Fire 1", "wait 0.04", "Fire 0");
        Assert.Equal(30, Weapon(0).curMagazineCount);
        // A full reload moves 30 rounds, leaving 60 − 30 = 30 in reserve, and the unchanged target
        // health shows that no round was fired.
        Assert.Equal(30, Local.ammo[WeaponType.Rifle]);
        Assert.Equal(20, Target.health.Value);
    }

    [Fact]
    public void WeaponSwapSkipsEmptySlotsAndOthersSeeTheHeldModelChange()
    {
        Do("WeaponSwap2", "wait 0.1");
        Assert.Same(Weapon(1), Local.curGun);
        Assert.Equal(1, Local.curGlobalWeaponIndex.Value);
        Assert.Equal(new[] { "ShootPoint", "launcher_model" }, Children(Local.gunHolder));
        // Slot three is empty, so this swap ends on Weapon(0).
        Do("WeaponSwap3", "wait 0.1");
        Assert.Same(Weapon(0), Local.curGun);
        // Setting the remote player's network weapon index must rebuild its held model.
        Target.curGlobalWeaponIndex.Value = 1;
        Do("wait 0.1");
        Assert.Equal(new[] { "ShootPoint", "launcher_model" }, Children(Target.gunHolder));
    }

    [Fact]
    public void UtilityHealsUpToMaxAddsAmmoWaitsOutItsCooldownAndNeedsAnItem()
    {
        // Duplicating the first item gives two uses.
        Local.utilityItems.Add(Local.utilityItems[0]);
        Do("hurt 5", "WeaponSwap4");
        Assert.Equal(20, Local.health.Value);
        Assert.Equal(60, Local.ammo[WeaponType.Rifle]);
        Assert.Equal(8, Local.ammo[WeaponType.Launcher]);
        Assert.True(Printed("sound heal"));
        // The second use at 14.8 s is within the cooldown and is refused (health stays 10); it
        // works after 0.3 s more. The third use finds no item, so health stays 15.
        Do("hurt 10", "WeaponSwap4", "wait 14.8", "WeaponSwap4");
        Assert.Equal(10, Local.health.Value);
        Do("wait 0.3", "WeaponSwap4");
        Assert.Equal(20, Local.health.Value);
        Do("hurt 5", "wait 15.1", "WeaponSwap4");
        Assert.Equal(15, Local.health.Value);
    }

    [Fact]
    public void DeployPlacesTheFirstDeployableInFrontUntilNoneIsLeft()
    {
        Do("Deploy", "Deploy");
        // A ray from z = −1 hits the turret at 1.5, so its near face is at z = 0.5; the second
        // Deploy found nothing left.
        Assert.True(Physics.Raycast(new Vector3(0, 0.5f, -1), Vector3.forward, out RaycastHit hit, 5));
        Assert.Equal("turret", hit.transform.name);
        Assert.Equal(1.5f, hit.distance, 0.01);
        Assert.Empty(Local.deployables);
    }

    [Fact]
    public void InteractTakesThePickupIntoTheEmptySlotAndEquipsIt()
    {
        Do("Interact");
        Assert.Equal(2, Local.ActiveWeaponCount());
        PickUpKnife();
        Assert.Equal(3, Local.ActiveWeaponCount());
        Assert.Same(Weapon(2), Local.curGun);
        Assert.True(scene.pickup == null);
        Assert.Equal(0, Local.leftHandIK.weight);
    }

    [Fact]
    public void DamageFlashesTheOwnerAndAKillRewardsTheKiller()
    {
        Do("hurt 5");
        // Damage flashes a red overlay at alpha 0.1 that fades to zero within 0.2 s.
        Assert.Equal(new Color(1, 0, 0, 0.1f), Overlay);
        Do("wait 0.2");
        Assert.Equal(0, Overlay.a);
        // The victim's 7 gold must pass to matchinfo 0 together with one point of score.
        scene.gameManager.playerMatchInfos[1].gold = 7;
        Target.health.Value = 2;
        Do("Fire 1", "wait 0.04", "Fire 0");
        Assert.True(Target.isDead);
        Assert.Equal(1, scene.gameManager.playerMatchInfos[0].score);
        Assert.Equal(7, scene.gameManager.playerMatchInfos[0].gold);
        Assert.True(Printed("sound kill_player"));
        Assert.True(Printed("effect gold"));
    }

    [Fact]
    public void DeathMovesToARespawnPointAndRespawnsAfterThreeSecondsOrRagdolls()
    {
        // Self-inflicted death moves the player to (−20, 0, −20), greys the screen and credits a
        // point to matchinfo 1, without the kill sound.
        Do("hurt 20", "wait 0.02");
        Assert.True(Local.isDead);
        Near(new Vector3(-20, 0, -20), Local.transform.position);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.8f), Overlay);
        Assert.Equal(1, scene.gameManager.playerMatchInfos[1].score);
        Assert.False(Printed("sound kill_player"));
        Do("wait 3.1");
        Assert.False(Local.isDead);
        Assert.Equal(20, Local.health.Value);
        Assert.Equal(0, Overlay.a);

        // The remote player must ragdoll on death (animator off, all bodies non-kinematic) and
        // return to animation when health is restored.
        Animator body = Target.thirdPersonParent.GetComponent<Animator>();
        Rigidbody[] parts = Target.thirdPersonParent.GetComponentsInChildren<Rigidbody>();
        Target.TakeDamage(20, 0, true);
        Do("wait 0.02");
        Assert.False(body.enabled || parts.Any(part => part.isKinematic));
        Target.RestoreHealthServerRPC(20);
        Do("wait 0.02");
        Assert.True(body.enabled && parts.All(part => part.isKinematic));
    }

    [Fact]
    public void DeadPlayerIgnoresInput()
    {
        // Every input is sent while dead, and the magazine, weapon and position must all stay
        // unchanged.
        Do("hurt 20", "wait 0.02", "Fire 1", "Move 0 1", "Jump", "WeaponSwap2", "wait 0.5");
        Assert.Equal(30, Weapon(0).curMagazineCount);
        Assert.Same(Weapon(0), Local.curGun);
        Near(new Vector3(-20, 0, -20), Local.transform.position);
    }
}
