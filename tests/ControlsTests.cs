/*
 * Drives the phone touch controls through their pointer handlers and checks the cross-platform
 * input axes, UI transforms and player results they produce. Static helpers build the UI pieces
 * and feed presses, drags and releases straight to the handlers, keeping Input.touches in step
 * with each press. Each test builds its own objects and runs a first frame with Engine.Frame so
 * start-up code runs. It then plays pointer events and advances time with Engine.Run. Axis values
 * are read from CrossPlatformInputManager by name, so the names each control writes are part of
 * what is tested.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

/// <summary>The touch controls on a phone; the test plays the event system and the touches.</summary>
public class ControlsTests : SceneTest
{
    public ControlsTests()
    {
        // Every test here runs with Application.platform set to Android, so code that branches on
        // the platform takes its phone path.
        Application.platform = RuntimePlatform.Android;
    }

    static float Axis(string name) => CrossPlatformInputManager.GetAxis(name);

    static PointerEventData Pointer(float x, float y) => new PointerEventData { position = new Vector2(x, y) };

    /// <summary>
    /// Sets one touch in the Began phase at the press point before calling OnPointerDown, so code
    /// reading Input.touches during the press sees it; the handler must implement
    /// IPointerDownHandler or the cast throws.
    /// </summary>
    static void Down(object handler, float x, float y)
    {
        Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = new Vector2(x, y) } };
        ((IPointerDownHandler)handler).OnPointerDown(Pointer(x, y));
    }

    static void Drag(object handler, float x, float y) => ((IDragHandler)handler).OnDrag(Pointer(x, y));

    /// <summary>
    /// Clears Input.touches before OnPointerUp, so no touch is reported once released.
    /// </summary>
    static void Up(object handler, float x, float y)
    {
        Input.touches = new Touch[0];
        ((IPointerUpHandler)handler).OnPointerUp(Pointer(x, y));
    }

    /// <summary>
    /// Passes when the points lie within 0.001 of each other; the failure message shows the actual
    /// vector.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, actual.ToString());

    /// <summary>
    /// Creates a square RectTransform child of the given size; parenting with false keeps local
    /// values, and the world position is set afterwards so it lands exactly on the given point.
    /// </summary>
    static RectTransform UiChild(Transform parent, string name, float size, Vector3 position)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(size, size);
        rect.position = position;
        return rect;
    }

    /// <summary>A floating or static movement stick: a 100 px border on a canvas scaled by 2 (radius 100 px).</summary>
    static JoystickAdvanced MoveStick()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
        // With scale 2 and a 100 px border, offsets are divided by 100, so a 50 px drag reads 0.5.
        canvas.scaleFactor = 2f;
        var go = new GameObject("MoveStick", typeof(RectTransform));
        // The object stays inactive while its fields are wired; Unity defers Awake and OnEnable of
        // components on an inactive object until activation, so they find the border, knob and
        // static position already set.
        go.SetActive(false);
        go.transform.SetParent(canvas.transform, false);
        var stick = go.AddComponent<JoystickAdvanced>();
        stick.canvas = canvas;
        stick.joystickBorderTransform = UiChild(go.transform, "Border", 100, Vector3.zero);
        stick.joystickImageTransform = UiChild(go.transform, "Knob", 40, Vector3.zero);
        stick.joystickImageTransform.gameObject.AddComponent<Image>();
        stick.staticJoystickPositionTr = UiChild(go.transform, "StaticPos", 0, new Vector3(300, 300, 0));
        go.SetActive(true);
        return stick;
    }

    /// <summary>The look pad over the screen, with the fire area at the bottom right.</summary>
    static MyTouchPad TouchPad()
    {
        var go = new GameObject("TouchPad", typeof(RectTransform), typeof(Image));
        var pad = go.AddComponent<MyTouchPad>();
        // The fire area is 200 px square centred on (1700, 200), so it covers x 1600 to 1800 and y
        // 100 to 300.
        pad.fireButtonArea = UiChild(go.transform, "FireArea", 200, new Vector3(1700, 200, 0));
        pad.buttonListener = new GameObject("Buttons").AddComponent<ButtonsListener>();
        return pad;
    }

    [Fact]
    public void StickKnobStaysWithinItsRangeAndWritesItsAxes()
    {
        var go = new GameObject("Stick", typeof(RectTransform));
        go.transform.position = new Vector3(200, 200, 0);
        var stick = go.AddComponent<Joystick>();
        Engine.Frame(0.02f);

        // The first press at (300, 200) leaves the stick at its start of (200, 200); the second
        // press at (230, 160) moves it there, an offset of (30, -40) that reads as 0.3 and -0.4,
        // i.e. 100 px per unit.
        Down(stick, 300, 200);
        Near(new Vector3(200, 200, 0), go.transform.position);
        Down(stick, 230, 160);
        Near(new Vector3(230, 160, 0), go.transform.position);
        Assert.Equal(0.3f, Axis("Horizontal"), 3);
        Assert.Equal(-0.4f, Axis("Vertical"), 3);

        // The drag offset from the start is (300, 400), 500 px long; clamped to the 100 px range
        // it becomes (60, 80), so the stick sits at (260, 280) and the axes read 0.6 and 0.8.
        Drag(stick, 500, 600);
        Near(new Vector3(260, 280, 0), go.transform.position);
        Assert.Equal(0.6f, Axis("Horizontal"), 3);
        Assert.Equal(0.8f, Axis("Vertical"), 3);

        Up(stick, 500, 600);
        Near(new Vector3(200, 200, 0), go.transform.position);
        Assert.Equal(0f, Axis("Horizontal"));
        Assert.Equal(0f, Axis("Vertical"));
    }

    [Fact]
    public void MoveStickFloatsToThePressOrStaysAtItsPlaceAsTheSettingSays()
    {
        // Floating mode first: the border stays hidden until a press.
        SettingsManager.enableStaticJoystick = false;
        var stick = MoveStick();
        var border = stick.joystickBorderTransform;
        var knob = stick.joystickImageTransform;
        Engine.Frame(0.02f);
        Assert.False(border.gameObject.activeSelf);

        // The border jumps to the press point, a 50 px drag to the right reads 0.5 on h, and
        // release hides the border again.
        Down(stick, 800, 500);
        Assert.True(border.gameObject.activeSelf);
        Near(new Vector3(800, 500, 0), border.position);
        Drag(stick, 850, 500);
        Assert.Equal(0.5f, Axis("h"), 3);
        Up(stick, 850, 500);
        Assert.Equal(0f, Axis("h"));
        Assert.False(border.gameObject.activeSelf);

        SettingsManager.SetStaticJoystick(true);
        SettingsManager.enableStaticJoystick = false; // the setting is global: leave it as found
        Assert.True(border.gameObject.activeSelf);
        Near(new Vector3(300, 300, 0), border.position);
        // A press at (800, 500), far from the static border at (300, 300), moves neither the axis
        // nor the knob.
        Down(stick, 800, 500);
        Drag(stick, 850, 500);
        Assert.Equal(0f, Axis("h"));
        Near(new Vector3(300, 300, 0), knob.position);

        // Offsets now count from (300, 300): 50 px down reads -0.5 on v, and 200 px up reads 2
        // while the knob is held at the 100 px radius at (300, 400).
        Down(stick, 300, 250);
        Assert.Equal(-0.5f, Axis("v"), 3);
        Drag(stick, 300, 500);
        Assert.Equal(2f, Axis("v"), 3);
        Near(new Vector3(300, 400, 0), knob.position);
        Up(stick, 300, 500);
        Assert.Equal(0f, Axis("v"));
        Near(new Vector3(300, 300, 0), knob.position);
        Assert.True(border.gameObject.activeSelf);

        // disabled and enabled again, the stick still follows the setting
        stick.gameObject.SetActive(false);
        stick.gameObject.SetActive(true);
        SettingsManager.SetStaticJoystick(true);
        SettingsManager.enableStaticJoystick = false;
        Assert.True(border.gameObject.activeSelf);
    }

    [Fact]
    public void StickAndTouchPadMoveAndTurnThePlayerAtItsSpeedEffect()
    {
        var stick = MoveStick();
        var pad = TouchPad();
        var playerGo = Actors.Player("Player", Vector3.zero);
        LocalPlayer.Spawn(playerGo);
        var player = playerGo.GetComponent<PlayerController>();
        // moveSpeed 4 under a 0.5 speed effect gives 2 units per second.
        player.moveSpeed = 4f;
        player.SetSpeedEffect(0.5f);
        Engine.Frame(0.02f);

        // A 240 px horizontal drag on the look pad turns the player to 90 degrees of yaw, facing
        // +x.
        Down(pad, 900, 500);
        Drag(pad, 1140, 500);
        Up(pad, 1140, 500);
        // Dragging the stick 100 px up reads full forward; one second at 2 units per second moves
        // the player 2 units along +x, and the half second after release adds nothing.
        Down(stick, 800, 500);
        Drag(stick, 800, 600);
        Engine.Run(1f);
        Up(stick, 800, 600);
        Engine.Run(0.5f);

        Assert.Equal(90f, player.transform.eulerAngles.y, 2);
        Near(new Vector3(2f, 0, 0), player.transform.position);
    }

    [Fact]
    public void TouchPadDragsAddUpOnItsLookAxes()
    {
        // The look values asserted below hold for this 1280 by 720 screen.
        Screen.width = 1280;
        Screen.height = 720;
        var pad = TouchPad();
        Engine.Frame(0.02f);

        Down(pad, 400, 300);
        // A drag of (64, 36) px reads 36 on Horizontal and 9 on Vertical, so horizontal counts
        // 0.5625 per pixel here.
        Drag(pad, 464, 336);
        Assert.Equal(36f, Axis("Horizontal"), 3);
        Assert.Equal(9f, Axis("Vertical"), 3);
        Up(pad, 464, 336);

        // A new touch dragged -32 px adds -18 horizontally, leaving 18, and vertical keeps its 9:
        // the axes hold a running sum across touches, not the last drag.
        Down(pad, 600, 300);
        Drag(pad, 568, 300);
        Up(pad, 568, 300);
        Assert.Equal(18f, Axis("Horizontal"), 3);
        Assert.Equal(9f, Axis("Vertical"), 3);
    }

    [Fact]
    public void PressInTheFireAreaFiresTheLocalPlayersWeaponUntilRelease()
    {
        Actors.UpdateManager();
        var bullet = Actors.FastBullet("Bullet", Actors.Effect("Hit", 0.2f));
        var playerGo = Actors.Character("Player", Vector3.zero);
        var gun = Actors.Gun<ShooterBullet>(playerGo, bullet);
        // With maxAmmo 100 the ammo count shows how many shots have left the gun.
        gun.fireRate = 600f;
        gun.maxAmmo = 100;
        LocalPlayer.Spawn(playerGo);
        var pad = TouchPad();
        Engine.Frame(0.02f);

        // A press at (900, 500) is outside the fire area, so nothing is fired.
        Down(pad, 900, 500);
        Engine.Run(0.2f);
        Up(pad, 900, 500);
        Assert.Equal(100, gun.Ammo);

        // (1750, 150) lies inside the fire area; holding it 0.2 s fires between one and four
        // shots.
        Down(pad, 1750, 150);
        Engine.Run(0.2f);
        int ammo = gun.Ammo;
        // After release the count stays where it was, so firing stops with the touch.
        Up(pad, 1750, 150);
        Engine.Run(0.2f);
        Assert.InRange(ammo, 96, 99);
        Assert.Equal(ammo, gun.Ammo);
    }
}
