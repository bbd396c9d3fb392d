/*
 * Checks how CharacterStats turns hits into health changes and what follows: damage types and
 * resistances, timed frost, fire and healing effects, regeneration and repair, and deaths with
 * score, pooled effects and dead bodies. It also checks the health bars and notices shown on
 * screen. Hurt wraps TakeDamage with a coefficient of 1, the target's own position and no
 * direction. Each test builds characters with Actors helpers, spawns them on a team, runs a frame
 * when start-up code must run, then applies hits and advances time. Static events and the game
 * mode changed by a test are restored in finally blocks so later tests do not see them.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Character;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using static Bullet.DamageType;

public class DamageTests : SceneTest
{
    /// <summary>
    /// playerId defaults to 2; the kill test passes 1 to make the kill the local player's, which is
    /// what pays score.
    /// </summary>
    static void Hurt(CharacterStats stats, float damage, Bullet.DamageType type = Ballistic, float effect = 0f, float time = 0f, int playerId = 2)
    {
        stats.TakeDamage(type, damage, 1f, stats.transform.position, Vector3.zero, effect, time, playerId);
    }

    static HealthSlider Bar(string name)
    {
        return Make(name, typeof(Slider), typeof(HealthSlider)).GetComponent<HealthSlider>();
    }

    /// <summary>
    /// Builds a character marked with the Base searchable type and spawns it on the given team.
    /// </summary>
    static CharacterStats Base(string name, int team)
    {
        var go = Actors.Character(name, Vector3.zero);
        go.GetComponent<CharacterStats>().searchableCharacterType = SearchableCharacter.SearchableCharacterType.Base;
        return Actors.Spawn(go, team);
    }

    [Fact]
    public void ResistedDamageIsWholeAndALocalKillPaysAndLeavesPooledEffectAndBody()
    {
        Actors.UpdateManager();
        // The score is reset so the 200 asserted later comes from the kill alone.
        Make("Score", typeof(ScoreManager)).GetComponent<ScoreManager>().InstanceResetScore();
        var go = Actors.Character("Monster", new Vector3(3, 0, 4));
        var stats = go.GetComponent<CharacterStats>();
        stats.power = 3;
        stats.damageCoeffFire = 0.5f;
        stats.deathEffectPrefab = Actors.Effect("Boom", 1f);
        stats.deadBodyPrefab = Engine.Prefab("Body");
        stats.deadBodyPrefab.AddComponent<DeadBodyLifetime>().lifeTime = 1f;
        Actors.Spawn(go, 2);
        // After the first frame exactly one body and one death effect exist, or Single throws; the
        // asserts after the kill check these same objects, so the kill reuses them rather than
        // creating new ones.
        Engine.Frame(0.02f);
        var body = Resources.FindObjectsOfTypeAll<DeadBodyLifetime>().Single().gameObject;
        var effect = Resources.FindObjectsOfTypeAll<HitEffect>().Single().gameObject;
        Assert.Contains(stats.MySearchableCharacter, CharacterStats.searhableCharacters);

        // With power 3 and the halved fire coefficient, the ballistic and fire hits together take
        // 17 from 100 and leave a whole number.
        Hurt(stats, 10.9f);
        Hurt(stats, 15f, Fire);
        Assert.Equal(83f, stats.currentHealth);
        // 90 more kills the monster; dealt by player 1 it pays 200 score, destroys the monster and
        // removes it from the searchable list.
        Hurt(stats, 90f, Explosive, playerId: 1);
        Engine.Frame(0.02f);

        Assert.Equal(200, ScoreManager.GetScore());
        Assert.True(go == null);
        Assert.Empty(CharacterStats.searhableCharacters);
        Assert.True(effect.activeSelf && body.activeSelf);
        Assert.Equal(new Vector3(3, 0, 4), body.transform.position);
        // After the body's 1 s lifetime it is disabled, not destroyed.
        Engine.Run(1.1f);
        Assert.False(body.activeSelf);
    }

    static Renderer Part(GameObject go, string name)
    {
        return Actors.Child<MeshRenderer>(go, name, Vector3.zero);
    }

    static CharacterCustomizer AddLook(GameObject go)
    {
        var look = go.AddComponent<CharacterCustomizer>();
        look.renderers = new List<Transform> { Part(go, "Skin").transform };
        look.customHeads = new[] { Part(go, "Head0").gameObject, Part(go, "Head1").gameObject };
        look.customMaterials = new List<Material> { new Material(), new Material() };
        var monster = go.AddComponent<MonsterCustomizer>();
        monster.renderers = new[] { Part(go, "Hide") };
        monster.typeMaterials = new[] { new Material(), new Material(), new Material() };
        var skin = go.AddComponent<MonsterSkinCustomizer>();
        skin.meshes = new[] { Part(go, "Mesh0"), Part(go, "Mesh1") };
        skin.materials = new[] { new Material(), new Material() };
        return look;
    }

    [Fact]
    public void FrostTypeLowersResistanceAndTheBodyTakesTheActorsLook()
    {
        // The saved unlock entry carries mt 1 and h 1, matching the Skin material index 1 and
        // Head1 that the dead body is expected to show.
        PlayerPrefs.SetString(ItemUnlocksData.charactersKey, "{\"dataList\":[{\"id\":0,\"mt\":1,\"h\":1}]}");
        var go = Actors.Character("Monster", Vector3.zero);
        var stats = go.GetComponent<CharacterStats>();
        stats.actorType = CharacterStats.ActorType.Character;
        stats.deadBodyPrefab = Engine.Prefab("Body");
        // The body prefab gets the same customizer layout as the actor, with its own separate
        // materials.
        AddLook(stats.deadBodyPrefab);
        var look = AddLook(go);
        go.GetComponent<MonsterCustomizer>().deadBodySize = 1.5f;
        // Mesh and material 1 are chosen on the actor; the body is expected to show Mesh1.
        go.GetComponent<MonsterSkinCustomizer>().meshId = go.GetComponent<MonsterSkinCustomizer>().materialId = 1;
        go.SetActive(true);
        go.GetComponent<NetworkAgent>().SetCharacter(2, 2, 2);
        look.SetCharacterMods();
        Engine.Frame(0.02f);

        // The frost and fire hits of 20 each leave 65 health, 35 lost in all.
        Hurt(stats, 20f, Frost);
        Hurt(stats, 20f, Fire);
        Assert.Equal(65f, stats.currentHealth);
        var monsterMaterial = go.GetComponent<MonsterCustomizer>().typeMaterials[2];
        Assert.Same(monsterMaterial, go.transform.Find("Hide").GetComponent<Renderer>().material);
        Hurt(stats, 100f);
        Engine.Frame(0.02f);

        // The body is found by its MonsterSkinCustomizer; Skin and Hide are expected to carry the
        // actor's own material objects, while Mesh1 carries the body's own materials[1], so the
        // customizers pass look data on in different ways.
        var dead = Object.FindObjectOfType<MonsterSkinCustomizer>().transform;
        System.Func<string, Material> material = name => dead.Find(name).GetComponent<Renderer>().material;
        System.Func<string, bool> shown = name => dead.Find(name).gameObject.activeSelf;
        Assert.Same(look.customMaterials[1], material("Skin"));
        Assert.True(shown("Head1") && !shown("Head0"));
        Assert.Same(monsterMaterial, material("Hide"));
        Assert.Equal(1.5f, dead.localScale.x);
        Assert.True(shown("Mesh1") && !shown("Mesh0"));
        Assert.Same(dead.GetComponent<MonsterSkinCustomizer>().materials[1], material("Mesh1"));
    }

    [Fact]
    public void FrostSlowsAiAndPlayerFireTicksThriceHealingShows()
    {
        Actors.UpdateManager();
        var monsterGo = Actors.Character("Monster", new Vector3(20, 0, 0));
        var agent = monsterGo.AddComponent<NavMeshAgent>();
        agent.speed = 4f;
        monsterGo.AddComponent<Ai>();
        var playerGo = Actors.Character("Player", Vector3.zero);
        playerGo.AddComponent<PlayerController>();
        foreach (var go in new[] { monsterGo, playerGo })
        {
            var fx = go.AddComponent<SpecialBulletEffectApplyer>();
            fx.iceCubePrefab = Actors.Effect("Ice" + go.name, 0f);
            fx.fireEffectPrefab = Actors.Effect("Fire" + go.name, 0f);
            fx.healingEffectPrefab = Actors.Effect("Heal" + go.name, 0f);
        }
        var monster = Actors.Spawn(monsterGo, 2);
        var player = Actors.Spawn(playerGo, 1);
        // Holding v at 1 drives the player forward along z every frame.
        var forward = new CrossPlatformInputManager.VirtualAxis("v");
        CrossPlatformInputManager.RegisterVirtualAxis(forward);
        forward.Update(1f);
        Engine.Frame(0.02f);

        // Frost with effect 0.5 for 1 s halves the agent speed from 4 to 2.
        Hurt(monster, 10f, Frost, 0.5f, 1f);
        Hurt(player, 10f, Frost, 0.5f, 1f);
        Assert.Equal(2f, agent.speed);
        // Frozen, the player covers 1.25 in 0.5 s, 2.5 units per second; once the 1 s frost has
        // passed the same half second covers 2.5, twice as far.
        float z = playerGo.transform.position.z;
        Engine.Run(0.5f);
        Assert.Equal(1.25f, playerGo.transform.position.z - z, 2);
        Engine.Run(0.6f);
        Assert.Equal(4f, agent.speed);
        z = playerGo.transform.position.z;
        Engine.Run(0.5f);
        Assert.Equal(2.5f, playerGo.transform.position.z - z, 2);

        // The fire hit takes 10 at once, 90 to 80; over the next 4 s health drops 30 more, three
        // ticks of 10.
        Hurt(monster, 10f, Fire, 3f, 3.5f);
        Assert.Equal(80f, monster.currentHealth);
        Engine.Run(4f);
        Assert.Equal(50f, monster.currentHealth);

        // Negative damage of type Healing adds 20, and the heal effect spawns parented to the
        // monster.
        Hurt(monster, -20f, Healing, 1f, 1f);
        Assert.Equal(70f, monster.currentHealth);
        var heal = GameObject.Find("HealMonster(Clone)");
        Assert.True(heal.activeSelf && heal.transform.parent == monsterGo.transform);

        // a unit disabled while frozen is frozen and thawed anew once enabled
        Hurt(monster, 0f, Frost, 0.5f, 1f);
        monsterGo.SetActive(false);
        monsterGo.SetActive(true);
        Hurt(monster, 0f, Frost, 0.5f, 1f);
        Engine.Run(1.1f);
        // The base speed of 4 returns after 1.1 s, so the freeze from before the disable does not
        // keep the agent slowed.
        Assert.Equal(4f, agent.speed);
    }

    [Fact]
    public void RegenerationTakeHealthAndRepairHealForceFieldRecharges()
    {
        var go = Actors.Character("Unit", Vector3.zero);
        var stats = go.GetComponent<CharacterStats>();
        stats.regenRate = 0.05f;
        stats.regenCooldown = 1f;
        var field = Actors.Child<ForceField>(go, "Field", Vector3.zero);
        go.GetComponent<ComponentFinder>().forceField = field.transform;
        Actors.Spawn(go, 2);
        // 60 damage leaves 40, and after the 1 s regen cooldown health has climbed to 45.
        Hurt(stats, 60f);

        Engine.Run(1.1f);
        Assert.Equal(45f, stats.currentHealth);
        // TakeHealth without an argument adds 20, with one it adds that amount; Repair fills up to
        // 100.
        stats.TakeHealth();
        Assert.Equal(65f, stats.currentHealth);
        stats.TakeHealth(10f);
        Assert.Equal(75f, stats.currentHealth);
        stats.Repair();
        Assert.Equal(100f, stats.currentHealth);

        // After a 200 hit drains the field, TurnOnForceField shows it again at full power.
        field.TakeHit(200f);
        stats.TurnOnForceField();
        Assert.True(field.gameObject.activeSelf);
        Assert.Equal(field.maxPower, field.Power);
    }

    [Fact]
    public void SetAliveScalesSavedHealthLoadsTamperedHealthDisconnects()
    {
        var enemy = Actors.Spawn(Actors.Character("Enemy", Vector3.zero, 15f), -777);
        // SetAlive(1.5) sets both current health and the network agent's max health to 23.
        enemy.SetAlive(1.5f);
        Assert.True(enemy.currentHealth == 23f && enemy.GetComponent<NetworkAgent>().MaxHealth == 23f);

        var go = Actors.Character("Player", Vector3.zero);
        go.AddComponent<PlayerController>();
        var player = Actors.Spawn(go, 1);
        Hurt(player, 40f);
        // The saved 60 comes back on load although Repair filled health in between.
        player.SaveHealthState();
        player.Repair();
        player.LoadHealthState();
        Assert.Equal(60f, player.currentHealth);
        Hurt(player, 10f);
        Assert.True(PhotonNetwork.connected);

        // Health forced to 1000, above the maximum, makes the next hit disconnect from Photon,
        // while the ordinary hit before kept the connection.
        player.currentHealth = 1000f;
        Hurt(player, 10f);
        Assert.False(PhotonNetwork.connected);
    }

    [Fact]
    public void AllyBaseWarnsAtMostEverySevenSecondsAndDeathIsAnnounced()
    {
        Bar("AllyBaseHealthSlider");
        // The notifications object is wired while inactive so the manager finds its text when
        // activated.
        var notes = Make("Notifications");
        notes.SetActive(false);
        var text = notes.AddComponent<NotificationsManager>().notificationText = notes.AddComponent<Text>();
        notes.SetActive(true);
        var ally = Base("Base", 1);
        var destroyed = new List<int>();
        // The handler is removed in finally because OnBaseDestroyed is static and would outlive
        // the test.
        CharacterStats.BaseDestroyed handler = id => destroyed.Add(id);
        CharacterStats.OnBaseDestroyed += handler;
        try
        {
            // The first hit warns; the warning hides by 3.5 s and a hit then stays silent, while a
            // hit 4 s later, 7.5 s after the first, warns again.
            Hurt(ally, 10f);
            Assert.True(text.enabled);
            Engine.Run(3.5f);
            Assert.False(text.enabled);
            Hurt(ally, 10f);
            Assert.False(text.enabled);
            Engine.Run(4f);
            Hurt(ally, 10f);
            Assert.True(text.enabled);

            // Killing the ally base raises OnBaseDestroyed once, with 1.
            Hurt(ally, 100f);
            Assert.Equal(new[] { 1 }, destroyed);
        }
        finally
        {
            CharacterStats.OnBaseDestroyed -= handler;
        }
    }

    [Fact]
    public void PlayerHasTheHudBarOthersOwnBarsThatFollowAndGo()
    {
        Make("GameManager", typeof(GameManager));
        var hud = Bar("PlayerHealthSlider");
        var bar = Engine.Prefab("Bar").AddComponent<HealthSlider>();
        bar.slider = Actors.Child<Slider>(bar.gameObject, "Slider", Vector3.zero);
        bar.nameText = Actors.Child<Text>(bar.gameObject, "Name", Vector3.zero);
        bar.fillImage = Actors.Child<Image>(bar.gameObject, "Fill", Vector3.zero);
        var actors = new List<CharacterStats>();
        // Me is player 1 with an enabled PlayerController, Mate is player 3 on the same team with
        // a disabled one, Drone is player 1 without one, and Foe is on team 2.
        foreach (var (name, player, team) in new[] { ("Me", 1, 1), ("Mate", 3, 1), ("Drone", 1, 1), ("Foe", 2, 2) })
        {
            var go = Actors.Character(name, Vector3.zero);
            go.GetComponent<CharacterStats>().healthBarPrefab = bar.gameObject;
            if (name.StartsWith("M")) go.AddComponent<PlayerController>().enabled = name == "Me";
            go.SetActive(true);
            go.GetComponent<NetworkAgent>().SetCharacter(player, team, 0);
            actors.Add(go.GetComponent<CharacterStats>());
        }
        Engine.Frame(0.02f);
        // Four sliders: the HUD bar, taken by Me, and bars for the other three.
        Assert.Equal(4, Object.FindObjectsOfType<HealthSlider>().Length);
        Assert.Same(hud, actors[0].HealthSlider);

        foreach (var stats in actors) Hurt(stats, 30f);
        actors[3].transform.position = new Vector3(7, 2, 0);
        Engine.Frame(0.02f);
        var bars = actors.Select(a => a.HealthSlider).ToList();
        // Each bar reads 70 after 30 damage and is shown.
        Assert.All(bars, b => Assert.True(b.slider.value == 70f && b.slider.gameObject.activeSelf));
        // Only the teammate's bar shows a name; fill colours are friend for Mate, mine for Drone,
        // which shares player 1 with Me, and enemy for Foe.
        Assert.True(bars[1].nameText.enabled && !bars[2].nameText.enabled);
        Assert.Equal("Player", bars[1].nameText.text);
        Assert.Equal(new[] { bar.friendColor, bar.mineColor, bar.enemyColor }, bars.Skip(1).Select(b => b.fillImage.color));
        Assert.Equal(new Vector3(7, 2, 0), bars[3].transform.position);

        // Killing the foe destroys its own bar within 0.04 s, while the HUD bar stays.
        Hurt(actors[3], 100f);
        Engine.Run(0.04f);
        Assert.True(bars[3] == null && hud != null);
    }

    [Fact]
    public void BasesShareAllyOrEnemyHudBarTurnedInDefence()
    {
        var allyBar = Bar("AllyBaseHealthSlider");
        var enemyBar = Bar("EnemyBaseHealthSlider");
        // The enemy bar starts hidden and is expected to be shown by the hit.
        enemyBar.gameObject.SetActive(false);
        var enemy = Base("EnemyBase", 2);
        // Defence mode is set only around the hits and reset in finally, as the mode is static.
        PlayerSpawner.MyGameMode = PlayerSpawner.GameMode.Defence;
        try
        {
            Hurt(Base("AllyBase", 1), 10f);
            Hurt(enemy, 30f);
        }
        finally
        {
            PlayerSpawner.MyGameMode = PlayerSpawner.GameMode.Empty;
        }
        // Bases use the HUD bars by team; in Defence the ally bar runs right to left and the enemy
        // bar left to right.
        Assert.Equal(90f, allyBar.slider.value);
        Assert.Equal(70f, enemyBar.slider.value);
        Assert.True(enemyBar.gameObject.activeSelf);
        Assert.Equal(Slider.Direction.RightToLeft, allyBar.slider.direction);
        Assert.Equal(Slider.Direction.LeftToRight, enemyBar.slider.direction);
    }
}
