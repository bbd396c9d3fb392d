/*
 * Tests GameCamera and CameraPositionController by placing them in a scene and stepping frames.
 * SceneCamera builds the CameraPositions center the camera starts from, CameraPoint gives a
 * character the point a following camera sits on, and Near compares positions within a tolerance.
 * Each test calls static GameCamera or controller methods to change mode, then checks position,
 * rotation, field of view or shake offset after set times.
 */
using UnityEngine;
using Xunit;

public class CameraTests : SceneTest
{
    /// <summary>The scene camera, with its DefaultCenter static position under "CameraPositions".</summary>
    static Transform SceneCamera(Vector3 center, Quaternion rotation)
    {
        // The Center's rotation is set too, since the camera is expected to take it along with the
        // position.
        Actors.Child<CameraStaticPosition>(Make("CameraPositions"), "Center", center).transform.rotation = rotation;
        return Make("Camera", typeof(Camera), typeof(GameCamera)).transform;
    }

    /// <summary>A character whose ComponentFinder points to its camera point.</summary>
    static Transform CameraPoint(GameObject character)
    {
        // The point sits at local (1, 2, -4) and turns with the character.
        var point = Actors.Part(character.transform, "CameraPoint", new Vector3(1, 2, -4));
        character.GetComponent<ComponentFinder>().cameraPosition = point;
        return point;
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        // The failure message shows both vectors.
        Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " vs " + actual);
    }

    [Fact]
    public void CameraStartsAtTheDefaultCenterThenFollowsTheTargetsCameraPoint()
    {
        var cam = SceneCamera(new Vector3(0, 10, -10), Quaternion.Euler(45, 0, 0));
        // For three seconds with no follow target, the camera must stay on the center.
        Engine.Run(3f);
        Near(new Vector3(0, 10, -10), cam.position);
        Assert.True(Quaternion.Angle(Quaternion.Euler(45, 0, 0), cam.rotation) < 0.1f);

        var player = Make("Player", typeof(ComponentFinder));
        var point = CameraPoint(player);
        GameCamera.SetFollowTarget(player.transform, 1);
        player.transform.position = new Vector3(5, 0, 5);
        player.transform.rotation = Quaternion.Euler(0, 90, 0);
        // The player moves after SetFollowTarget, and a single frame must still put the camera on
        // the point with no easing.
        Engine.Frame(0.02f);

        Near(point.position, cam.position);
        Assert.True(Quaternion.Angle(point.rotation, cam.rotation) < 0.1f);
    }

    [Fact]
    public void SetPositionEasesToATransformAndSetLookAtTurnsTowardATarget()
    {
        var cam = SceneCamera(Vector3.zero, Quaternion.identity);
        var spot = Make("Spot").transform;
        spot.position = new Vector3(20, 5, 0);
        GameCamera.SetPosition(spot);

        Engine.Frame(0.02f);
        // The spot is about 20.6 from the start, so one frame leaves the camera partway, neither
        // still at the start nor within 1 of the spot.
        Assert.InRange(Vector3.Distance(spot.position, cam.position), 1f, 19f);
        Engine.Run(3f);
        Near(spot.position, cam.position);

        var target = Make("Target").transform;
        target.position = new Vector3(0, 0, 30);
        // With the position cleared, the camera stays where it is while SetLookAt only turns it.
        GameCamera.SetPosition((Transform)null);
        GameCamera.SetLookAt(target);
        Engine.Frame(0.02f);
        Assert.True(Vector3.Angle(cam.forward, target.position - cam.position) < 0.1f);
        Near(spot.position, cam.position);
    }

    [Fact]
    public void ExplosionsBulletsAndHitsShakeTheCameraByTheirDistanceOrDamage()
    {
        Actors.UpdateManager();
        Make("GameManager", typeof(GameManager));
        var cam = SceneCamera(Vector3.zero, Quaternion.identity);
        var player = Actors.Player("Player", Vector3.zero);
        var point = CameraPoint(player);
        var stats = LocalPlayer.Spawn(player);
        GameCamera.SetFollowTarget(player.transform, 1);
        var boom = Actors.Effect("Boom", 0.1f);
        boom.GetComponent<HitEffect>().cameraShakeCoeff = 1f;
        var blast = Engine.Prefab("Blast").AddComponent<BulletExplosion>();
        blast.cameraShakeCoeff = 2f;

        // Measures the offset one frame after a shake, then checks the camera has settled back on
        // the point within 0.5 s.
        float Shake()
        {
            Engine.Frame(0.02f);
            float offset = Vector3.Distance(point.position, cam.position);
            Engine.Run(0.5f);
            Near(point.position, cam.position);
            return offset;
        }

        boom.Spawn(point.position + new Vector3(5, 0, 0));
        // 100 × (1 - 5 / 25) × coeff, a quarter of it, over 75 in the first step.
        Assert.Equal(0.2667f, Shake(), 3);
        blast.gameObject.Spawn(point.position + new Vector3(0, 0, 30));
        // At 30 away the blast is past the 25 range, so there is no shake.
        Assert.Equal(0f, Shake(), 3);
        blast.gameObject.Spawn(point.position + new Vector3(0, 0, 20));
        // 100 × (1 - 20 / 25) × 2 = 40, and a quarter of that over 75 gives 0.1333.
        Assert.Equal(0.1333f, Shake(), 3);
        stats.TakeDamage(Bullet.DamageType.Ballistic, 20f, 1f, Vector3.zero, Vector3.zero);
        // A 20-damage hit on the local player gives 20 / 4 / 75 = 0.0667.
        Assert.Equal(0.0667f, Shake(), 3);
    }

    [Fact]
    public void DeathEffectRisesFiveUnitsOverFiveSecondsLookingAtTheDeathPointUntilTheNextFollowTarget()
    {
        var cam = SceneCamera(Vector3.zero, Quaternion.identity);
        Engine.Frame(0.02f);
        var deathPoint = new Vector3(0, 0, 10);

        GameCamera.ShowDeathEffect(deathPoint);
        Engine.Run(2.5f);
        // At 2.5 s the camera has risen 2.5, one unit per second.
        Assert.Equal(2.5f, cam.position.y, 1);
        Assert.True(Vector3.Angle(cam.forward, deathPoint - cam.position) < 0.1f);
        Engine.Run(5f);
        // The rise stops 5 above the start.
        Near(new Vector3(0, 5, 0), cam.position, 0.05f);

        var player = Make("Player", typeof(ComponentFinder));
        var point = CameraPoint(player);
        // A new follow target ends the death view at once.
        GameCamera.SetFollowTarget(player.transform, 1);
        Engine.Frame(0.02f);
        Near(point.position, cam.position);
    }

    [Fact]
    public void PointIsVisibleWithinFortyUnitsInFrontAndTheViewWithAMarginNarrowedBySniperZoom()
    {
        var cam = SceneCamera(Vector3.zero, Quaternion.identity).GetComponent<Camera>();
        Engine.Frame(0.02f);

        // 39 ahead is seen, 41 ahead is past the 40 limit, and 5 behind is never seen.
        Assert.True(GameCamera.PointIsVisible(new Vector3(0, 0, 39)));
        Assert.False(GameCamera.PointIsVisible(new Vector3(0, 0, 41)));
        Assert.False(GameCamera.PointIsVisible(new Vector3(0, 0, -5)));
        // 60° high: 6.3 up at 10 ahead is just past the top edge, 7.5 past the 10% margin.
        Assert.True(GameCamera.PointIsVisible(new Vector3(0, 6.3f, 10)));
        Assert.False(GameCamera.PointIsVisible(new Vector3(0, 7.5f, 10)));

        // Sniper5x narrows the view to 20°, so the half-height 10 ahead is about 10 × tan 10° ≈
        // 1.76 and 3 up falls outside; Acog then restores 60°.
        GameCamera.SetZoomValue(WeaponMod.SightType.Sniper5x);
        Assert.Equal(20f, cam.fieldOfView);
        Assert.False(GameCamera.PointIsVisible(new Vector3(0, 3f, 10)));
        GameCamera.SetZoomValue(WeaponMod.SightType.Acog);
        Assert.Equal(60f, cam.fieldOfView);
        Assert.True(GameCamera.PointIsVisible(new Vector3(0, 3f, 10)));
    }

    [Fact]
    public void PositionControllerEasesToZoomSnapsAcrossFirstPersonAndKeepsTheAimPoint()
    {
        var player = Make("Player", typeof(ComponentFinder), typeof(PlayerController));
        player.transform.position = new Vector3(12, 0, 5);
        var camBase = Actors.Part(player.transform, "CameraBase", new Vector3(0.6f, 1.6f, 0));
        var controller = Actors.Child<CameraPositionController>(camBase.gameObject, "Camera", new Vector3(0, 0, -3));
        controller.lookTarget = Make("LookTarget").transform;
        var aim = Actors.Part(controller.lookTarget, "Aim", new Vector3(13, 1.7f, 15));
        var cam = controller.transform;

        // Zoom 1 eases the local position from (0, 0, -3) toward (0, 0, 1), and one frame leaves
        // it partway.
        controller.SetControlZoom(1);
        Engine.Frame(0.02f);
        Assert.InRange(Vector3.Distance(new Vector3(0, 0, -3), cam.localPosition), 0.01f, 3.5f);
        // The player turned so that its aim leaves the camera base for the old aim point.
        Assert.Equal(Mathf.Atan2(13 - 12.6f, 15 - 5) * Mathf.Rad2Deg, player.transform.eulerAngles.y, 2);
        Engine.Run(1f);
        Near(new Vector3(0, 0, 1), cam.localPosition);

        controller.SetControlZoom(2);
        // Zoom 2 is first person and snaps at once: the camera to (0, 0.15, 0.2) and the base to
        // zero.
        Near(new Vector3(0, 0.15f, 0.2f), cam.localPosition);
        Near(Vector3.zero, camBase.localPosition);
        Engine.Frame(0.02f);
        // First person aims from the player's own position, less the camera's offset.
        Assert.Equal(Mathf.Atan2(13 - 12, 15 - 0.2f - 5) * Mathf.Rad2Deg, player.transform.eulerAngles.y, 2);
        controller.SetControlZoom(0);
        // Zoom 0 snaps both back to where they started.
        Near(new Vector3(0, 0, -3), cam.localPosition);
        Near(new Vector3(0.6f, 1.6f, 0), camBase.localPosition);

        // an ease cut off by disabling, or by stopping the controller, starts again on the next auto zoom
        controller.SetAutoZoom(1f);
        Engine.Frame(0.02f);
        controller.gameObject.SetActive(false);
        controller.gameObject.SetActive(true);
        controller.SetAutoZoom(2f);
        Engine.Run(1f);
        // Each time, the cut-off ease completes to (0, 0, 2) within a second.
        Near(new Vector3(0, 0, 2), cam.localPosition);
        controller.StopCamPosController();
        controller.SetAutoZoom(2f);
        Engine.Run(1f);
        Near(new Vector3(0, 0, 2), cam.localPosition);
    }
}
