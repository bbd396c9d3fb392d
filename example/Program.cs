// The host's part: builds the training scene in code, as a scene file would hold it, runs frames
// through the stand-in engine until the mission ends, and prints what the game's UI shows.
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Actors go on this layer, and the bullet's mask is built from it: 1 &lt;&lt; 8 = 256, so
    /// rounds register hits only on layer 8 objects such as the player and the targets.
    /// </summary>
    const int ActorLayer = 8;
    /// <summary>
    /// At 0.02 s per frame, 50 frames make a second: the 60 s mission lasts 3000 frames, and
    /// printing every 250 frames reports every 5 s of game time.
    /// </summary>
    const float FrameTime = 0.02f;

    public static void Main()
    {
        Engine.Reset();
        // A fixed seed makes every run of this scene produce the same random values.
        UnityEngine.Random.InitState(1);

        // Prefabs, registered as resources by their names.
        GameObject hit = Engine.Prefab("Hit");
        hit.AddComponent<HitEffect>().maxLifeTime = 0.3f;

        GameObject bullet = Engine.Prefab("Bullet");
        BulletFast bulletFast = bullet.AddComponent<BulletFast>();
        // The visible round is a child at the bullet's origin, with a short trail attached to it.
        bulletFast.fakeBullet = Child(bullet, "FakeBullet", Vector3.zero).transform;
        bulletFast.fakeBullet.gameObject.AddComponent<TrailRenderer>().time = 0.1f;
        bulletFast.layerMask = 1 << ActorLayer;
        bulletFast.hitEffectPrefab = hit;

        GameObject target = Engine.Prefab("Target");
        Actor(target, 30f);

        GameObject player = Engine.Prefab("Player");
        Actor(player, 100f);
        player.AddComponent<PlayerController>().enabled = false;
        NavMeshAgent agent = player.AddComponent<NavMeshAgent>();
        agent.speed = 4f;
        Transform platform = Child(player, "WeaponPlatform", new Vector3(0, 1, 0)).transform;
        ComponentFinder finder = player.GetComponent<ComponentFinder>();
        finder.weaponPlatformHorizontal = platform;
        // The eye point and the horizontal weapon platform share one transform, so aiming and
        // seeing start from the same point 1 unit above the player.
        finder.eyePoint = platform;
        finder.cameraPosition = Child(player, "CameraPoint", new Vector3(0, 3, -5)).transform;
        player.AddComponent<WeaponManager>();
        ShooterBullet gun = Child(platform.gameObject, "Rifle", new Vector3(0, 0, 0.6f)).AddComponent<ShooterBullet>();
        gun.bulletPrefab = bullet;
        gun.bulletsAtOnce = 1;
        gun.spreadX = gun.spreadY = 0f;
        gun.damage = 10f;
        gun.fireRate = 300f;
        gun.clipSize = 30;
        gun.reloadTime = 1.5f;
        Ai ai = player.AddComponent<Ai>();
        ai.scanRadius = 60f;
        ai.shootRadius = 40f;
        ai.stopRadius = 20f;
        ai.rotationSpeed = 20f;
        // Radii nest as scan 60 > shoot 40 > stop 20, so a target is detected before it can be
        // shot at.
        ai.angelToShoot = 10f;

        // The scene.
        new GameObject("UpdateManager", typeof(UpdateManager));
        new GameObject("ScoreManager", typeof(ScoreManager));
        Text mainScore = new GameObject("MainScoreText", typeof(Text)).GetComponent<Text>();

        GameObject positions = new GameObject("CameraPositions");
        Child(positions, "DefaultCenter", new Vector3(0, 20, -20)).AddComponent<CameraStaticPosition>();
        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.AddComponent<GameCamera>();

        new GameObject("PlayerSpawnPosPVE");
        // Four respawn points lie on a circle of radius 25 at 45, 135, 225 and 315 degrees; for i
        // = 0, rotating (0, 0, 25) by 45 degrees gives about (17.68, 0, 17.68).
        for (int i = 0; i < 4; i++)
        {
            GameObject respawn = new GameObject("Respawn" + i);
            respawn.tag = "Respawn";
            respawn.transform.position = Quaternion.Euler(0, 90 * i + 45, 0) * new Vector3(0, 0, 25);
        }

        GameObject timerPanel = new GameObject("TimerPanel");
        Text timerText = Child(timerPanel, "TimerText", Vector3.zero).AddComponent<Text>();
        // The timer panel, score bar and game-over panel start hidden; GameManager.GameOver shows
        // the game-over panel when the mission ends.
        timerPanel.SetActive(false);
        Slider scoreSlider = new GameObject("TrainingScoreBar", typeof(Slider)).GetComponent<Slider>();
        Text scoreText = Child(scoreSlider.gameObject, "TrainingScoreText", Vector3.zero).AddComponent<Text>();
        scoreSlider.gameObject.SetActive(false);
        GameObject gameOverPanel = new GameObject("GameOverPanel");
        Text gameOverText = Child(gameOverPanel, "GameOverText", Vector3.zero).AddComponent<Text>();
        gameOverPanel.SetActive(false);

        new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>().playerPrefab = player;

        GameObject managers = new GameObject("GameManager");
        // The manager object stays inactive while its components are added and wired, and it is
        // activated only after missionData and targetPrefab are set, so nothing on it starts with
        // empty fields.
        managers.SetActive(false);
        GameManager gameManager = managers.AddComponent<GameManager>();
        gameManager.timerPanel = timerPanel;
        gameManager.gameOverPanel = gameOverPanel;
        gameManager.gameOverText = gameOverText;
        NetworkScoreManager scoreManager = managers.AddComponent<NetworkScoreManager>();
        scoreManager.trainingScoreSlider = scoreSlider;
        scoreManager.trainingScoreText = scoreText;
        DirectorTraining director = managers.AddComponent<DirectorTraining>();
        director.missionData = new MissionData { maxGameTime = 60f, pointsToWin = 1000 };
        director.targetPrefab = target;
        managers.SetActive(true);

        // The game.
        Console.WriteLine("Training mission: " + director.missionData.maxGameTime + " s, " + director.missionData.pointsToWin + " points to win");
        int frame = 0;
        // IsGameOver turns true once the director calls GameManager.GameOver; the 100000-frame cap
        // (2000 s of game time) ends the loop even if the mission never finishes.
        while (!gameManager.IsGameOver && frame < 100000)
        {
            Engine.Frame(FrameTime);
            if (++frame % 250 == 0)
            {
                Console.WriteLine("Timer " + timerText.text + "  score bar " + scoreText.text + "  score " + mainScore.text);
            }
        }
        Engine.Run(1f, FrameTime);
        Console.WriteLine("Timer " + timerText.text + "  score bar " + scoreText.text + "  score " + mainScore.text);
        Console.WriteLine(gameOverText.text);
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        // Passing false keeps local values, so the position set next is relative to the parent.
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>
    /// DamageReciever is added last because its Awake looks up CharacterStats and NetworkAgent with
    /// GetComponentInParent, which also searches the object itself; added earlier, it could find
    /// neither.
    /// </summary>
    static void Actor(GameObject actor, float maxHealth)
    {
        actor.layer = ActorLayer;
        actor.AddComponent<PhotonView>();
        actor.AddComponent<NetworkAgent>();
        actor.AddComponent<ComponentFinder>();
        actor.AddComponent<CharacterStats>().maxHealth = maxHealth;
        actor.AddComponent<CapsuleCollider>();
        actor.AddComponent<DamageReciever>();
    }
}
