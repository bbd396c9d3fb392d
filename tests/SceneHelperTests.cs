/*
 * Covers small scene helpers, one per test: UI following, random start actions, a pause that waits
 * in real time, yaw-only rotation, track texture scrolling, a shrinking laser ray, SoundManager
 * logging and drone formation slots. Each test builds objects with Make or Engine.Prefab and
 * advances the engine where time matters. It then checks positions, animator parameters, widths or
 * returned slots.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneHelperTests : SceneTest
{
    [Fact]
    public void FollowUIFollowsItsTarget()
    {
        var target = Make("Target").transform;
        var follow = Make("Label", typeof(FollowUI)).GetComponent<FollowUI>();
        follow.target = target;
        target.position = new Vector3(1, 2, 3);
        Engine.Frame(0.02f);
        Assert.Equal(target.position, follow.transform.position);
    }

    [Fact]
    public void RandomActionOnStartPicksAnActionAndTriggersIt()
    {
        // Twenty NPCs with three actions each make it very likely that every action index 0, 1 and
        // 2 is picked at least once, which the last assert needs.
        var animators = Enumerable.Range(0, 20).Select(i =>
        {
            var go = Make("Npc", typeof(Animator), typeof(RandomActionOnStart));
            go.GetComponent<RandomActionOnStart>().actionsCount = 3;
            return go.GetComponent<Animator>();
        }).ToArray();
        Engine.Frame(0.02f);
        Assert.All(animators, a => Assert.True(a.GetBool("ActionTrigger")));
        Assert.Equal(new[] { 0, 1, 2 }, animators.Select(a => a.GetInteger("ActionType")).Distinct().OrderBy(i => i));
    }

    [Fact]
    public void EnablePauseShowsItsTargetAfterHalfASecondOfRealTime()
    {
        var target = Make("Target");
        target.SetActive(false);
        Make("Pause", typeof(EnablePause)).GetComponent<EnablePause>().target = target;
        // Game time is stopped, so only real time moves the pause; 0.4 s is not enough and 0.6 s
        // is.
        Time.timeScale = 0f;
        Engine.Run(0.4f, 0.1f);
        Assert.False(target.activeSelf);
        Engine.Run(0.2f, 0.1f);
        Assert.True(target.activeSelf);
    }

    [Fact]
    public void FreezeRotationKeepsOnlyThePlatformYaw()
    {
        var tank = Make("Tank").transform;
        var platform = Make("WeaponPlatform").transform;
        platform.SetParent(tank);
        var frozen = Make("Flag").transform;
        frozen.SetParent(tank);
        frozen.gameObject.AddComponent<FreezeRotation>();
        // The platform is pitched 30 and yawed 90; the flag ends up with the 90 yaw alone.
        platform.rotation = Quaternion.Euler(30, 90, 0);
        Engine.Frame(0.02f);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 90, 0), frozen.rotation), 0.01f);
    }

    [Fact]
    public void TankTrackScrollsItsTextureWithSpeed()
    {
        var go = Make("Track", typeof(MeshRenderer), typeof(TankTrackControl));
        var track = go.GetComponent<TankTrackControl>();
        track.rend = go.GetComponent<MeshRenderer>();
        track.rend.sharedMaterial = new Material();
        track.Speed = 2f;
        // Speed 2 for 0.1 s scrolls the offset by -0.2 along x.
        Engine.Run(0.1f, 0.02f);
        Assert.Equal(-0.2f, track.rend.material.mainTextureOffset.x, 0.001f);
    }

    static LineRenderer Beam(bool noAutoDisable)
    {
        var go = Make("Laser");
        go.SetActive(false);
        var line = go.AddComponent<LineRenderer>();
        line.startWidth = 0.2f;
        var ray = go.AddComponent<LaserRay>();
        ray.maxLifeTime = 1f;
        ray.noAutoDisable = noAutoDisable;
        go.SetActive(true);
        return line;
    }

    [Fact]
    public void LaserRayShrinksOverItsLifeAndTurnsOffUnlessNoAutoDisable()
    {
        LineRenderer beam = Beam(false), kept = Beam(true);
        // Half of the 1 s life halves the 0.2 start width to about 0.1. After 1.1 s the beam turns
        // off, while the noAutoDisable one stays on with zero end width.
        Engine.Run(0.5f, 0.05f);
        Assert.Equal(0.1f, beam.startWidth, 0.015f);
        Engine.Run(0.6f, 0.05f);
        Assert.False(beam.gameObject.activeSelf);
        Assert.True(kept.gameObject.activeSelf);
        Assert.Equal(0f, kept.endWidth);
    }

    [Fact]
    public void SoundManagerLogsThroughTheSceneSingletonOrTheTestResource()
    {
        var console = Console.Out;
        var log = new StringWriter();
        // Console output is captured so both logged messages can be found; the real writer is put
        // back before the asserts.
        Console.SetOut(log);
        var inScene = Make("Sound", typeof(SoundManager));
        SoundManager.testMessage("first");
        // Once the scene instance is gone, the second message goes through a SoundManager made
        // from the Test prefab, and an object named "(singleton) SoundManager" is expected.
        UnityEngine.Object.DestroyImmediate(inScene);
        Engine.Prefab("Test").AddComponent<SoundManager>();
        SoundManager.testMessage("second");
        Console.SetOut(console);

        Assert.Contains("first", log.ToString());
        Assert.Contains("second", log.ToString());
        Assert.NotNull(GameObject.Find("(singleton) SoundManager"));
    }

    [Fact]
    public void DroneFormationGivesOwnOrFirstFreeSlot()
    {
        var formation = Make("Formation");
        for (int i = 0; i < 2; i++) Make("Slot", typeof(DronePositionHelper)).transform.SetParent(formation.transform);
        var helper = formation.AddComponent<DroneFormationHelper>();
        var slots = formation.GetComponentsInChildren<DronePositionHelper>();
        Transform a = Make("A").transform, b = Make("B").transform, c = Make("C").transform;

        // Slots are handed out in child order, a drone asking again keeps its slot, and a third
        // drone gets null when both are taken.
        Assert.Equal(slots[0].transform, helper.getFormationPosition(a));
        Assert.Equal(slots[1].transform, helper.getFormationPosition(b));
        Assert.Equal(slots[1].transform, helper.getFormationPosition(b));
        Assert.Null(helper.getFormationPosition(c));

        // Clearing the first slot moves B into it, after which C gets slot 1, so B no longer holds
        // that slot.
        slots[0].droneTransform = null;
        Assert.Equal(slots[0].transform, helper.getFormationPosition(b));
        Assert.Equal(slots[1].transform, helper.getFormationPosition(c));
    }
}
