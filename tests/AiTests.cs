/*
 * Exercises the Ai component in a simulated scene. Each test builds units with Units and Actors,
 * gives them a team through Spawn, advances time with Engine.Run, then asserts on ammo, health,
 * agent speed, positions or networked fields. Ammo still at 1000 shows a unit never fired, and
 * health below 1000 shows a target was hit. Several tests put separate groups 100 or 200 apart so
 * that one group's targets stay out of the others' reach.
 */
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class AiTests : SceneTest
{
    /// <summary>
    /// Returns the i-th ShooterBullet under the unit, inactive ones included, so index 1 reaches a
    /// second gun even when it is not the active weapon.
    /// </summary>
    static ShooterBullet Gun(Ai ai, int i = 0) => ai.GetComponentsInChildren<ShooterBullet>(true)[i];
    /// <summary>
    /// Registers the unit with Actors under the given team and hands it back, so one call can wrap
    /// AiUnit as the wander test does.
    /// </summary>
    static Ai Spawn(Ai ai, int team) { Actors.Spawn(ai.gameObject, team); return ai; }
    /// <summary>
    /// Places a bare BoxCollider as a sight block: its width runs along x, it is 4 high and 0.5
    /// deep, so it sits across a line of units laid out along z.
    /// </summary>
    static void Wall(Vector3 position, float width) { var wall = new GameObject("Wall").AddComponent<BoxCollider>(); wall.transform.position = position; wall.size = new Vector3(width, 4, 0.5f); }
    /// <summary>
    /// Horizontal distance with y dropped, so a flyer's height or a target's height does not count.
    /// </summary>
    static float Flat(Component a, Component b) => Vector3.Distance(new Vector3(a.transform.position.x, 0, a.transform.position.z), new Vector3(b.transform.position.x, 0, b.transform.position.z));

    [Fact]
    public void AiTurretTurnsToAnEnemyAndFiresUntilItIsDestroyed()
    {
        var enemy = Units.Spawn("Enemy", new Vector3(8, 0, 6), 6, maxHealth: 100f);
        var ai = Units.AiUnit("Ai", Vector3.zero);
        // Without its NavMeshAgent the unit cannot move, so the kill must come from turning and
        // firing in place.
        Object.DestroyImmediate(ai.GetComponent<NavMeshAgent>());
        Spawn(ai, 5);

        // The 100-health enemy gets five seconds to die; enemy == null relies on Unity treating a
        // destroyed object as null.
        Engine.Run(5f);
        Assert.True(enemy == null);
        // The ammo count at the kill is kept, and two idle seconds must not lower it.
        int ammo = Gun(ai).Ammo;
        Engine.Run(2f);

        // The kill is expected to cost 10 to 20 rounds out of 1000.
        Assert.InRange(ammo, 980, 990);
        Assert.Equal(ammo, Gun(ai).Ammo);
        Assert.False(ai.GetComponent<NetworkAgent>().Shooting);
    }

    [Fact]
    public void AiHoldsFireOutOfShootRadiusOutOfSightAndOffAngle()
    {
        // Far's enemy is 25 straight ahead, which the test treats as outside the default shoot
        // radius.
        var far = Units.AiUnit("Far", Vector3.zero);
        Units.Spawn("E1", new Vector3(0, 0, 25), 6);
        // Hidden's enemy is 10 ahead, with a 4-wide wall halfway that blocks the line of sight.
        var hidden = Units.AiUnit("Hidden", new Vector3(100, 0, 0));
        Units.Spawn("E2", new Vector3(100, 0, 10), 6);
        Wall(new Vector3(100, 0, 5), 4f);
        // Slow's enemy is 10 behind it, and at rotation speed 1 it never turns far enough to fire
        // within four seconds.
        var slow = Units.AiUnit("Slow", new Vector3(200, 0, 0));
        slow.rotationSpeed = 1f;
        Units.Spawn("E3", new Vector3(200, 0, -10), 6);
        foreach (var ai in new[] { far, hidden, slow })
        {
            // Zero agent speed keeps each unit in place, so none can walk into range or around the
            // wall.
            ai.GetComponent<NavMeshAgent>().speed = 0f;
            Spawn(ai, 5);
        }

        Engine.Run(4f);

        Assert.All(new[] { far, hidden, slow }, ai => Assert.Equal(1000, Gun(ai).Ammo));
    }

    [Fact]
    public void TargetIsNearestByDistanceOverPriorityOrFirstVisibleByPriorityForAdvancedAi()
    {
        var simple = Units.AiUnit("Simple", new Vector3(-2, 0, 0));
        var advanced = Units.AiUnit("Advanced", new Vector3(2, 0, 0));
        advanced.advancedAi = true;
        // With a radius of 40, every enemy here is in reach, so only sight, invisibility and the
        // pick rule decide who is hit.
        foreach (var ai in new[] { simple, advanced }) ai.scanRadius = ai.shootRadius = 40f;
        Units.Spawn("Ally", new Vector3(0, 0, 3), 5, 10f);
        var invisible = Units.Spawn("Invisible", new Vector3(0, 0, -2), 6, 10f);
        invisible.MySearchableCharacter.IsInvisible = true;
        // From the simple unit at (-2, 0, 0), the line to Hidden crosses z = -4 at x = 0, inside
        // the wall's span of -1 to 5, so neither unit can see it.
        var hidden = Units.Spawn("Hidden", new Vector3(2, 0, -8), 6, 1f);
        Wall(new Vector3(2, 0, -4), 6f);
        var far = Units.Spawn("Far", new Vector3(2, 0, 30), 6, 2f);
        var near = Units.Spawn("Near", new Vector3(-8, 0, 8), 6, 3f);
        Spawn(simple, 5);
        Spawn(advanced, 5);

        Engine.Run(3f);

        // Near is the simple unit's pick (weighted 10 / 3); Far, the first visible by priority, the advanced one's.
        Assert.True(near.currentHealth < 1000);
        // By the same weighting, Far scores about 30.3 / 2 ≈ 15.1 for the simple unit, so Near's
        // 3.3 is the smaller score and Near is picked.
        Assert.True(far.currentHealth < 1000);
        Assert.Equal(1000, hidden.currentHealth);
        Assert.Equal(1000, invisible.currentHealth);
    }

    [Fact]
    public void HealerPicksTheAllyWithTheLowestHealthOverDistanceScore()
    {
        var healer = Units.AiUnit("Healer", Vector3.zero);
        healer.healer = true;
        // Shoot radius 25 is the divisor in the distance term of the score.
        healer.shootRadius = 25f;
        var farHurt = Units.Spawn("FarHurt", new Vector3(20, 0, 0), 5);
        farHurt.currentHealth = 300;
        var nearHurt = Units.Spawn("NearHurt", new Vector3(0, 0, 4), 5);
        nearHurt.currentHealth = 600;
        Units.Spawn("Full", new Vector3(0, 0, -1.5f), 5);
        // The hurt enemy is on team 6 and must not be picked, however low its health.
        Units.Spawn("Enemy", new Vector3(-3, 0, 0), 6).currentHealth = 100;
        Spawn(healer, 5);

        // The near ally scores about 0.6 / 4.9 ≈ 0.12 and the far one 0.3 / 1.32 ≈ 0.23, so the
        // smaller score wins.
        Engine.Run(1.5f);

        // 0.6 / (1 + tan(90° * (1 - 4/25))) beats 0.3 / (1 + tan(90° * (1 - 20/25))); full health never counts.
        Assert.Equal(nearHurt.GetComponent<PhotonView>().viewID, healer.GetComponent<NetworkAgent>().LookAtTargetId);
    }

    [Fact]
    public void SplitPlatformYawsAndPitchesToTheLeadPoint()
    {
        // With split set, the unit has separate horizontal and vertical platforms, and bullet
        // speed 20 is the shell speed used in the lead formula below.
        var ai = Units.AiUnit("Ai", Vector3.zero, split: true, bulletSpeed: 20f);
        var cf = ai.GetComponent<ComponentFinder>();
        cf.factLookAt = Actors.Part(cf.weaponPlatformVertical, "FactLookAt", Vector3.zero);
        Spawn(ai, 5);
        var runner = Units.Seen("Runner", new Vector3(-10, 3, 12));
        // The runner drifts along +x at 4 per second with no gravity, so a leading aim has to
        // differ from a direct one.
        var body = runner.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.velocity = new Vector3(4, 0, 0);
        Actors.Spawn(runner, 6);

        Engine.Run(2f);

        Vector3 barrel = cf.weaponPlatformVertical.position, target = runner.transform.position;
        // Lead time is the distance to the target's near face over the shell speed.
        Vector3 lead = target + body.velocity * ((Vector3.Distance(target, ai.transform.position) - 0.5f) / 20f);
        Assert.True(Vector3.Angle(cf.weaponPlatformVertical.forward, lead - barrel) < 1f);
        // Being more than 5° off the direct line shows that the barrel leads the target rather
        // than tracks it.
        Assert.True(Vector3.Angle(cf.weaponPlatformVertical.forward, target - barrel) > 5f);
        // The horizontal platform keeps its up axis vertical: it only yaws, and pitch is left to
        // the vertical platform.
        Assert.True(Vector3.Angle(cf.weaponPlatformHorizontal.up, Vector3.up) < 0.1f);
        // a remote copy aims at the target less the sent compensation, where this barrel points
        Vector3 compensation = ai.GetComponent<NetworkAgent>().LookAtTargetIdCompensationV3;
        Assert.True(Vector3.Angle(cf.weaponPlatformVertical.forward, target - compensation - barrel) < 1f);
    }

    [Fact]
    public void AutoWeaponChangeTakesTheSecondaryCloseAndAnAutopilotFollowsTheArmory()
    {
        // With two guns, each unit has a primary at index 0 and a secondary at index 1.
        var close = Units.AiUnit("Close", Vector3.zero, guns: 2);
        close.autoWeaponChange = true;
        // 5.7 to its near face: inside a third of shootRadius 20.
        Units.Spawn("Enemy", new Vector3(0, 0, 6.2f), 6);
        var autopilot = Units.AiUnit("Autopilot", new Vector3(200, 0, 0), guns: 2);
        // The disabled PlayerController makes this unit the autopilot, which is expected to follow
        // the armory choice made by SelectWeapon(1).
        autopilot.gameObject.AddComponent<PlayerController>().enabled = false;
        // Plain has no controller and no enemy nearby, so it keeps weapon 0.
        var plain = Units.AiUnit("Plain", new Vector3(-200, 0, 0), guns: 2);
        foreach (var ai in new[] { close, autopilot, plain }) Spawn(ai, 5);

        Engine.Run(0.5f);
        ArmoryManager.SelectWeapon(1);
        Engine.Run(1.5f);

        Assert.Equal(1, close.GetComponent<WeaponManager>().ActiveWeaponNum);
        // The close unit fired only the secondary, so the primary's ammo is untouched.
        Assert.Equal(1000, Gun(close, 0).Ammo);
        Assert.True(Gun(close, 1).Ammo < 1000);
        Assert.Equal(1, autopilot.GetComponent<WeaponManager>().ActiveWeaponNum);
        Assert.Equal(0, plain.GetComponent<WeaponManager>().ActiveWeaponNum);
    }

    [Fact]
    public void AiWandersThenClosesInAndStopsInsideFourFifthsOfStopRadius()
    {
        var ai = Spawn(Units.AiUnit("Ai", Vector3.zero), 5);
        // The stop radius is set after Spawn; four fifths of 10 is 8.
        ai.stopRadius = 10f;
        Engine.Run(2f);
        // With no enemy around, the unit must have wandered more than half a unit in two seconds.
        Assert.True(ai.transform.position.magnitude > 0.5f);

        // The enemy appears 25 ahead of wherever the wandering left the unit.
        var enemy = Units.Spawn("Enemy", ai.transform.position + new Vector3(0, 0, 25), 6);
        Engine.Run(8f);
        Vector3 stop = ai.transform.position;
        // One more second must not move the unit at all, which shows it has stopped and is not
        // merely slow.
        Engine.Run(1f);

        // The distance is measured to the target's near face, half a unit in front of its centre.
        Assert.InRange(Flat(ai, enemy) - 0.5f, 7f, 8f);
        Assert.Equal(stop, ai.transform.position);
    }

    [Fact]
    public void AiBacksOffInsideMinRadiusAndCirclesWhenAlwaysMoving()
    {
        var backer = Units.AiUnit("Backer", Vector3.zero);
        // A min radius of 6, with the enemy starting 3 away, forces the backer to retreat.
        backer.minRadius = 6f;
        // The circler starts 14 - 3 = 11 from the enemy, just outside shoot radius 10.
        var circler = Units.AiUnit("Circler", new Vector3(0, 0, 14));
        circler.alwaysMove = true;
        foreach (var ai in new[] { backer, circler }) ai.shootRadius = 10f;
        var enemy = Units.Spawn("Enemy", new Vector3(0, 0, 3), 6);
        Spawn(backer, 5);
        Spawn(circler, 5);

        // Five seconds let both units settle before the circler's path is summed over 30 steps of
        // 0.1 s.
        Engine.Run(5f);
        float path = 0;
        for (int i = 0; i < 30; i++)
        {
            Vector3 from = circler.transform.position;
            Engine.Run(0.1f);
            path += Vector3.Distance(from, circler.transform.position);
            // At every step the circler must stay within 8 of the enemy while it keeps moving.
            Assert.True(Flat(circler, enemy) < 8f);
        }

        Assert.True(Flat(backer, enemy) > 5f);
        // Covering more than 3 units in 3 s shows the circler keeps moving even while in range.
        Assert.True(path > 3f);
    }

    [Fact]
    public void FlyerHoldsAChangingHeightAboveItsAgent()
    {
        var flyer = Spawn(Units.AiUnit("Flyer", Vector3.zero, flyer: true), 5);
        var agent = flyer.GetComponentInChildren<NavMeshAgent>();
        // The start values lie outside the expected range, so the first sample replaces both.
        float low = 9, high = -9;
        for (int i = 0; i < 40; i++)
        {
            Engine.Run(0.25f);
            // The agent stays on the ground at y = 0, and the body stays within 1e-3 of it
            // horizontally.
            Assert.Equal(0f, agent.transform.position.y);
            Assert.True(Flat(flyer, agent) < 1e-3f);
            low = Mathf.Min(low, flyer.transform.position.y);
            high = Mathf.Max(high, flyer.transform.position.y);
        }

        // Over ten seconds the height stays within 0 to 3 and varies by at least 0.5.
        Assert.InRange(low, 0f, 3f);
        Assert.InRange(high, low + 0.5f, 3f);
    }

    [Fact]
    public void ProtectorFollowsItsOwnersFormationSlotAtFullSpeedAndHalfWithoutOwner()
    {
        var drone = Units.AiUnit("Drone", new Vector3(10, 0, 10));
        drone.Protector = true;
        // On team 1 with no owner yet, the drone in drone mode is expected at half speed, 1.75 of
        // 3.5.
        Spawn(drone, 1);
        var agent = drone.GetComponent<NavMeshAgent>();
        Engine.Run(0.5f);
        drone.SetDroneMode(true);
        Engine.Run(1f);
        Assert.Equal(1.75f, agent.speed);

        // The owner's formation has one slot at local (3, 2, -2), and the drone is expected on the
        // ground under it, at (3, 0, -2).
        var owner = Units.Seen("Owner", Vector3.zero);
        owner.AddComponent<PlayerController>();
        var formation = Actors.Child<DroneFormationHelper>(owner, "Formation", Vector3.zero);
        Actors.Child<DronePositionHelper>(formation.gameObject, "Slot", new Vector3(3, 2, -2));
        owner.GetComponent<ComponentFinder>().droneFormationHelper = formation;
        Actors.Spawn(owner, 1);
        Engine.Run(6f);
        Assert.Equal(3.5f, agent.speed);
        Assert.True(Vector3.Distance(drone.transform.position, new Vector3(3, 0, -2)) < 0.1f);

        // With drone mode off, the drone must not follow the owner to -20, whose slot is then at
        // (-17, 0, -2).
        drone.SetDroneMode(false);
        owner.transform.position = new Vector3(-20, 0, 0);
        Engine.Run(2f);
        Assert.Equal(3.5f, agent.speed);
        Assert.True(Vector3.Distance(drone.transform.position, new Vector3(-17, 0, -2)) > 10f);

        drone.SetDroneMode(true);
        // Back in drone mode, ten seconds are enough for the drone to reach the new slot.
        Engine.Run(10f);
        Assert.True(Vector3.Distance(drone.transform.position, new Vector3(-17, 0, -2)) < 0.1f);
    }

    [Fact]
    public void AdvancedProtectorFindingItsOwnerWhileSearchingKeepsTheUnseenEnemyAsItsTarget()
    {
        var drone = Units.AiUnit("Drone", new Vector3(0, 0, 2));
        drone.advancedAi = true;
        Spawn(drone, 1);
        var hidden = Units.Spawn("Hidden", new Vector3(0, 0, 12), 6);
        // The wall at z 8 cuts off the enemy at z 12 from the drone at z 2.
        Wall(new Vector3(0, 0, 8), 6f);
        Engine.Run(0.5f);
        drone.SetDroneMode(true);
        Engine.Run(1f);
        // The owner appears while the drone is in drone mode, and the unseen enemy is expected to
        // stay the drone's target.
        var owner = Units.Seen("Owner", Vector3.zero);
        owner.AddComponent<PlayerController>();
        Actors.Spawn(owner, 1);
        Engine.Run(1f);

        // Once the wall is switched off, the drone has 0.3 s to land a hit on the target it kept.
        Object.FindObjectOfType<BoxCollider>().gameObject.SetActive(false);
        Engine.Run(0.3f);
        Assert.True(hidden.currentHealth < 1000);
    }

    [Fact]
    public void DroneModeControlSwitchesOnlyTheLocalPlayersDrones()
    {
        var mine = Units.AiUnit("Mine", new Vector3(10, 0, 10));
        var theirs = Units.AiUnit("Theirs", new Vector3(-10, 0, 10));
        mine.Protector = theirs.Protector = true;
        // Mine belongs to the local player id and theirs to the next id.
        Spawn(mine, PlayerSpawner.PlayerId);
        Spawn(theirs, PlayerSpawner.PlayerId + 1);
        Engine.Run(0.5f);
        // After spawning, the local drone's Protector is off even though it was set before.
        Assert.False(mine.Protector);

        var control = Make("DroneMode", typeof(DroneModeControl)).GetComponent<DroneModeControl>();
        control.SetDefenceMode(true);
        Assert.True(mine.Protector);
        control.SetDefenceMode(false);
        Assert.False(mine.Protector);
        Assert.True(theirs.Protector);
    }

    [Fact]
    public void HackedUnitFightsForTheHackersTeamUntilTheHackEnds()
    {
        var unit = Units.AiUnit("Unit", Vector3.zero);
        var ally = Units.Spawn("Ally", new Vector3(0, 0, 8), 6);
        var hacker = Units.Spawn("Hacker", new Vector3(8, 0, 0), 5);
        // On team 6, the ally's team, the unit leaves the ally alone for 1.5 s.
        Spawn(unit, 6);
        Engine.Run(1.5f);
        Assert.Equal(1000, ally.currentHealth);

        // Hack(5, 3f) gives the unit to the hacker's team 5; by 3.5 s the test expects the ally to
        // be hurt and the unit to be back on team 6.
        unit.Hack(5, 3f);
        Engine.Run(3.5f);
        float hackerHealth = hacker.currentHealth;
        Assert.True(ally.currentHealth < 1000);
        Assert.Equal(6, unit.GetComponent<NetworkAgent>().TeamIdAi);

        // Back on team 6, the unit now fires on the hacker.
        Engine.Run(3f);
        Assert.True(hacker.currentHealth < hackerHealth);
    }

    [Fact]
    public void SlowDownAndFrostChangeTheAgentSpeed()
    {
        var ai = Units.AiUnit("Ai", Vector3.zero);
        // An ice cube prefab is supplied for the frost damage below.
        ai.gameObject.AddComponent<SpecialBulletEffectApplyer>().iceCubePrefab = Actors.Effect("Ice", 1f);
        Spawn(ai, 5);
        var agent = ai.GetComponent<NavMeshAgent>();
        Engine.Run(0.1f);

        ai.SlowDown(true);
        // The slowed speed is 0.6 of the 3.5 base, checked to four decimals.
        Assert.Equal(2.1f, agent.speed, 4);
        ai.SlowDown(false);
        Assert.Equal(3.5f, agent.speed);

        // Frost is expected to halve the speed to 1.75, still held after 0.5 s and back to 3.5 by
        // 1.5 s.
        ai.GetComponent<CharacterStats>().TakeDamage(Bullet.DamageType.Frost, 1f, 1f, Vector3.zero, Vector3.zero, 0.5f, 1f);
        Engine.Run(0.5f);
        Assert.Equal(1.75f, agent.speed);
        Engine.Run(1f);
        Assert.Equal(3.5f, agent.speed);
    }
}
