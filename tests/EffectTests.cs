/*
 * Checks pooled effects run by UpdateManager and UpdateManagerAdvanced: fast bullets, object,
 * shell and hit-effect lifetimes, delayed hit effects with camera shake, particle effects and the
 * nuclear explosion. Prefabs are spawned through the pool with Spawn and time is advanced with
 * Engine.Run. An object that is done is expected to be disabled rather than destroyed, so a later
 * Spawn returns it again. Counter counts UpdateNormal calls to show which behaviours
 * UpdateManagerAdvanced updates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectTests : SceneTest
{
    [Fact]
    public void UpdateManagerRunsEachKindUntilItUnregisters()
    {
        Actors.UpdateManager();
        var bullet = Actors.FastBullet("Bullet", null);
        // The bullet's trail time and the faded bullet's fadeTime are 0.2 s, with trails off on
        // the faded one; the other three lifetimes are 0.3 s.
        bullet.GetComponent<BulletFast>().fakeBullet.GetComponent<TrailRenderer>().time = 0.2f;
        var life = Engine.Prefab("Life");
        life.AddComponent<ObjectLifetime>().maxLifeTime = 0.3f;
        var shell = Engine.Prefab("Shell");
        shell.AddComponent<ShellLifetime>().maxLifeTime = 0.3f;
        var faded = Actors.FastBullet("Faded", null).GetComponent<BulletFast>();
        faded.fadeTime = 0.2f;
        faded.trailChance = 0f;
        var prefabs = new[] { bullet, life, shell, Actors.Effect("Hit", 0.3f), faded.gameObject };
        var spawned = prefabs.Select(p => p.Spawn(Vector3.zero, Quaternion.identity)).ToList();
        // Only the two bullets are given shot data through SetBullet.
        spawned[0].GetComponent<Bullet>().SetBullet(1, 1, 10f, 0, 30f, -1);
        spawned[4].GetComponent<Bullet>().SetBullet(1, 1, 10f, 0, 30f, -1);

        // At 0.2 s all five are active; by 0.4 s all are disabled and each of the manager's lists
        // is empty.
        Engine.Run(0.2f);
        Assert.All(spawned, go => Assert.True(go.activeSelf));
        Engine.Run(0.2f);
        Assert.All(spawned, go => Assert.False(go.activeSelf));
        var manager = UpdateManager.instance;
        Assert.Equal(0, manager.bullets.Count + manager.objectLifetimes.Count + manager.hitEffects.Count + manager.shellLifetimes.Count);

        // Spawning the three non-bullet prefabs again returns the same disabled objects, which
        // then run their 0.3 s lifetimes anew.
        for (int i = 1; i < 4; i++) Assert.Same(spawned[i], prefabs[i].Spawn(Vector3.zero, Quaternion.identity));
        Engine.Run(0.2f);
        Assert.All(spawned.GetRange(1, 3), go => Assert.True(go.activeSelf));
        Engine.Run(0.2f);
        Assert.All(spawned.GetRange(1, 3), go => Assert.False(go.activeSelf));
    }

    [Fact]
    public void HitEffectWaitsShowsShakesWithACoefficientAndRecycles()
    {
        Actors.UpdateManager();
        var shakes = new List<(Vector3, float)>();
        // The handler is removed in finally because the shake event is static.
        HitEffect.ExplosionCameraShake handler = (position, coeff) => shakes.Add((position, coeff));
        HitEffect.OnExplosionCameraShake += handler;
        try
        {
            var effects = new List<HitEffect>();
            foreach (float coeff in new[] { 2f, 0f })
            {
                // The two copies differ only in shake coefficient, 2 and 0.
                var prefab = Actors.Effect("Blast" + coeff, 0.5f);
                var effect = prefab.GetComponent<HitEffect>();
                effect.delayTime = 0.2f;
                effect.cameraShakeCoeff = coeff;
                effect.psTurnOnWithDelay = Actors.Child<Light>(prefab, "Flash", Vector3.zero).gameObject;
                effects.Add(prefab.Spawn(new Vector3(1, 2, 3), Quaternion.identity).GetComponent<HitEffect>());
            }

            // The flash stays off until the 0.2 s delay has passed; by 0.3 s it is on for both,
            // and only the coefficient-2 effect raised a shake, at its spawn position.
            Engine.Run(0.1f);
            Assert.All(effects, e => Assert.False(e.psTurnOnWithDelay.activeSelf));
            Engine.Run(0.2f);
            Assert.All(effects, e => Assert.True(e.psTurnOnWithDelay.activeSelf));
            Assert.Equal(new[] { (new Vector3(1, 2, 3), 2f) }, shakes);
            // At 0.6 s both are still active, past their 0.5 s lifetime counted from spawn; by 0.8
            // s both are disabled and no second shake came.
            Engine.Run(0.3f);
            Assert.All(effects, e => Assert.True(e.gameObject.activeSelf));
            Engine.Run(0.2f);
            Assert.All(effects, e => Assert.False(e.gameObject.activeSelf));
            Assert.Single(shakes);
        }
        finally
        {
            HitEffect.OnExplosionCameraShake -= handler;
        }
    }

    [Fact]
    public void ParticlesStopOneParticleLifetimeBeforeTheEnd()
    {
        Actors.UpdateManager();
        var prefab = Engine.Prefab("Sparks");
        var ps = Actors.Child<ParticleSystem>(prefab, "Particles", Vector3.zero);
        var main = ps.main;
        // With particles living 1 s and the effect 3 s, emission stops at 2 s, one particle
        // lifetime before the end: still 10 at 1.9 s, 0 at 2.1 s.
        main.startLifetime = 1f;
        var effect = prefab.AddComponent<HitEffectParticles>();
        effect.maxLifeTime = 3f;
        // The particle object is switched off when emission stops, while the effect itself stays
        // until 3 s.
        effect.disableGoAtOnce = ps.gameObject;

        var go = prefab.Spawn(Vector3.zero, Quaternion.identity);
        var particles = go.GetComponentInChildren<ParticleSystem>(true);
        Engine.Run(1.9f);
        Assert.Equal(10f, particles.emission.rateOverTime.constant);
        Assert.True(particles.gameObject.activeSelf);
        Engine.Run(0.2f);
        Assert.Equal(0f, particles.emission.rateOverTime.constant);
        Assert.False(particles.gameObject.activeSelf);
        Assert.True(go.activeSelf);
        Engine.Run(1f);
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void NuclearExplosionResetsRampsLightRaisesMushroomRecycles()
    {
        Actors.UpdateManager();
        var prefab = Engine.Prefab("Nuke");
        var light = Actors.Child<Light>(prefab, "Light", Vector3.zero);
        var effect = prefab.AddComponent<NuclearExplosionEffect>();
        effect.maxLifeTime = 3f;
        effect.mushroomHead = Actors.Child<MeshRenderer>(prefab, "Head", new Vector3(0, 4, 0)).transform;

        var go = prefab.Spawn(Vector3.zero, Quaternion.identity);
        var nuke = go.GetComponent<NuclearExplosionEffect>();
        // The light is looked up again on the spawned copy, since the first reference belongs to
        // the prefab.
        light = go.GetComponentInChildren<Light>();
        Engine.Frame(0.02f);
        // On spawn the light starts at 0 and the head at local height 1, not the prefab's 4.
        Assert.Equal(0f, light.intensity);
        Assert.Equal(new Vector3(0, 1, 0), nuke.mushroomHead.localPosition);
        // In 0.05 s steps the light reaches 0.25 after 0.25 s and 0.5 after 0.5 s, then falls to
        // 0.25 by 1.25 s while the head keeps rising.
        Engine.Run(0.25f, 0.05f);
        Assert.Equal(0.25f, light.intensity, 3);
        float height = nuke.mushroomHead.localPosition.y;
        Engine.Run(0.25f, 0.05f);
        Assert.Equal(0.5f, light.intensity, 3);
        Engine.Run(0.75f, 0.05f);
        Assert.Equal(0.25f, light.intensity, 3);
        Assert.True(nuke.mushroomHead.localPosition.y > height);
        // About 2.97 s in the effect is still active; 0.15 s later, past its 3 s lifetime, it is
        // disabled with the head between 5.5 and 6.
        Engine.Run(1.7f, 0.05f);
        Assert.True(go.activeSelf);
        Engine.Run(0.15f, 0.05f);
        Assert.InRange(nuke.mushroomHead.localPosition.y, 5.5f, 6f);
        Assert.False(go.activeSelf);
    }

    class Counter : BaseMonoBehaviour
    {
        public int updates;
        public override void UpdateNormal() { updates++; }
    }

    [Fact]
    public void UpdateManagerAdvancedUpdatesActiveEnabledDropsRemoved()
    {
        Engine.Prefab("UpdateManager").AddComponent<UpdateManagerAdvanced>();
        var counters = new List<Counter>();
        for (int i = 0; i < 4; i++)
        {
            counters.Add(Make("Counter" + i, typeof(Counter)).GetComponent<Counter>());
            UpdateManagerAdvanced.AddBehaviour(counters[i]);
        }
        // Counter1 is disabled and counter2's object inactive, so neither is expected to be
        // updated.
        counters[1].enabled = false;
        counters[2].gameObject.SetActive(false);

        // Three updates in 0.06 s and five in 0.1 s fit one update per 0.02 s; counter0 stops at 3
        // once removed.
        Engine.Run(0.06f);
        UpdateManagerAdvanced.RemoveBehaviour(counters[0]);
        Engine.Run(0.04f);

        Assert.Equal(new[] { 3, 0, 0, 5 }, counters.ConvertAll(c => c.updates));
    }
}
