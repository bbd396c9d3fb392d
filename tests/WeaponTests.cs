/*
 * Tests shooting through WeaponManager: characters are spawned on teams and given a gun with a
 * bullet prefab, StartFire toggles firing, and Engine.Run advances time. Hitscan tests cover fire
 * rate and the clip, burst and reserve counters. They also cover damage falloff with distance and
 * resistance, teammates stopping rounds, and reuse of rounds pooled in UpdateManager. The
 * explosive round deals area damage at its hit point. Drone launcher tests check networked drones
 * with distinct view IDs and refusal when an enemy team is crowded.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponTests : SceneTest
{
    [Fact]
    public void HitscanFireDealsDamageAtFireRateAndSpendsAmmo()
    {
        // UpdateManager holds the pool that fired rounds are drawn from.
        Actors.UpdateManager();
        var hit = Actors.Effect("Hit", 0.2f);
        var bullet = Actors.FastBullet("Bullet", hit);

        var shooterGo = Actors.Character("Shooter", Vector3.zero);
        var gun = Actors.Gun<ShooterBullet>(shooterGo, bullet);
        gun.damage = 10f;
        // 600 rounds a minute is one every 0.1 seconds, so 0.39 seconds of fire gives shots at 0,
        // 0.1, 0.2 and 0.3.
        gun.fireRate = 600f;
        gun.clipSize = 30;
        gun.burstSize = 10;
        gun.maxAmmo = 100;
        gun.chaoticSpread = false;
        var target = Actors.Spawn(Actors.Character("Target", new Vector3(0, 0, 10)), 2);
        Actors.Spawn(shooterGo, 1);

        Engine.Frame(0.02f);
        shooterGo.GetComponent<WeaponManager>().StartFire(true);
        Engine.Run(0.39f);
        shooterGo.GetComponent<WeaponManager>().StartFire(false);
        // The extra half second lets rounds in flight and hit effects finish before the counters
        // are read.
        Engine.Run(0.5f);

        // Four hits of 10 take 100 down to 60, and every counter drops by four: clip 30 to 26,
        // burst 10 to 6, reserve 100 to 96.
        Assert.Equal(60f, target.currentHealth);
        Assert.Equal(26, gun.AmmoInClip);
        Assert.Equal(6, gun.AmmoInBurst);
        Assert.Equal(96, gun.Ammo);
    }

    /// <summary>
    /// Builds a spawned team-1 shooter firing one round a second with the given damage and reserve
    /// ammo.
    /// </summary>
    static ShooterBullet Armed(GameObject bulletPrefab, float damage, int maxAmmo)
    {
        var shooterGo = Actors.Character("Shooter", Vector3.zero);
        var gun = Actors.Gun<ShooterBullet>(shooterGo, bulletPrefab);
        gun.damage = damage;
        gun.fireRate = 60f;
        gun.maxAmmo = maxAmmo;
        Actors.Spawn(shooterGo, 1);
        return gun;
    }

    [Fact]
    public void HitscanRoundSkipsOwnTeamFallsOffWithDistanceAndResistanceAndReturnsToItsPool()
    {
        Actors.UpdateManager();
        var prefab = Actors.FastBullet("Bullet", Actors.Effect("Hit", 0.2f));
        var round = prefab.GetComponent<BulletFast>();
        round.effectiveDistance = 10f;
        round.minDamageCoeff = 0.4f;
        // A reserve of only two rounds, so firing stops after the second.
        var gun = Armed(prefab, 30f, 2);
        var mate = Actors.Spawn(Actors.Character("Mate", new Vector3(0, 0, 5)), 1);
        var enemyGo = Actors.Character("Enemy", new Vector3(0, 0, 16.5f));
        // The enemy takes half of ballistic damage, and the round meets its near surface at z 16.
        enemyGo.GetComponent<CharacterStats>().damageCoeffBallistic = 0.5f;
        var enemy = Actors.Spawn(enemyGo, 2);
        Engine.Frame(0.02f);

        // one round a second, two in all: the first stops at the teammate, the second reaches the enemy
        gun.GetComponentInParent<WeaponManager>().StartFire(true);
        Engine.Run(0.1f);
        // The first shot comes from pool slot 0.
        var first = UpdateManager.instance.bullets[0];
        Assert.Equal(100f, mate.currentHealth);
        Assert.Equal(100f, enemy.currentHealth);
        Engine.Run(0.3f);
        // The round that met the teammate is deactivated, and the teammate lost no health.
        Assert.False(first.gameObject.activeSelf);

        mate.gameObject.SetActive(false);
        // With the teammate disabled, the second shot at about one second reaches the enemy.
        Engine.Run(0.7f);
        // hit at 15 of effective 10: 30 * 0.7 falloff * 0.5 resistance, truncated
        Assert.Equal(90f, enemy.currentHealth);
        Assert.Equal(new Vector3(0, 0, 16), Object.FindObjectOfType<HitEffect>().transform.position);
        // The second shot reuses the same pooled object as the first.
        Assert.Same(first, UpdateManager.instance.bullets[0]);
        Engine.Run(3f);
        // Three more seconds change nothing, since both reserve rounds are spent.
        Assert.Equal(90f, enemy.currentHealth);
        Assert.Equal(0, gun.Ammo);
    }

    [Fact]
    public void ExplosiveHitscanRoundExplodesAtTheHitPoint()
    {
        Actors.UpdateManager();
        var hit = Actors.Effect("Blast", 1f);
        var prefab = Engine.Prefab("Rocket");
        var round = prefab.AddComponent<BulletFastExplosive>();
        round.fakeBullet = Actors.Child<TrailRenderer>(prefab, "Fake", Vector3.zero).transform;
        round.layerMask = 1 << Actors.ActorLayer;
        round.hitEffectPrefab = hit;
        round.explosionRadius = 4f;
        var gun = Armed(prefab, 20f, 0);
        var target = Actors.Spawn(Actors.Character("Target", new Vector3(0, 0, 11)), 2);
        // Near stands 2 units from the hit point at z 10.5, inside the 4-unit radius, and takes
        // 10, half of the 20 the target takes.
        var near = Actors.Spawn(Actors.Character("Near", new Vector3(2, 0, 10.5f)), 2);
        Engine.Frame(0.02f);

        var weapons = gun.GetComponentInParent<WeaponManager>();
        weapons.StartFire(true);
        // Fire is held for a single frame, so one round leaves.
        Engine.Frame(0.02f);
        weapons.StartFire(false);
        Engine.Run(0.1f);

        Assert.Equal(80f, target.currentHealth);
        Assert.Equal(90f, near.currentHealth);
        var effect = Object.FindObjectOfType<HitEffect>();
        Assert.Equal(new Vector3(0, 0, 10.5f), effect.transform.position);
        // No explosive round remains after the hit: it is destroyed, not kept.
        Assert.Empty(Object.FindObjectsOfType<BulletFastExplosive>());
    }
}

public class DroneLauncherTests : SceneTest
{
    /// <summary>
    /// Builds a carrier with a WeaponManager and a ShooterDrone child at (0, 1, 1) whose bullet
    /// prefab is a networked Drone. It fires one a second, with a clip of 5 and a reserve of 10.
    /// </summary>
    static ShooterDrone Launcher(int team)
    {
        var drone = Engine.Prefab("Drone");
        drone.AddComponent<PhotonView>();
        drone.AddComponent<NetworkAgent>();
        var carrier = Actors.Character("Carrier", Vector3.zero);
        carrier.AddComponent<WeaponManager>();
        var launcher = Actors.Child<ShooterDrone>(carrier, "Launcher", new Vector3(0, 1, 1));
        launcher.bulletPrefab = drone;
        launcher.fireRate = 60f;
        launcher.clipSize = 5;
        launcher.maxAmmo = 10;
        launcher.gunAudio = launcher.gameObject.AddComponent<AudioSource>();
        Actors.Spawn(carrier, team);
        return launcher;
    }

    static NetworkAgent[] Drones()
    {
        // Launched drones are instantiated copies, so they carry the (Clone) suffix.
        return Object.FindObjectsOfType<NetworkAgent>().Where(a => a.name == "Drone(Clone)").ToArray();
    }

    static void Fire(ShooterDrone launcher, float seconds)
    {
        var weapons = launcher.GetComponentInParent<WeaponManager>();
        weapons.StartFire(true);
        Engine.Run(seconds);
        weapons.StartFire(false);
        // The second after fire stops lets pending launches complete before assertions.
        Engine.Run(1f);
    }

    [Fact]
    public void LauncherSpawnsItsDroneUnitsAtTheBarrelThroughTheNetworkAndSpendsAmmo()
    {
        var launcher = Launcher(1);
        Engine.Frame(0.02f);

        // 1.5 seconds at one a second gives launches at 0 and 1: two drones, reserve 10 to 8, clip
        // 5 to 3, two sound plays.
        Fire(launcher, 1.5f);

        var drones = Drones();
        Assert.Equal(2, drones.Length);
        Assert.All(drones, d => Assert.Equal(new Vector3(0, 1, 1), d.transform.position));
        Assert.All(drones, d => Assert.Equal(1, d.TeamId));
        Assert.NotEqual(drones[0].photonView.viewID, drones[1].photonView.viewID);
        Assert.Equal(8, launcher.Ammo);
        Assert.Equal(3, launcher.AmmoInClip);
        Assert.Equal(2, launcher.gunAudio.playCount);
    }

    [Fact]
    public void EnemyLauncherIsRefusedOnceItsTeamHasMoreThan24Characters()
    {
        // With the carrier and 24 crowd members, team -777 has 25 characters, more than 24, so no
        // drone appears and ammo stays at 10.
        var launcher = Launcher(-777);
        var crowd = Enumerable.Range(0, 24).Select(i => Actors.Spawn(Actors.Character("Crowd", new Vector3(i, 0, 20)), -777)).ToArray();
        Engine.Frame(0.02f);

        Fire(launcher, 0.5f);
        Assert.Empty(Drones());
        Assert.Equal(10, launcher.Ammo);

        // Disabling one member brings the team to 24, and one launch goes through.
        crowd[0].gameObject.SetActive(false);
        Fire(launcher, 0.5f);
        Assert.Single(Drones());
        Assert.Equal(9, launcher.Ammo);
    }
}
