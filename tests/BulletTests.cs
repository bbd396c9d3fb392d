/*
 * Drives the round types directly with characters standing in place. Rounds builds a prefab with
 * an optional trigger sphere and its own hit effect, and Launch spawns a copy and calls SetBullet
 * before any time passes. Most tests call Actors.UpdateManager, spawn characters on team 1 or 2,
 * run one 0.02 s frame, then launch and run the clock. Health starts at 100, so 60 after a default
 * launch means one 40-damage hit.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Round prefabs and their launch, as a shooter spawns and sets them.</summary>
static class Rounds
{
    public static T Make<T>(string name, float triggerRadius = 0f) where T : Bullet
    {
        var prefab = Engine.Prefab(name);
        // A positive triggerRadius adds a trigger SphereCollider of that radius; zero leaves the
        // round without one.
        if (triggerRadius > 0f)
        {
            var col = prefab.AddComponent<SphereCollider>();
            col.radius = triggerRadius;
            col.isTrigger = true;
        }
        var round = prefab.AddComponent<T>();
        // Each round gets its own hit effect prefab, named after the round.
        round.hitEffectPrefab = Actors.Effect(name + "Hit", 1f);
        return round;
    }

    public static Transform Part(Bullet round, string name, Vector3 localPosition)
    {
        var part = new GameObject(name).transform;
        // worldPositionStays is false, so the localPosition below is relative to the round.
        part.SetParent(round.transform, false);
        part.localPosition = localPosition;
        return part;
    }

    public static GameObject Launch(Bullet prefab, Vector3 position, Quaternion rotation, int targetId = -1, float damage = 40f)
    {
        // The prefab's Spawn extension creates the round, and SetBullet then passes in the damage
        // and targetId; the tests use -1 when no target is named.
        var round = prefab.gameObject.Spawn(position, rotation);
        round.GetComponent<Bullet>().SetBullet(3, 1, damage, 0, 0f, targetId);
        return round;
    }
}

public class GuidedAndSlowRoundTests : SceneTest
{
    /// <summary>
    /// Homing missile with a 0.2 trigger, speed 20 and range 30 that looks for enemies on the actor
    /// layer; lockAngle is the one setting the tests vary.
    /// </summary>
    static BulletHomingMissile Missile(string name, float lockAngle)
    {
        var missile = Rounds.Make<BulletHomingMissile>(name, 0.2f);
        missile.bulletSpeed = 20f;
        missile.homingSensitivity = 5f;
        missile.shootDistance = 30f;
        missile.lockAngle = lockAngle;
        missile.layerMaskEnemy = 1 << Actors.ActorLayer;
        return missile;
    }

    [Fact]
    public void HomingMissileLocksOnTheNearestEnemyAndExplodesOnContact()
    {
        Actors.UpdateManager();
        var missile = Missile("Missile", 0f);
        // Mate on team 1 must not be targeted, and Near, 10 away, is closer than Ahead at 20.
        var mate = Actors.Spawn(Actors.Character("Mate", new Vector3(-3, 0, 4)), 1);
        var near = Actors.Spawn(Actors.Character("Near", new Vector3(6, 0, 8)), 2);
        var ahead = Actors.Spawn(Actors.Character("Ahead", new Vector3(0, 0, 20)), 2);
        // A bare box stands 1.5 ahead in the launch line, and the missile is expected to go past
        // it to Near.
        Make("Pickup", typeof(BoxCollider)).transform.position = new Vector3(0, 0, 1.5f);
        Engine.Frame(0.02f);

        var round = Rounds.Launch(missile, Vector3.zero, Quaternion.identity);
        Engine.Run(2f);

        Assert.Equal(60f, near.currentHealth);
        Assert.Equal(100f, ahead.currentHealth);
        Assert.Equal(100f, mate.currentHealth);
        // The round ends inactive while its object remains.
        Assert.False(round.activeSelf);
    }

    [Fact]
    public void HomingMissileHonoursTargetIdAndLockAngleAndExplodesPastItsRange()
    {
        Actors.UpdateManager();
        // With a 20° cone, the straight-ahead missile leaves Side at atan(6 / 8) ≈ 37° and takes
        // Ahead at 0°; Hidden, at about 14°, is inside the cone but invisible.
        var missile = Missile("Missile", 20f);
        var side = Actors.Spawn(Actors.Character("Side", new Vector3(6, 0, 8)), 2);
        var ahead = Actors.Spawn(Actors.Character("Ahead", new Vector3(0, 0, 20)), 2);
        var hidden = Actors.Spawn(Actors.Character("Hidden", new Vector3(3, 0, 12)), 2);
        hidden.MySearchableCharacter.IsInvisible = true;
        Engine.Frame(0.02f);

        Rounds.Launch(missile, Vector3.zero, Quaternion.identity);
        // Named by its view id, Side is taken even though it lies outside the cone.
        Rounds.Launch(missile, Vector3.zero, Quaternion.identity, side.GetComponent<PhotonView>().viewID);
        // Fired backwards with nothing in its cone, this missile flies its 30 of range and
        // explodes between z -30 and -31.
        var back = Rounds.Launch(missile, Vector3.zero, Quaternion.Euler(0, 180, 0));
        Engine.Run(2f);

        Assert.Equal(60f, side.currentHealth);
        Assert.Equal(60f, ahead.currentHealth);
        Assert.Equal(100f, hidden.currentHealth);
        Assert.False(back.activeSelf);
        Assert.InRange(back.transform.position.z, -31f, -30f);
        Assert.Contains(Object.FindObjectsOfType<HitEffect>(), e => e.transform.position.z < -30f);
    }

    [Fact]
    public void InvisibleRoundPassesThroughUpToItsMaxActorsAndRecyclesPastRangeOrOnUnhittableLayer()
    {
        Actors.UpdateManager();
        var prefab = Rounds.Make<BulletSlowInvisible>("Slug", 0.1f);
        prefab.bulletSpeed = 20f;
        prefab.shootDistance = 30f;
        // Two actors may be passed, so the round stops between 8 and 9, on the second enemy, and
        // never reaches the third at z 12.
        prefab.maxPassThroughObjectsNum = 2;
        prefab.hitDamageReduce = 0.5f;
        // Layer 9 is unhittable, so the round fired sideways ends at the wall at x 15, between 14
        // and 15.
        prefab.layerMaskUnhittable = 1 << 9;
        // The team 1 mate at z 3 lies in the forward path and must be passed unharmed.
        var mate = Actors.Spawn(Actors.Character("Mate", new Vector3(0, 0, 3)), 1);
        var enemies = new[] { 6f, 9f, 12f }.Select(z => Actors.Spawn(Actors.Character("Enemy", new Vector3(0, 0, z)), 2)).ToArray();
        var wall = Make("Wall", typeof(BoxCollider));
        wall.layer = 9;
        wall.transform.position = new Vector3(15, 0, 0);
        Engine.Frame(0.02f);

        var forward = Rounds.Launch(prefab, Vector3.zero, Quaternion.identity);
        var side = Rounds.Launch(prefab, Vector3.zero, Quaternion.Euler(0, 90, 0));
        var back = Rounds.Launch(prefab, Vector3.zero, Quaternion.Euler(0, 180, 0));
        Engine.Run(2f);

        Assert.Equal(100f, mate.currentHealth);
        Assert.Equal(new[] { 60f, 60f, 100f }, enemies.Select(e => e.currentHealth));
        Assert.False(forward.activeSelf);
        Assert.InRange(forward.transform.position.z, 8f, 9f);
        Assert.False(side.activeSelf);
        Assert.InRange(side.transform.position.x, 14f, 15f);
        Assert.False(back.activeSelf);
        // Going backwards it meets nothing and recycles at the end of its 30 range.
        Assert.InRange(back.transform.position.z, -31f, -30f);
    }

    [Fact]
    public void MortarLobsItsShellOntoTheAiAimAtLeastEightAwayWhereItExplodesOnContactOrAtEightSeconds()
    {
        Actors.UpdateManager();
        var shell = Rounds.Make<BulletMortarPhysical>("Shell", 0.2f);
        // The shell flies on its Rigidbody, so its velocity can be read below.
        shell.gameObject.AddComponent<Rigidbody>();
        shell.layerMaskEnemy = 1 << Actors.ActorLayer;
        var mortarGo = Actors.Character("Mortar", new Vector3(0, 0, 3));
        mortarGo.AddComponent<UnityEngine.AI.NavMeshAgent>();
        mortarGo.AddComponent<Ai>().enabled = false;
        var gun = Actors.Gun<ShooterMortarSimple>(mortarGo, shell.gameObject);
        // With a time to target of 1 s, a velocity z of -8 means the 8 are covered in that second.
        gun.timeToTarget = 1f;
        gun.damage = 30f;
        Actors.Spawn(mortarGo, 1);
        var landing = Actors.Spawn(Actors.Character("Landing", new Vector3(0, -0.5f, -4)), 2);
        Engine.Frame(0.02f);

        // The resting Ai has no target, so its corrected target position is the origin, 2 from the
        // barrel: the shell is aimed 8 out along that line.
        var weapons = mortarGo.GetComponent<WeaponManager>();
        // One 0.02 s frame of fire releases a single shell, which is then found by its type.
        weapons.StartFire(true);
        Engine.Frame(0.02f);
        weapons.StartFire(false);
        var round = Object.FindObjectOfType<BulletMortarPhysical>();
        Engine.Run(0.5f);
        var velocity = round.GetComponent<Rigidbody>().velocity;
        Assert.Equal(-8f, velocity.z, 3);
        // The shell points along its flight.
        Assert.True(Vector3.Angle(round.transform.forward, velocity) < 1f);
        Engine.Run(0.6f);

        // 30 damage leaves Landing at 70.
        Assert.Equal(70f, landing.currentHealth);
        Assert.False(round.gameObject.activeSelf);
        var blast = Object.FindObjectOfType<HitEffect>().transform.position;
        Assert.True(Vector3.Distance(blast, new Vector3(0, 0, -4)) < 0.8f, blast.ToString());

        // With Landing gone, the second shell has nothing to hit and must run its full time.
        landing.gameObject.SetActive(false);
        Engine.Run(1f);
        weapons.StartFire(true);
        Engine.Frame(0.02f);
        weapons.StartFire(false);
        Engine.Run(1f);
        // the pooled shell flies again and passes its aim point
        Assert.InRange(round.transform.position.z, -4.5f, -3.5f);
        // Fired about 1.0 s earlier, the shell is still active at 7.9 s and gone by 8.1 s.
        Engine.Run(6.9f);
        Assert.True(round.gameObject.activeSelf);
        Engine.Run(0.2f);
        Assert.False(round.gameObject.activeSelf);
    }
}

public class AreaAttackTests : SceneTest
{
    /// <summary>
    /// Team 2 by default, the side the tests expect rounds to harm; team 1 characters are the
    /// mates.
    /// </summary>
    static CharacterStats Enemy(Vector3 position, int team = 2)
    {
        return Actors.Spawn(Actors.Character("Actor", position), team);
    }

    [Fact]
    public void MortarStrikeShrinksItsMarkerThenHitsTheGroundUnderItAndSplashesUpToFiveMore()
    {
        Actors.UpdateManager();
        var strike = Rounds.Make<BulletMortar>("Strike");
        strike.explosionRadius = 4f;
        strike.hitPlace = Rounds.Part(strike, "HitPlace", new Vector3(0, 1, 0));
        // The marker is expected to shrink to half scale by 2 s, and the strike lands before 3.1
        // s.
        strike.targetingSystem = Rounds.Part(strike, "Marker", Vector3.zero);
        var direct = Enemy(new Vector3(0, 1, 0));
        // Six enemies ring the point at radius 3 and height 2, inside the 4 explosion radius, and
        // only five of them are to be splashed.
        var ring = Enumerable.Range(0, 6).Select(i => Enemy(new Vector3(3 * Mathf.Cos(i), 2, 3 * Mathf.Sin(i)))).ToArray();
        Engine.Frame(0.02f);

        // With 50 damage, the direct hit drops to 50 and each splashed ring enemy to 88.
        var round = Rounds.Launch(strike, Vector3.zero, Quaternion.identity, -1, 50f);
        Engine.Run(2f);
        Assert.Equal(0.5f, round.transform.Find("Marker").localScale.x, 2);
        Engine.Run(1.1f);

        Assert.Equal(new Vector3(0, 2, 0), Object.FindObjectOfType<HitEffect>().transform.position);
        Assert.Equal(50f, direct.currentHealth);
        Assert.Equal(5, ring.Count(e => e.currentHealth == 88f));
        Assert.Equal(1, ring.Count(e => e.currentHealth == 100f));
        Assert.False(round.activeSelf);
    }

    static BulletMine Mine()
    {
        // A mine with a trigger of radius 1 and an explosion radius of 4, plus a NavMeshAgent, a
        // body to lift, a jump effect and a sound.
        var mine = Rounds.Make<BulletMine>("Mine", 1f);
        mine.explosionRadius = 4f;
        mine.gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
        mine.mineBody = Rounds.Part(mine, "Body", Vector3.zero);
        mine.jumpEffect = Rounds.Part(mine, "Jump", Vector3.zero).gameObject;
        mine.jumpSuound = mine.gameObject.AddComponent<AudioSource>();
        return mine;
    }

    [Fact]
    public void ArmedMineIgnoresTeammatesAndJumpsAndExplodesUnderAnEnemy()
    {
        Actors.UpdateManager();
        var mate = Enemy(new Vector3(0, 0, -1), 1);
        var enemy = Enemy(new Vector3(10, 0, 0));
        Engine.Frame(0.02f);

        // For its first second the mine sits 1 from the team 1 mate and must ignore it.
        var mine = Rounds.Launch(Mine(), Vector3.zero, Quaternion.identity);
        Engine.Run(1f);
        // Moved to 1 from the armed mine, the enemy sets off the jump: within 0.4 s the jump
        // effect is on and the body is above 1.
        enemy.transform.position = new Vector3(0, 0, 1);
        Engine.Run(0.4f);
        Assert.True(mine.activeSelf);
        Assert.True(mine.transform.Find("Jump").gameObject.activeSelf);
        Assert.True(mine.transform.Find("Body").localPosition.y > 1f);
        Engine.Run(0.3f);

        // The 30 lost matches 40 × (1 - 1 / 4) at a distance of 1 in a radius of 4.
        Assert.Equal(70f, enemy.currentHealth);
        Assert.Equal(100f, mate.currentHealth);
        Assert.False(mine.activeSelf);
    }

    [Fact]
    public void MineIgnoresATouchBeforeArmingAndExplodesAfterTenSeconds()
    {
        Actors.UpdateManager();
        var enemy = Enemy(new Vector3(0, 0, 1));
        Engine.Frame(0.02f);

        var mine = Rounds.Launch(Mine(), Vector3.zero, Quaternion.identity);
        // Touched only during the first 0.3 s, before arming, the mine does not go off.
        Engine.Run(0.3f);
        // At 2.5 away, the enemy is outside the trigger but inside the blast radius.
        enemy.transform.position = new Vector3(2.5f, 0, 0);
        // At 9.9 s the mine still waits, and by 10.2 s it has exploded on its own.
        Engine.Run(9.6f);
        Assert.True(mine.activeSelf);
        Engine.Run(0.3f);

        // The 15 lost matches 40 × (1 - 2.5 / 4).
        Assert.Equal(85f, enemy.currentHealth);
        Assert.False(mine.activeSelf);
    }

    [Fact]
    public void ExplosionTakesAnOverlappingEnemyAsItsDirectHit()
    {
        Actors.UpdateManager();
        var blast = Rounds.Make<BulletExplosion>("Explosion");
        blast.explosionRadius = 4f;
        var mate = Enemy(new Vector3(0, 0, -0.8f), 1);
        // Inside, 0.8 away, overlaps the blast point and takes the full 40 as a direct hit.
        var inside = Enemy(new Vector3(0, 0, 0.8f));
        var near = Enemy(new Vector3(0, 0, 2));
        Engine.Frame(0.02f);

        Rounds.Launch(blast, new Vector3(0, 0, 0), Quaternion.identity);
        Engine.Run(0.1f);

        Assert.Equal(60f, inside.currentHealth);
        // Near, 2 away, loses 20 = 40 × (1 - 2 / 4).
        Assert.Equal(80f, near.currentHealth);
        Assert.Equal(100f, mate.currentHealth);
        // The hit effect stays at the launch point, not at the direct hit.
        Assert.Equal(Vector3.zero, Object.FindObjectOfType<HitEffect>().transform.position);
    }

    [Fact]
    public void KamikadzeFinishesItsOwnCharacter()
    {
        var bomberGo = Actors.Character("Bomber", Vector3.zero);
        // Explosive damage to the bomber is halved, yet the charge must still finish it.
        bomberGo.GetComponent<CharacterStats>().damageCoeffExplosive = 0.5f;
        var charge = Actors.Child<BulletKamikadze>(bomberGo, "Charge", Vector3.zero).gameObject;
        // The charge is a child that stays inactive until the bomber has been spawned and run for
        // a while.
        charge.SetActive(false);
        Actors.Spawn(bomberGo, 2);
        Engine.Run(0.1f);
        Assert.True(bomberGo != null);

        charge.SetActive(true);
        Engine.Run(0.1f);
        // == null holds because Unity's equality treats a destroyed object as null.
        Assert.True(bomberGo == null);
    }

    [Fact]
    public void LaserCutsItsBeamAtTheFirstHitDamagesItOnceAndNarrowsBeforeRecycling()
    {
        Actors.UpdateManager();
        var laser = Rounds.Make<BulletLaser>("Laser");
        var line = laser.gameObject.AddComponent<LineRenderer>();
        laser.shootDistance = 50f;
        var first = Enemy(new Vector3(0, 0, 10));
        var behind = Enemy(new Vector3(0, 0, 15));
        Engine.Frame(0.02f);

        var beam = Rounds.Launch(laser, Vector3.zero, Quaternion.identity, -1, 30f);
        Engine.Run(0.16f);
        var width = beam.GetComponent<LineRenderer>().startWidth;
        Assert.InRange(width, 0.2f, 0.5f);
        // The beam ends at 9.5, the near face of the enemy at z 10, and the hit effect is placed
        // there.
        Assert.Equal(new Vector3(0, 0, 9.5f), beam.GetComponent<LineRenderer>().GetPosition(1));
        Assert.Equal(new Vector3(0, 0, 9.5f), Object.FindObjectOfType<HitEffect>().transform.position);
        // By 0.46 s the beam has recycled; the first enemy was hit once, 100 - 30 = 70, and the
        // one behind was never reached.
        Engine.Run(0.3f);

        Assert.Equal(70f, first.currentHealth);
        Assert.Equal(100f, behind.currentHealth);
        Assert.False(beam.activeSelf);
    }

    [Fact]
    public void MeleeSwingHitsEachActorOnceSkipsTeammatesAndHitsForceFields()
    {
        Actors.UpdateManager();
        var blade = Rounds.Make<BulletMelee>("Blade");
        // The hit capsule runs from z 0.5 to 2.5 with radius 0.5.
        blade.hitCapsulePoint1 = Rounds.Part(blade, "P1", new Vector3(0, 0, 0.5f));
        blade.hitCapsulePoint2 = Rounds.Part(blade, "P2", new Vector3(0, 0, 2.5f));
        blade.hitCapsuleRadius = 0.5f;
        var enemyGo = Actors.Character("Enemy", new Vector3(0, 0, 1.5f));
        // The head collider with its own DamageReciever gives the enemy a second collider inside
        // the capsule, yet it must lose 25 only once.
        Actors.Child<SphereCollider>(enemyGo, "Head", new Vector3(0, 1, 0)).gameObject.AddComponent<DamageReciever>();
        var enemy = Actors.Spawn(enemyGo, 2);
        var mate = Enemy(new Vector3(0.6f, 0, 1), 1);
        var shieldedGo = Actors.Character("Shielded", new Vector3(0.8f, 0, 2));
        // The field sits at world (-1.2, 0, 2), and its radius of 1 reaches x -0.2, within the
        // capsule's reach to x -0.5.
        var field = Actors.Child<ForceField>(shieldedGo, "Field", new Vector3(-2, 0, 0));
        field.gameObject.AddComponent<SphereCollider>().radius = 1f;
        var shielded = Actors.Spawn(shieldedGo, 2);
        Engine.Frame(0.02f);

        var swing = Rounds.Launch(blade, Vector3.zero, Quaternion.identity, -1, 25f);
        Engine.Run(0.6f);

        Assert.Equal(75f, enemy.currentHealth);
        Assert.Equal(100f, mate.currentHealth);
        // The field and the shielded character are each expected at 75 after the one swing.
        Assert.Equal(75f, field.Power);
        Assert.Equal(75f, shielded.currentHealth);
        Assert.False(swing.activeSelf);
    }
}
