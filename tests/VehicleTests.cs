/*
 * Drives vehicle animation components through simulated frames. A tank turret's horizontal part
 * yaws and its vertical part pitches toward a target. A spaceship's roll and pitch platforms
 * follow its change of speed, and its height limits are replaced when it starts. An explosion
 * pushes nearby rigidbodies with force and radius scaled by a particle multiplier.
 */
using UnityEngine;
using UnityStandardAssets.Effects;
using Xunit;

public class VehicleTests : SceneTest
{
    [Fact]
    public void TurretTurnsTowardItsTargetButPitchesOnlyWithin45Degrees()
    {
        var tankGo = Actors.Character("Tank", Vector3.zero);
        var towerH = Actors.Part(tankGo.transform, "TowerHorizontal", Vector3.up);
        var towerV = Actors.Part(towerH, "TowerVertical", Vector3.zero);
        var turret = tankGo.AddComponent<VehicleAnimationControl>();
        turret.towerHorizontal = towerH;
        turret.towerVertical = towerV;
        turret.rotationSpeed = 90f;
        turret.lookAtObj = Make("Target").transform;
        turret.lookAtObj.position = new Vector3(10, 6, 0);
        // The target is 6 above the origin and the vertical part sits 1 up, so it must aim along
        // (10, 5, 0), about 27 degrees up.
        Actors.Spawn(tankGo, 1);

        Engine.Run(2f);
        Assert.InRange(Vector3.Angle(towerV.forward, new Vector3(10, 5, 0)), 0f, 0.5f);

        // The new target lies behind on the left at (-10, 30) from the vertical part, about 72
        // degrees up and past the 45-degree limit. The pitch therefore holds its earlier 27
        // degrees while only the yaw follows.
        turret.lookAtObj.position = new Vector3(-10, 31, 0);
        Engine.Run(1f);
        // At 90 degrees a second, one second covers half of the 180-degree turn, so the horizontal
        // part is about 90 degrees from left.
        Assert.InRange(Vector3.Angle(towerH.forward, Vector3.left), 89f, 91f);
        Engine.Run(2f);
        Assert.InRange(Vector3.Angle(towerH.forward, Vector3.left), 0f, 0.5f);
        Assert.InRange(Vector3.Angle(towerV.forward, new Vector3(-10, 5, 0)), 0f, 0.5f);
    }

    [Fact]
    public void SpaceshipBanksAndPitchesFromTheChangeOfItsSpeed()
    {
        var ship = Make("Ship");
        ship.SetActive(false);
        var control = ship.AddComponent<SpaceshipAnimationControl>();
        control.krengenPlatform = Actors.Part(ship.transform, "Krengen", Vector3.zero);
        control.tangagePlatform = Actors.Part(control.krengenPlatform, "Tangage", Vector3.zero);
        control.minHeight = control.maxHeight = 5f;
        ship.SetActive(true);

        float pitch = 0f, roll = 0f;
        // The ship moves (0.5, 0, 1) per second in 0.02-second frames, going from rest to constant
        // speed. Samples are taken only in the first half second, while the speed is still
        // changing.
        for (float t = 0f; t < 3f; t += 0.02f)
        {
            ship.transform.position += new Vector3(0.5f, 0f, 1f) * 0.02f;
            Engine.Frame(0.02f);
            if (t < 0.5f)
            {
                pitch = Mathf.DeltaAngle(0f, control.tangagePlatform.localEulerAngles.x);
                roll = Mathf.DeltaAngle(0f, control.krengenPlatform.localEulerAngles.z);
            }
        }

        // Starting off gives a pitch over 10 degrees and a roll of minus half the pitch, matching
        // the 0.5 sideways to 1 forward motion. At steady speed both platforms return to level.
        Assert.True(pitch > 10f);
        Assert.Equal(-pitch / 2f, roll, 0.1f);
        Assert.InRange(Quaternion.Angle(control.tangagePlatform.localRotation, Quaternion.identity), 0f, 0.5f);
        Assert.InRange(Quaternion.Angle(control.krengenPlatform.localRotation, Quaternion.identity), 0f, 0.5f);
        // The 5 set while inactive is replaced by 1.5 and 1.8 after activation.
        Assert.Equal(1.5f, control.minHeight);
        Assert.Equal(1.8f, control.maxHeight);
    }

    [Fact]
    public void ExplosionPushesEachRigidbodyInItsScaledRadiusOnceAFrameAfterItStarts()
    {
        // Near also carries a child box collider, yet it is pushed only once, as the expected 0.8
        // shows.
        var near = Body("Near", new Vector3(3, 0, 0));
        Actors.Child<BoxCollider>(near.gameObject, "Plate", new Vector3(0.5f, 0, 0));
        var far = Body("Far", new Vector3(7, 0, 0));
        var blast = Make("Blast");
        blast.SetActive(false);
        blast.AddComponent<ParticleSystemMultiplier>().multiplier = 0.5f;
        blast.AddComponent<ExplosionPhysicsForce>().explosionForce = 4f;
        blast.SetActive(true);

        // The first frame after activation leaves velocity at zero, and the push lands on the next
        // frame.
        Engine.Frame(0.02f);
        Assert.Equal(Vector3.zero, near.velocity);
        Engine.Frame(0.02f);
        // force 4 x 0.5, radius 10 x 0.5: 2 x (1 - 3/5)
        Assert.Equal(0.8f, near.velocity.magnitude, 0.001f);
        // The velocity points up as well as away from the blast.
        Assert.True(near.velocity.x > 0f && near.velocity.y > 0f);
        // Far sits at 7, beyond the scaled radius of 5, so it is untouched.
        Assert.Equal(Vector3.zero, far.velocity);
    }

    /// <summary>
    /// The body has no gravity, so only the explosion changes its velocity.
    /// </summary>
    static Rigidbody Body(string name, Vector3 position)
    {
        var go = Make(name, typeof(SphereCollider));
        go.transform.position = position;
        var body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        return body;
    }
}
