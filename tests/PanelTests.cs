/*
 * Tests menu and in-game panels: mode buttons under a UIManager, the ad loading panel, the vehicle
 * button, the border particle effect, graphics settings, the laser sight and the contact checker.
 * Each test builds its objects, often inactive until fields are set. It then moves objects, calls
 * methods or clicks buttons, and advances the engine before checking active flags, emission,
 * renderer settings or line lengths.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PanelTests : SceneTest
{
    static Button ModeButton(GameObject menu, UIScreen.UIScreenType screen, PlayerSpawner.GameMode mode)
    {
        // The button object gets a RectTransform, a Button and a ChangeModeButton carrying the
        // screen to show and the game mode to set.
        var go = new GameObject(screen + "Button", typeof(RectTransform), typeof(Button));
        go.transform.SetParent(menu.transform, false);
        var button = go.AddComponent<ChangeModeButton>();
        button.uiType = screen;
        button.setGameMode = mode;
        return go.GetComponent<Button>();
    }

    [Fact]
    public void ModeButtonSetsTheGameModeShowsItsScreenAndClicks()
    {
        PlayerSpawner.MyGameMode = PlayerSpawner.GameMode.Empty;
        var menu = new GameObject("Menu", typeof(RectTransform));
        // Kept inactive until the click sound, screens and buttons are in place.
        menu.SetActive(false);
        var click = menu.AddComponent<AudioSource>();
        menu.AddComponent<UIManager>().clickSound = click;
        var screens = new[] { "MainMenu", "GameModes", "Settings" }.Select(name => Actors.Child<UIScreen>(menu, name, Vector3.zero)).ToArray();
        // Screen types are assigned by index, so MainMenu, GameModes and Settings take the enum
        // values 0, 1 and 2.
        for (int i = 0; i < screens.Length; i++) screens[i].screenType = (UIScreen.UIScreenType)i;
        var play = ModeButton(menu, UIScreen.UIScreenType.GameModes, PlayerSpawner.GameMode.Defence);
        // A button whose mode is Empty; the test expects it to leave the current mode as it was.
        var back = ModeButton(menu, UIScreen.UIScreenType.Settings, PlayerSpawner.GameMode.Empty);
        menu.SetActive(true);

        var modes = new PlayerSpawner.GameMode[2];
        bool[] shownAfterPlay;
        try
        {
            play.onClick.Invoke();
            modes[0] = PlayerSpawner.MyGameMode;
            shownAfterPlay = screens.Select(s => s.gameObject.activeSelf).ToArray();
            // Sounds are off for the second click, so exactly one click sound should play.
            SettingsManager.enableSounds = false;
            back.onClick.Invoke();
            modes[1] = PlayerSpawner.MyGameMode;
        }
        finally
        {
            // Restored even if a click throws, since both values are static and shared with other
            // tests.
            SettingsManager.enableSounds = true;
            PlayerSpawner.MyGameMode = PlayerSpawner.GameMode.Empty;
        }
        Assert.Equal(new[] { PlayerSpawner.GameMode.Defence, PlayerSpawner.GameMode.Defence }, modes);
        Assert.Equal(new[] { false, true, false }, shownAfterPlay);
        Assert.Equal(new[] { false, false, true }, screens.Select(s => s.gameObject.activeSelf));
        Assert.Equal(1, click.playCount);
    }

    [Fact]
    public void AdPanelShowsLoadingWhileNoVideoIsLoaded()
    {
        var ads = new GameObject("Ads").AddComponent<AdManager>();
        var panel = new GameObject("AdPanel");
        panel.SetActive(false);
        var loading = new GameObject("Loading");
        loading.transform.SetParent(panel.transform, false);
        panel.AddComponent<AdLoadingPanel>().loadingPanel = loading;
        panel.SetActive(true);
        // With no video reported, the loading panel shows as soon as the ad panel opens.
        Assert.True(loading.activeSelf);

        ads.ReportVideoLoaded(true);
        Assert.False(loading.activeSelf);

        // a load reported while the panel is closed is seen when it opens
        ads.ReportVideoLoaded(false);
        panel.SetActive(false);
        ads.ReportVideoLoaded(true);
        panel.SetActive(true);
        Assert.False(loading.activeSelf);
    }

    [Fact]
    public void VehicleButtonShowsWhileTheLocalPlayerIsInTheVehiclesSphere()
    {
        var button = new GameObject("VehicleButton", typeof(RectTransform)).AddComponent<VehicleButton>();
        button.gameObject.SetActive(false);
        var vehicle = new GameObject("Vehicle", typeof(PhotonView), typeof(NetworkAgent));
        // The entry sphere has radius 3 around x = 20, so it covers x 17 to 23.
        vehicle.transform.position = new Vector3(20, 0, 0);
        var sphere = Actors.Child<SphereCollider>(vehicle, "EntrySphere", Vector3.zero);
        sphere.isTrigger = true;
        sphere.radius = 3f;
        sphere.gameObject.AddComponent<ControlChangeSphere>();
        var player = Actors.Character("Player", Vector3.zero);
        LocalPlayer.Spawn(player);
        // Another character inside the sphere, spawned with id 2, does not show the button; only
        // the local player counts.
        Actors.Spawn(Actors.Character("Other", new Vector3(21, 0, 0)), 2);
        Engine.Frame(0.02f);
        Assert.False(button.gameObject.activeSelf);

        // At x = 18 the local player is inside the sphere, so the button appears and points at
        // this vehicle.
        player.transform.position = new Vector3(18, 0, 0);
        Engine.Frame(0.02f);
        Assert.True(button.gameObject.activeSelf);
        Assert.Same(vehicle, button.Vehicle);

        player.transform.position = Vector3.zero;
        Engine.Frame(0.02f);
        Assert.False(button.gameObject.activeSelf);
    }

    [Fact]
    public void BorderEmitsWhileTheLocalPlayerIsInAnyOfItsTriggers()
    {
        var border = new GameObject("Border");
        // The border box spans x -5 to 5 and the assist box, centred at 8, spans 3 to 13, so they
        // overlap between 3 and 5.
        border.AddComponent<BoxCollider>().size = new Vector3(10, 10, 10);
        border.GetComponent<BoxCollider>().isTrigger = true;
        var particles = Actors.Child<ParticleSystem>(border, "Particles", Vector3.zero);
        var visualiser = border.AddComponent<BorderVisualiser>();
        visualiser.borderParticleSystem = particles;
        var assist = new GameObject("BorderAssist");
        assist.transform.position = new Vector3(8, 0, 0);
        assist.AddComponent<BoxCollider>().size = new Vector3(10, 10, 10);
        assist.GetComponent<BoxCollider>().isTrigger = true;
        assist.AddComponent<BorderVisualiserAssist>().borderVisualiser = visualiser;
        var player = Actors.Character("Player", new Vector3(-20, 0, 0));
        LocalPlayer.Spawn(player);
        Engine.Frame(0.02f);
        Assert.False(particles.emission.enabled);

        // assist only, both, border only, out, border again
        foreach (var (x, emits) in new[] { (10f, true), (4f, true), (0f, true), (-20f, false), (0f, true) })
        {
            player.transform.position = new Vector3(x, 0, 0);
            Engine.Frame(0.02f);
            Assert.True(emits == particles.emission.enabled, "at x " + x);
        }

        // After the player is destroyed inside the border, two frames are allowed before emission
        // must be off.
        Object.Destroy(player);
        Engine.Frame(0.02f);
        Engine.Frame(0.02f);
        Assert.False(particles.emission.enabled);
    }

    [Fact]
    public void GraphicsSettingsSwitchShadowsWeatherAndWater()
    {
        var helper = new GameObject("Graphics").AddComponent<GraphicsSettingsHelper>();
        var ground = new GameObject("Ground").AddComponent<MeshRenderer>();
        helper.shadowsRecievers = new Renderer[] { ground };
        helper.weatherManager = new GameObject("Weather").AddComponent<WeatherManager>();
        var rain = helper.separateWeatherEffect = new GameObject("Rain");
        var low = helper.lowSettingsWater = new GameObject("LowWater");
        var high = helper.highSettingsWater = new GameObject("HighWater");
        high.SetActive(false);

        // Each switch is applied and checked both ways: shadows on receivers, the weather manager
        // and separate rain object, and the low or high water object, only one of which is active.
        helper.EnableShadows(false);
        helper.EnableWeather(false);
        helper.EnableHighSettingsWater(true);
        Assert.False(ground.receiveShadows);
        Assert.False(helper.weatherManager.gameObject.activeSelf);
        Assert.False(rain.activeSelf);
        Assert.False(low.activeSelf);
        Assert.True(high.activeSelf);

        helper.EnableShadows(true);
        helper.EnableWeather(true);
        helper.EnableHighSettingsWater(false);
        Assert.True(ground.receiveShadows);
        Assert.True(helper.weatherManager.gameObject.activeSelf);
        Assert.True(rain.activeSelf);
        Assert.True(low.activeSelf);
        Assert.False(high.activeSelf);
    }

    static LineRenderer LaserSight()
    {
        var go = new GameObject("LaserSight");
        // Inactive until the maximum length of 30 is set; the line's end is preset to z 5.
        go.SetActive(false);
        var line = go.AddComponent<LineRenderer>();
        line.SetPosition(1, new Vector3(0, 0, 5));
        go.AddComponent<LaserSightScript>().maxLength = 30f;
        go.SetActive(true);
        return line;
    }

    [Fact]
    public void LaserSightMeasuresToTheFirstHitOnItsLayersFourTimesASecond()
    {
        new GameObject("MainScoreText", typeof(Text));
        new GameObject("GameManager", typeof(ScoreManager), typeof(GameManager));
        var wall = new GameObject("Wall", typeof(BoxCollider));
        wall.transform.position = new Vector3(0, 0, 10.5f);
        var line = LaserSight();
        // The wall is a unit box centred at 10.5, so its near face is at z 10, and the sight
        // measures it right away on enable.
        Assert.Equal(10f, line.GetPosition(1).z, 3);

        // within a unit of its range: full length, after the next quarter second
        wall.transform.position = new Vector3(0, 0, 29.5f);
        // Measurements come every quarter second, so 0.2 s keeps the old 10, and the next tenth
        // brings 30 for a face at 29, within a unit of the range.
        Engine.Run(0.2f);
        Assert.Equal(10f, line.GetPosition(1).z, 3);
        Engine.Run(0.1f);
        Assert.Equal(30f, line.GetPosition(1).z, 3);

        wall.transform.position = new Vector3(0, 0, 20.5f);
        Engine.Run(0.25f);
        Assert.Equal(20f, line.GetPosition(1).z, 3);

        // Layer 2 is Unity's Ignore Raycast layer, so the ray passes the wall and the sight shows
        // its full 30.
        wall.layer = 2;
        Engine.Run(0.25f);
        Assert.Equal(30f, line.GetPosition(1).z, 3);
    }

    [Fact]
    public void LaserSightKeepsItsLengthInDemoMode()
    {
        // Without the GameManager and score objects the previous test creates, the sight stays at
        // its preset 5.
        new GameObject("Wall", typeof(BoxCollider)).transform.position = new Vector3(0, 0, 10.5f);
        var line = LaserSight();
        Engine.Run(0.5f);
        Assert.Equal(5f, line.GetPosition(1).z);
    }

    [Fact]
    public void ContactHoldsWhileATriggerOverlaps()
    {
        var checker = new GameObject("Checker", typeof(SphereCollider)).AddComponent<CollisionChecker>();
        // Two trigger zones start away from the checker at x = 5, then both move onto it.
        var zones = new[] { new GameObject("Zone", typeof(BoxCollider)), new GameObject("Zone2", typeof(BoxCollider)) };
        foreach (var zone in zones)
        {
            zone.GetComponent<BoxCollider>().isTrigger = true;
            zone.transform.position = new Vector3(5, 0, 0);
        }
        Engine.Frame(0.02f);
        Assert.False(checker.IsInContact);

        foreach (var zone in zones) zone.transform.position = Vector3.zero;
        Engine.Run(0.1f);
        Assert.True(checker.IsInContact);

        // Contact holds while either zone still overlaps and ends only when both have left.
        zones[0].transform.position = new Vector3(5, 0, 0);
        Engine.Frame(0.02f);
        Assert.True(checker.IsInContact);
        zones[1].transform.position = new Vector3(5, 0, 0);
        Engine.Frame(0.02f);
        Assert.False(checker.IsInContact);
    }
}
