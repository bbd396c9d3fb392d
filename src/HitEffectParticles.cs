/*
 * Particle variant of the timed effect that skips the delay stage and stops emission shortly
 * before the object is recycled, so particles already emitted can finish before it disappears.
 */
using UnityEngine;

public class HitEffectParticles : HitEffect
{
    /// <summary>
    /// Parent game object, that will be disabled also
    /// </summary>
    public GameObject disableGoAtOnce;

    private ParticleSystem ps;
    private ParticleSystem.EmissionModule emissionModule;
    private ParticleSystem.MainModule main;
    private float startEmRate = 0f;
    private float psParticleLifetime = 0f;
    private bool psIsActive = false;

    public override void Recharge()
    {
        base.Recharge();
        SetPS(true);
    }

    /// <summary>
    /// Caches the starting emission rate and particle lifetime, both read as constants, so SetPS
    /// can later restore the rate.
    /// </summary>
    protected override void FindComponents()
    {
        base.FindComponents();
        ps = GetComponentInChildren<ParticleSystem>();
        emissionModule = ps.emission;
        main = ps.main;
        startEmRate = emissionModule.rateOverTime.constant;
        psParticleLifetime = main.startLifetime.constant;
    }

    public override void ManagedUpdate()
    {
        if (stateId == 0)
        {
            SetPS(true);
            stateId = 1;
            lifetime = 0f;
        }
        else
        if (stateId == 1)
        {
            //explosion
            if (lifetime < maxLifeTime)
            {
                lifetime += Time.deltaTime;

                // Emission stops once the remaining time drops below one particle lifetime: with
                // maxLifeTime 3 and a particle lifetime of 1, it stops after 2 seconds.
                if(psIsActive && (maxLifeTime - lifetime) < psParticleLifetime)
                {
                    SetPS(false);
                }
            }
            else
            {
                gameObject.Recycle();
            }
        }
    }

    void SetPS(bool active)
    {
        emissionModule.rateOverTime = active ? startEmRate : 0f;
        if (disableGoAtOnce != null)
        {
            disableGoAtOnce.SetActive(active);
        }
        psIsActive = active;
    }
}
