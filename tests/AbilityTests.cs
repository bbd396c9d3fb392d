/*
 * Checks that the player's melee and injection abilities fire, heal and cool down, that dispensers
 * act on the characters around them at each tick, and that a self-destructing drone empties its
 * indicator before it dies. Each test builds its actors with Actors and the Melee helper, spawns
 * them so that their teams are set, then advances time with Engine.Frame or Engine.Run and asserts
 * health, ammo or score. Every character here has the default maximum health of 100, so each
 * expected number is 100 minus damage plus healing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AbilityTests : SceneTest
{
    /// <summary>A melee ability of 25 damage with two swings, in the player with its socket and animation control.</summary>
    static AbilityActivatorMelee Melee(GameObject playerGo)
    {
        // The hit capsule of each swing runs from local z 0.5 to 1.5 with radius 0.5, and each
        // swing shooter sits 0.5 ahead of the melee object; the tests count on this reach to hit
        // an enemy spawned at z 2.
        var swing = Engine.Prefab("Swing");
        var blade = swing.AddComponent<BulletMelee>();
        blade.hitCapsulePoint1 = Actors.Part(swing.transform, "P1", new Vector3(0, 0, 0.5f));
        blade.hitCapsulePoint2 = Actors.Part(swing.transform, "P2", new Vector3(0, 0, 1.5f));
        blade.hitCapsuleRadius = 0.5f;
        var finder = playerGo.GetComponent<ComponentFinder>();
        // Initialize is expected to move the sword under this socket at zero local position.
        finder.gunSocket = Actors.Part(playerGo.transform, "GunSocket", new Vector3(0.3f, 1f, 0.5f));
        finder.playerAnimationControl = Actors.Child<PlayerAnimationControl>(playerGo, "Body", Vector3.zero);
        var melee = Actors.Child<AbilityActivatorMelee>(playerGo, "Melee", Vector3.zero);
        melee.damage = 25f;
        melee.cooldownTime = 1f;
        // The sword starts at local (1, 1, 1), so a zero localPosition after Initialize shows that
        // the ability moved it.
        melee.meleeWeaponModel = Actors.Part(melee.transform, "Sword", Vector3.one);
        // Two swing shooters, so one Fire deals 2 × 25 = 50 to an enemy in reach; Initialize gives
        // them the weapon indices 200 and 201 in this order.
        foreach (var name in new[] { "Swing0", "Swing1" })
        {
            var shooter = Actors.Child<ShooterBullet>(melee.gameObject, name, new Vector3(0, 0, 0.5f));
            shooter.bulletPrefab = swing;
            shooter.bulletsAtOnce = 1;
            shooter.spreadX = shooter.spreadY = 0f;
        }
        return melee;
    }

    [Fact]
    public void HudButtonsFireTheAbilitiesThatThePlayerInitializesWhenItStarts()
    {
        var playerGo = Actors.Player("Player", Vector3.zero);
        Actors.Gun<ShooterBullet>(playerGo, Actors.FastBullet("Bullet", null));
        Melee(playerGo);
        Actors.Child<AbilityActivatorInjection>(playerGo, "Injection", Vector3.zero);
        playerGo.AddComponent<ActionsController>();
        // The player is spawned as this client's active player, since here the abilities are fired
        // through the HUD buttons and not called directly.
        var player = LocalPlayer.Spawn(playerGo);
        var enemy = Actors.Spawn(Actors.Character("Enemy", new Vector3(0, 0, 2f)), 2);
        var buttons = Make("Buttons", typeof(ButtonsListener)).GetComponent<ButtonsListener>();
        // Initialize is never called in this test, so this single frame is all the player gets to
        // set up its abilities before the buttons fire them.
        Engine.Frame(0.02f);
        // The damage comes first so that the injection has something to heal: 100 - 50 = 50, and a
        // 20-point heal gives the 70 asserted below.
        player.TakeDamage(Bullet.DamageType.Ballistic, 50f, 1f, Vector3.zero, Vector3.zero);

        // PlayerActionFire takes the action type as its int value.
        buttons.PlayerActionFire((int)ActionsController.ActionType.Melee);
        buttons.PlayerActionFire((int)ActionsController.ActionType.Injection);
        Engine.Run(0.6f);
        // Both swings of the one Fire land: 100 - 2 × 25 = 50.
        Assert.Equal(50f, enemy.currentHealth);
        Assert.Equal(70f, player.currentHealth);
    }

    [Fact]
    public void MeleeSwingsInThePlayerAreNoGunsAndNeitherWaitForNorSpendTheGunsAmmo()
    {
        var playerGo = Actors.Player("Player", Vector3.zero);
        var gun = Actors.Gun<ShooterBullet>(playerGo, Actors.FastBullet("Bullet", null));
        // With a capacity of one round, any ammo spent by the swings would show as a count below
        // 1.
        gun.maxAmmo = 1;
        var melee = Melee(playerGo);
        Actors.Spawn(playerGo, 1);
        var enemy = Actors.Spawn(Actors.Character("Enemy", new Vector3(0, 0, 2f)), 2);
        Engine.Frame(0.02f);
        // The ability is initialized by hand, as no ActionsController is on this player.
        melee.Initialize(ActionsController.ActionType.Melee, false);

        // The weapon manager lists only the gun, so the two swing shooters were not registered as
        // guns.
        Assert.Equal(new Shooter[] { gun }, playerGo.GetComponent<WeaponManager>().weapons);
        melee.Fire();
        Engine.Run(0.6f);
        Assert.Equal(50f, enemy.currentHealth);
        Assert.Equal(1, gun.Ammo);
    }

    [Fact]
    public void InjectionHealsOnlyBelowMaxHealthAndThenCoolsDown()
    {
        var playerGo = Actors.Player("Player", Vector3.zero);
        var injection = Actors.Child<AbilityActivatorInjection>(playerGo, "Injection", Vector3.zero);
        injection.cooldownTime = 1f;
        var player = Actors.Spawn(playerGo, 1);
        injection.Initialize(ActionsController.ActionType.Injection, false);
        Engine.Frame(0.02f);

        // At full health this Fire heals nothing, and, as the numbers after it show, it does not
        // start the cooldown either.
        injection.Fire();
        player.TakeDamage(Bullet.DamageType.Ballistic, 50f, 1f, Vector3.zero, Vector3.zero);
        // 50 + 20 = 70; this is the Fire that starts the 1 s cooldown.
        injection.Fire();
        Assert.Equal(70f, player.currentHealth);
        // 0.9 s after the heal is still inside the cooldown, so this Fire leaves health at 70.
        Engine.Run(0.9f);
        injection.Fire();
        Assert.Equal(70f, player.currentHealth);
        // Another 0.2 s makes 1.1 s, past the cooldown: 70 + 20 = 90.
        Engine.Run(0.2f);
        injection.Fire();
        Assert.Equal(90f, player.currentHealth);
    }

    [Fact]
    public void MeleeAbilityArmsItsSwingsWhichHitEnemiesInReach()
    {
        var playerGo = Actors.Player("Player", Vector3.zero);
        Actors.Gun<ShooterBullet>(playerGo, Actors.FastBullet("Bullet", null));
        var melee = Melee(playerGo);
        melee.meleeAnimationId = 3;
        var finder = playerGo.GetComponent<ComponentFinder>();
        // Passing true includes inactive children, so both swing shooters are found whatever their
        // active state.
        var shooters = melee.GetComponentsInChildren<ShooterBullet>(true);
        Actors.Spawn(playerGo, 1);
        var enemy = Actors.Spawn(Actors.Character("Enemy", new Vector3(0, 0, 2f)), 2);
        // A teammate on team 1 half a unit beside the enemy; its untouched 100 below shows that
        // the swings spare the player's team.
        var mate = Actors.Spawn(Actors.Character("Mate", new Vector3(0.5f, 0, 2f)), 1);
        Engine.Frame(0.02f);

        melee.Initialize(ActionsController.ActionType.Melee, false);
        Assert.Same(finder.gunSocket, melee.meleeWeaponModel.parent);
        Assert.Equal(Vector3.zero, melee.meleeWeaponModel.localPosition);
        // The sword stays hidden after Initialize and is handed to the weapon manager as its melee
        // model.
        Assert.False(melee.meleeWeaponModel.gameObject.activeSelf);
        Assert.Same(melee.meleeWeaponModel.gameObject, playerGo.GetComponent<WeaponManager>().MeleeWeaponModel);
        Assert.Equal(3, finder.playerAnimationControl.MeleeAnimationId);
        // The indices 200 and 201 follow the order of the Swing0 and Swing1 children.
        Assert.Equal(new[] { 200, 201 }, shooters.Select(s => s.WeaponIndex));
        Assert.All(shooters, s => Assert.True(s.specialWeapon && s.damage == 25f));

        melee.Fire();
        // The second Fire falls inside the 1 s cooldown, so only one volley lands: 100 - 50 = 50.
        melee.Fire();
        Engine.Run(0.6f);
        Assert.Equal(50f, enemy.currentHealth);
        Assert.Equal(100f, mate.currentHealth);

        // A remote shot names one swing by its index 201 and fires it alone, although the cooldown
        // has not ended: 50 - 25 = 25.
        melee.ShootRemote(201, Quaternion.identity, Vector3.zero);
        Engine.Run(0.6f);
        Assert.Equal(25f, enemy.currentHealth);
    }
}

public class DispencerTests : SceneTest
{
    /// <summary>
    /// Places a dispenser on a team-1 building at the origin, with radius 5 and a tick every second
    /// until its lifetime ends.
    /// </summary>
    static Dispencer Place(Dispencer.DispencerType type, float tickPower, float lifeTime)
    {
        var go = Actors.Character("Dispencer", Vector3.zero);
        go.GetComponent<CharacterStats>().searchableCharacterType = SearchableCharacter.SearchableCharacterType.Building;
        var dispencer = go.AddComponent<Dispencer>();
        dispencer.dispencerType = type;
        dispencer.radius = 5f;
        dispencer.maxTickTime = 1f;
        dispencer.tickPower = tickPower;
        dispencer.totalLifeTime = lifeTime;
        dispencer.tickSound = go.AddComponent<AudioSource>();
        Actors.Spawn(go, 1);
        return dispencer;
    }

    /// <summary>
    /// Spawns the character and damages it, so that healing can show.
    /// </summary>
    static CharacterStats Hurt(GameObject character, int team, float damage)
    {
        var stats = Actors.Spawn(character, team);
        stats.TakeDamage(Bullet.DamageType.Ballistic, damage, 1f, Vector3.zero, Vector3.zero);
        return stats;
    }

    [Fact]
    public void HealthDispencerHealsTeammatesInRangeRewardsItsOwnerAndExplodesAtTheEnd()
    {
        // The game manager, score text and score manager are set up because healing here earns a
        // score.
        Make("GameManager", typeof(GameManager));
        Make("MainScoreText", typeof(Text));
        Make("Score", typeof(ScoreManager));
        ScoreManager.Initialise();
        var mateGo = Actors.Player("Mate", new Vector3(2, 0, 0));
        var mate = Hurt(mateGo, 1, 15f);
        mateGo.GetComponent<NetworkAgent>().SetCharacter(2, 1, 0);
        var owner = Hurt(Actors.Player("Owner", new Vector3(0, 0, 2)), 1, 50f);
        var wallGo = Actors.Character("Wall", new Vector3(-2, 0, 0));
        wallGo.GetComponent<CharacterStats>().searchableCharacterType = SearchableCharacter.SearchableCharacterType.Building;
        var wall = Hurt(wallGo, 1, 50f);
        var far = Hurt(Actors.Character("Far", new Vector3(8, 0, 0)), 1, 50f);
        var enemy = Hurt(Actors.Character("Enemy", new Vector3(0, 0, -2)), 2, 50f);

        var dispencer = Place(Dispencer.DispencerType.Health, 10f, 3.5f);
        // The owner's 50 + 3 × 10 = 80 shows three ticks inside these 3.4 s; the mate's 85 is
        // capped at 100.
        Engine.Run(3.4f);

        // The team-1 building, the team-1 character 8 units away (beyond radius 5) and the team-2
        // enemy all keep their 50.
        Assert.Equal(new[] { 100f, 80f, 50f, 50f, 50f }, new[] { mate, owner, wall, far, enemy }.Select(c => c.currentHealth));
        Assert.Equal(100, ScoreManager.GetScore());
        Assert.True(dispencer.tickSound.isPlaying);
        Assert.True(dispencer != null);
        // The 3.5 s lifetime ends within this 0.2 s; the destroyed dispenser then compares equal
        // to null under Unity's equality for objects.
        Engine.Run(0.2f);
        Assert.True(dispencer == null);
    }

    [Fact]
    public void AmmoGoesToPlayerTeammatesAndFrostFieldChillsAtMostSixEnemies()
    {
        var bullet = Actors.FastBullet("Bullet", null);
        var playerGo = Actors.Player("Player", new Vector3(1, 0, 0));
        var playerGun = Actors.Gun<ShooterBullet>(playerGo, bullet);
        var turretGo = Actors.Character("Turret", new Vector3(-1, 0, 0));
        var turretGun = Actors.Gun<ShooterBullet>(turretGo, bullet);
        // Both guns can hold 100 rounds; UpdateAmmo(-50) below brings each of them down to 50, so
        // that a refill can show.
        playerGun.maxAmmo = turretGun.maxAmmo = 100;
        Actors.Spawn(playerGo, 1);
        Actors.Spawn(turretGo, 1);
        var enemies = Enumerable.Range(0, 8).Select(i => Actors.Spawn(Actors.Character("Enemy", new Vector3(i == 0 ? 9f : i * 0.5f, 0, 3)), 2)).ToArray();
        Engine.Frame(0.02f);
        playerGo.GetComponent<WeaponManager>().UpdateAmmo(-50);
        turretGo.GetComponent<WeaponManager>().UpdateAmmo(-50);

        Place(Dispencer.DispencerType.Ammo, 20f, 10f);
        Place(Dispencer.DispencerType.FrostField, 1f, 10f);
        // 1.1 s covers one tick of each dispenser.
        Engine.Run(1.1f);

        // The player's gun gains the tick's 20 (50 + 20 = 70); the turret, which has no
        // PlayerController, stays at 50.
        Assert.Equal(70, playerGun.Ammo);
        Assert.Equal(50, turretGun.Ammo);
        // Enemy 0 stands about 9.5 units away (√(81 + 9)), beyond radius 5; enemies 1 to 7 are
        // between about 3.0 and 4.6 units away, yet only six of them lose 5 health, and the
        // farthest, enemy 7, stays at 100.
        Assert.Equal(new[] { 100f, 95f, 95f, 95f, 95f, 95f, 95f, 100f }, enemies.Select(e => e.currentHealth));
    }

    [Fact]
    public void SelfDestructingDroneEmptiesItsIndicatorThenDies()
    {
        var droneGo = Actors.Character("Drone", Vector3.zero);
        var destructor = droneGo.AddComponent<DroneSelfDestrucor>();
        destructor.totalLifeTime = 2f;
        destructor.indicator = Make("Indicator", typeof(Image)).GetComponent<Image>();
        var drone = Actors.Spawn(droneGo, 1);

        Engine.Run(0.5f);
        // A quarter of the 2 s lifetime has passed: 1 - 0.5 / 2 = 0.75, within 0.02.
        Assert.Equal(0.75f, destructor.indicator.fillAmount, 0.02f);
        // 2.1 s in all passes the lifetime; by then the drone's object is destroyed and its health
        // has dropped to zero or below.
        Engine.Run(1.6f);
        Assert.True(droneGo == null);
        Assert.True(drone.currentHealth <= 0f);
    }
}
