/*
 * Drives the mission flow. TrainingScene builds a training level with score objects, a spawn
 * point, three respawn points, and timer, score bar and game-over panels. It also adds a
 * GameManager object holding GameManager, NetworkScoreManager and DirectorTraining. The tests then
 * run the clock and read timer, score and result text. The spawner tests build a prefab and a
 * spawner object and check where instances appear, how many there are and which ids they get.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MissionTests : SceneTest
{
    /// <summary>
    /// Set by TrainingScene and read by the training tests' asserts.
    /// </summary>
    Text timerText, scoreText, gameOverText;
    GameObject timerPanel;

    DirectorTraining TrainingScene(float maxGameTime, int pointsToWin)
    {
        var prefab = Engine.Prefab("Target");
        // Targets get the actor layer, a network view and agent, a finder and stats; maxHealth 30
        // lets one 50-damage hit kill a target.
        prefab.layer = Actors.ActorLayer;
        prefab.AddComponent<PhotonView>();
        prefab.AddComponent<NetworkAgent>();
        prefab.AddComponent<ComponentFinder>();
        prefab.AddComponent<CharacterStats>().maxHealth = 30f;

        new GameObject("ScoreManager", typeof(ScoreManager));
        new GameObject("MainScoreText", typeof(Text));
        new GameObject("PlayerSpawnPosPVE").transform.position = new Vector3(0, 0, 0);
        for (int i = 0; i < 3; i++)
        {
            // Respawn points sit at x = 10, 20 and 30, in the order targets are expected to use
            // them.
            var respawn = new GameObject("Respawn" + i) { tag = "Respawn" };
            respawn.transform.position = new Vector3(10 * (i + 1), 0, 0);
        }
        timerPanel = new GameObject("Timer");
        timerText = Actors.Child<Text>(timerPanel, "TimerText", Vector3.zero);
        timerPanel.SetActive(false);
        var bar = new GameObject("Bar", typeof(Slider));
        scoreText = Actors.Child<Text>(bar, "BarText", Vector3.zero);
        var gameOverPanel = new GameObject("GameOver");
        gameOverText = Actors.Child<Text>(gameOverPanel, "GameOverText", Vector3.zero);
        gameOverPanel.SetActive(false);

        var managers = new GameObject("GameManager");
        // Inactive while components are added, so their Awake and OnEnable run only after every
        // field is assigned.
        managers.SetActive(false);
        var gameManager = managers.AddComponent<GameManager>();
        gameManager.timerPanel = timerPanel;
        gameManager.gameOverPanel = gameOverPanel;
        gameManager.gameOverText = gameOverText;
        var scores = managers.AddComponent<NetworkScoreManager>();
        scores.trainingScoreSlider = bar.GetComponent<Slider>();
        scores.trainingScoreText = scoreText;
        var director = managers.AddComponent<DirectorTraining>();
        director.missionData = new MissionData { maxGameTime = maxGameTime, pointsToWin = pointsToWin };
        director.targetPrefab = prefab;
        // With two targets at most, killing one makes room for exactly one replacement.
        director.maxTargetsCount = 2;
        managers.SetActive(true);
        return director;
    }

    [Fact]
    public void TrainingKeepsTargetsAliveCountsDownAndEndsTheGame()
    {
        TrainingScene(3f, 100);
        Engine.Frame(0.02f);
        Assert.True(timerPanel.activeSelf);
        Assert.Equal("0/100", scoreText.text);
        // Respawn points are turned to face -x, toward the player spawn at the origin.
        Assert.True(Quaternion.LookRotation(Vector3.left) == GameObject.Find("Respawn1").transform.rotation);

        Engine.Run(1.2f);
        // About 1.22 s into a 3 s game, the timer shows 00:02.
        Assert.Equal("00:02", timerText.text);
        var targets = CharacterStats.searhableCharacters;
        Assert.Equal(2, targets.Count);
        Assert.True(targets[0].scTransform.position == new Vector3(10, 0, 0));
        Assert.True(targets[1].scTransform.position == new Vector3(20, 0, 0));
        Assert.Equal(TEAM.NONE, targets[0].scTeamId);

        // 50 damage against 30 health kills the first target, with the local player's id passed as
        // the attacker. The score then reaches 100/100, and a new target appears at x = 30 to keep
        // two alive.
        targets[0].csCharacterStats.TakeDamage(Bullet.DamageType.Ballistic, 50f, 1f, Vector3.zero, Vector3.zero, 0f, 0f, PlayerSpawner.PlayerId);
        Engine.Run(0.7f);
        Assert.Equal("100/100", scoreText.text);
        Assert.Equal(2, CharacterStats.searhableCharacters.Count);
        Assert.True(CharacterStats.searhableCharacters[1].scTransform.position == new Vector3(30, 0, 0));

        Engine.Run(1.5f);
        // Past 3 s the game ends. 100 points only equals pointsToWin 100, so it is a defeat rated
        // 0/5, and every target and network agent is removed.
        Assert.Equal("Defeat, rating 0/5", gameOverText.text);
        Assert.Empty(CharacterStats.searhableCharacters);
        Assert.Empty(Object.FindObjectsOfType<NetworkAgent>());
    }

    /// <summary>
    /// 170 is 70 above 100, which is three whole fifths (20 each) of the target, giving 3/5. 300 is
    /// ten fifths above and shows 5/5, so the rating stops at five.
    /// </summary>
    [Theory]
    [InlineData(170, "Victory, rating 3/5")]
    [InlineData(300, "Victory, rating 5/5")]
    public void AScoreAbovePointsToWinWinsOneStarPerFifthAboveIt(int score, string result)
    {
        TrainingScene(0.5f, 100);
        Engine.Frame(0.02f);
        ScoreManager.ChangeScore(score);
        Engine.Run(0.6f);
        Assert.Equal(result, gameOverText.text);
    }

    [Fact]
    public void PlayerSpawnerSpawnsTheLocalPlayerAndRespawnsItAfterItsDeath()
    {
        new GameObject("CameraPositions");
        var camera = new GameObject("Camera", typeof(Camera), typeof(GameCamera));
        var spawnPos = new GameObject("PlayerSpawnPosPVE").transform;
        spawnPos.position = new Vector3(5, 0, 5);
        spawnPos.rotation = Quaternion.Euler(0, 90, 0);
        var prefab = Engine.Prefab("Hero");
        prefab.AddComponent<PhotonView>();
        prefab.AddComponent<NetworkAgent>();
        prefab.AddComponent<ComponentFinder>();
        prefab.AddComponent<PlayerController>();
        prefab.AddComponent<CharacterStats>();
        new GameObject("Spawner").AddComponent<PlayerSpawner>().playerPrefab = prefab;

        // Within 0.1 s the spawner creates the local player at the PVE spawn point with its yaw of
        // 90, and gives its agent the local player and team ids.
        Engine.Run(0.1f);

        var player = PlayerSpawner.myActivePlayer;
        Assert.Equal("Hero(Clone)", player.name);
        Assert.True(player.transform.position == new Vector3(5, 0, 5));
        Assert.Equal(90f, player.transform.eulerAngles.y, 2);
        Assert.Equal(PlayerSpawner.PlayerId, player.GetComponent<NetworkAgent>().PlayerId);
        Assert.Equal(PlayerSpawner.TeamId, player.GetComponent<NetworkAgent>().TeamId);
        player.transform.position = new Vector3(8, 0, 1);
        // The GameCamera moves to the player's position on the next frame.
        Engine.Frame(0.02f);
        Assert.True(camera.transform.position == new Vector3(8, 0, 1));

        // A 1000-damage hit kills the player. By 4.9 s it is destroyed and the camera is raised
        // above y 4; by 5.1 s a new player is spawned and the camera is back at the spawn point.
        player.GetComponent<CharacterStats>().TakeDamage(Bullet.DamageType.Ballistic, 1000f, 1f, Vector3.zero, Vector3.zero);
        Engine.Run(4.9f);
        Assert.True(player == null);
        Assert.True(camera.transform.position.y > 4f);
        Engine.Run(0.2f);
        Assert.True(PlayerSpawner.myActivePlayer != null);
        Assert.True(camera.transform.position == new Vector3(5, 0, 5));
    }

    [Fact]
    public void SpawnerLocalSpawnsFromItsPoolAtItsRateUntilItsResourceIsUsed()
    {
        var enemy = Engine.Prefab("Enemy");
        var flash = Engine.Prefab("Flash");
        var spawnerGo = new GameObject("Spawner");
        spawnerGo.SetActive(false);
        Actors.Child<Transform>(spawnerGo, "BarrelEnd", new Vector3(0, 2, 0));
        Actors.Child<Transform>(spawnerGo, "SpownPoint", new Vector3(0, 0, 3));
        var spawner = spawnerGo.AddComponent<SpawnerLocal>();
        spawner.enemyPrefab = enemy;
        spawner.flashPrefab = flash;
        // With a start resource of 3, eight seconds yield exactly three enemies, each with its own
        // flash.
        spawner.spownRate = 60f;
        spawner.startSpownResource = 3;
        spawnerGo.SetActive(true);

        Engine.Run(8f);
        Assert.Equal(3, Count("Enemy(Clone)"));
        Assert.Equal(3, Count("Flash(Clone)"));
        var enemies = Object.FindObjectsOfType<Transform>();
        Assert.True(System.Array.Exists(enemies, t => t.name == "Enemy(Clone)" && t.position == new Vector3(3, 0, 0)));
        Assert.Equal(270f, spawnerGo.transform.eulerAngles.y, 1);

        // The test expects exactly one more enemy from toggling the spawner off and on, one active
        // frame, and three inactive seconds.
        spawnerGo.SetActive(false);
        spawnerGo.SetActive(true);
        Engine.Frame(0.02f);
        spawnerGo.SetActive(false);
        Engine.Run(3f);
        Assert.Equal(4, Count("Enemy(Clone)"));
    }

    static int Count(string name)
    {
        return System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == name).Length;
    }

    [Fact]
    public void SpawnerMakesEnemiesAndBonusesSceneObjectsOfTheirSentinelTeams()
    {
        var prefab = Engine.Prefab("Drone");
        prefab.AddComponent<PhotonView>();
        prefab.AddComponent<NetworkAgent>();
        var spawnerGo = new GameObject("Spawner");
        spawnerGo.SetActive(false);
        Actors.Child<Transform>(spawnerGo, "BarrelEnd", new Vector3(0, 1, 0));
        Actors.Child<Transform>(spawnerGo, "SpownPoint", Vector3.zero);
        var spawner = spawnerGo.AddComponent<Spawner>();
        spawner.enemyPrefab = prefab;
        // The test expects a spawned bonus to sit at the BarrelEnd position with both its team and
        // player id equal to -999.
        spawner.spawnObjType = Spawner.SpawnObjType.Bonus;
        spawnerGo.SetActive(true);
        Engine.Frame(0.02f);

        spawner.SpawnEnemy();

        var drone = Object.FindObjectOfType<NetworkAgent>();
        Assert.True(drone.transform.position == new Vector3(0, 1, 0));
        Assert.Equal(-999, drone.TeamId);
        Assert.Equal(-999, drone.PlayerId);
    }
}
