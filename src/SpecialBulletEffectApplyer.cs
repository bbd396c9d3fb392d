/*
 * Applies special-bullet status effects to a character: frost slows movement, fire deals damage in
 * ticks, and healing shows a visual. ApplyEffect routes each hit. Each effect either spawns a
 * pooled visual under the character or refreshes the existing one. On the locally controlled copy,
 * frost and fire then either start a coroutine or reset the timers shared with the one already
 * running, so a repeated hit extends the effect instead of stacking it. Start must run first,
 * because it caches the components and the effect anchor that the other methods use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class SpecialBulletEffectApplyer : MonoBehaviour
{
    public GameObject iceCubePrefab;
    public GameObject fireEffectPrefab;
    public GameObject healingEffectPrefab;
    public Transform effectBaseTransform;
    GameObject spawnedIceCube;
    GameObject spawnedFireEffect;
    GameObject spawnedHealingEffect;

    NetworkAgent networkAgent;
    PlayerController playerController;
    Ai ai;
    NavMeshAgent navMeshAgent;
    CharacterStats characterStats;
    ParticleSystemMultiplier particleSystemMultiplier;
    HitEffect hitEffectFreeze;
    HitEffect hitEffectFire;
    HitEffect hitEffectHeal;

    float freezeTime;
    bool frostCorRunning;

    /// <summary>
    /// Diagonal of the collider's bounds, used to scale the fire visual.
    /// </summary>
    float objectSize;

    float fireTime;
    float fireCooldown;
    /// <summary>
    /// Fire damage is split into this many ticks.
    /// </summary>
    int fireTickCount = 3;
    float firePower;

    bool fireCorRunning;

    bool isPlayer;

    Coroutine freezeCor;
    Coroutine fireCor;


    void Start ()
    {
        networkAgent = GetComponent<NetworkAgent>();
        playerController = GetComponent<PlayerController>();
        characterStats = GetComponent<CharacterStats>();
        ai = GetComponent<Ai>();
        navMeshAgent = GetComponent<NavMeshAgent>();

        // Requires a Collider on this object.
        objectSize = GetComponent<Collider>().bounds.size.magnitude;

        // Decided once in Start; enabling or disabling the controller later does not change it.
        if (playerController != null && playerController.isActiveAndEnabled) { isPlayer = true; }

        // Effects attach to the character's aim point, or to this transform when none is set.
        effectBaseTransform = characterStats.aimAtTransform;

        if (effectBaseTransform == null)
        {
            effectBaseTransform = transform;
        }
    }

    /// <summary>
    /// Stops effects when disabled and clears the running flags, so the next hit starts new
    /// coroutines.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        frostCorRunning = fireCorRunning = false;
    }

    public void ApplyEffect(Bullet.DamageType effectType, float effectPower, float effectTime, int playerId)
    {
        switch(effectType)
        {
            case Bullet.DamageType.Frost:
                Freeze(effectPower, effectTime);
                break;
            case Bullet.DamageType.Fire:
                Fire(effectPower, effectTime, playerId);
                break;
            case Bullet.DamageType.Healing:
                Heal(effectPower, effectTime);
                break;
            default:
                break;
        }
    }

    void Heal(float _effectPower, float effectTime)
    {
        if (healingEffectPrefab == null) { return; }

        // Spawns a new visual when none exists or the pooled one was deactivated; otherwise it
        // recharges the existing one and updates its lifetime.
        if (spawnedHealingEffect == null || !spawnedHealingEffect.activeSelf)
        {
            spawnedHealingEffect = healingEffectPrefab.Spawn(effectBaseTransform.position, Quaternion.Euler(0, Random.Range(0, 360), 0));
            spawnedHealingEffect.transform.SetParent(transform);
            hitEffectHeal = spawnedHealingEffect.GetComponent<HitEffect>();
            hitEffectHeal.maxLifeTime = effectTime;
        }
        else
        {
            hitEffectHeal.Recharge();
            hitEffectHeal.maxLifeTime = effectTime;
        }
    }

    void Freeze(float effectPower, float effectTime)
    {
        if (spawnedIceCube == null || !spawnedIceCube.activeSelf)
        {
            // Each new ice cube gets a random orientation.
            spawnedIceCube = iceCubePrefab.Spawn(effectBaseTransform.position, Quaternion.Euler(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360)));
            spawnedIceCube.transform.SetParent(effectBaseTransform);
            hitEffectFreeze = spawnedIceCube.GetComponent<HitEffect>();
            hitEffectFreeze.maxLifeTime = effectTime;
        }
        else
        {
            hitEffectFreeze.Recharge();
            hitEffectFreeze.maxLifeTime = effectTime;
        }

        // Movement changes run only on the locally controlled copy; other copies only show the
        // visual.
        if (networkAgent.LocalControl) 
        {
            if(frostCorRunning && freezeCor != null)
            {
                // Zeroing the shared timer restarts the running freeze's full duration; the
                // original power is kept.
                freezeTime = 0;
            }
            else
            {
                freezeCor = StartCoroutine(FreezeCor(effectPower, effectTime));
            }
        }
    }

    IEnumerator FreezeCor(float _freezePower, float _freezeDuration)
    {
        frostCorRunning = true;

        if(isPlayer)
        {
            // Speed is scaled by 1 - power: a power of 0.3 leaves 70 percent speed.
            playerController.SetSpeedEffect(1 - _freezePower);
        }
        else
        {
            if(navMeshAgent != null && ai != null)
            {
                navMeshAgent.speed = ai.MaxSpeed * (1 - _freezePower);
            }
        }

        freezeTime = 0;
        while (freezeTime < _freezeDuration)
        {
            freezeTime += Time.deltaTime;
            yield return null;
        }

        if (isPlayer)
        {
            // Restores full speed once the duration has passed.
            playerController.SetSpeedEffect(1);
        }
        else
        {
            if (navMeshAgent != null && ai != null)
            {
                navMeshAgent.speed = ai.MaxSpeed;
            }
        }

        frostCorRunning = false;
    }

    void Fire(float _effectPower, float _effectTime, int _playerId)
    {
        if (spawnedFireEffect == null || !spawnedFireEffect.activeSelf)
        {
            spawnedFireEffect = fireEffectPrefab.Spawn(effectBaseTransform.position, Quaternion.identity);
            spawnedFireEffect.transform.SetParent(effectBaseTransform);
            hitEffectFire = spawnedFireEffect.GetComponent<HitEffect>();
            hitEffectFire.maxLifeTime = _effectTime;
            particleSystemMultiplier = spawnedFireEffect.GetComponent<ParticleSystemMultiplier>();
            if(particleSystemMultiplier != null)
            {
                // The fire visual's multiplier is half the object size; a 2-unit diagonal gives 1.
                particleSystemMultiplier.multiplier = objectSize / 2;
            }
        }
        else
        {
            hitEffectFire.Recharge();
            hitEffectFire.maxLifeTime = _effectTime;
        }

        if (networkAgent.LocalControl)
        {
            if (fireCorRunning && fireCor != null)
            {
                // A refresh resets both timers and recomputes the damage per tick from the new
                // power; the running coroutine keeps its original duration.
                fireTime = 0;
                fireCooldown = 0;
                firePower = _effectPower / fireTickCount;
            }
            else
            {
                fireCor = StartCoroutine(FireCor(_effectPower, _effectTime, _playerId));
            }
        }
    }

    IEnumerator FireCor(float _firePower, float _fireDuration, int _playerId)
    {
        fireCorRunning = true;

        fireTime = 0;
        fireCooldown = 0;

        firePower = _firePower / fireTickCount;
        while (fireTime < _fireDuration)
        {
            fireTime += Time.deltaTime;
            fireCooldown += Time.deltaTime;

            // A tick fires once the cooldown passes duration / (tickCount + 0.5). For 3.5 s and 3
            // ticks that is 1 s, giving ticks just after 1, 2 and 3 s, each dealing a third of the
            // power.
            if (fireCooldown > _fireDuration / (fireTickCount + 0.5f))
            {
                fireCooldown = 0;
                characterStats.TakeDamage(Bullet.DamageType.Fire, firePower, 1, transform.position, Vector3.zero, 0, 0, _playerId);
            }
            yield return null;
        }

        fireCorRunning = false;
    }
}
