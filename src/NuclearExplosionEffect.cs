/*
 * Animates a pooled nuclear explosion: a light that flashes and fades, and a mushroom head that
 * rises. ManagedUpdate runs as a two-state machine. State 0 resets the light, the head and the
 * lifetime for a fresh play, and state 1 advances the animation until maxLifeTime, then recycles
 * the object.
 */
using UnityEngine;

public class NuclearExplosionEffect : HitEffect
{
    public Transform mushroomHead;
    private Vector3 mushroomHeadDestination = new Vector3(0, 6, 0);
    private Vector3 mushroomHeadStartPos = new Vector3(0, 1, 0);

    private Light explosionLight;
    private float targetLightIntensity = 0.5f;

    private float coeff;

    public override void ManagedUpdate()
    {
        if (stateId == 0)
        {
            explosionLight.intensity = 0;
            mushroomHead.localPosition = mushroomHeadStartPos;
            lifetime = 0;
            stateId = 1;
            return;
        }

        if (stateId == 1)
        {
            if (lifetime < maxLifeTime)
            {
                lifetime += Time.deltaTime;

                if (lifetime < 2)
                {
                    if (lifetime < 0.5f)
                    {
                        // The light ramps from 0 to 0.5 over the first half second, then fades
                        // back to 0 by 2 seconds. At 1.25 seconds, (1.25 - 0.5) / 1.5 = 0.5, which
                        // gives an intensity of 0.25.
                        explosionLight.intensity = Mathf.Lerp(0, targetLightIntensity, lifetime / 0.5f);
                    }
                    else
                    {
                        explosionLight.intensity = Mathf.Lerp(targetLightIntensity, 0, (lifetime - 0.5f) / 1.5f);
                    }
                }

                // The easing rate grows as lifetime nears maxLifeTime, so the head starts slowly
                // toward (0, 6, 0) and speeds up.
                coeff = lifetime / maxLifeTime;                
                mushroomHead.localPosition = Vector3.Lerp(mushroomHead.localPosition, mushroomHeadDestination, coeff * Time.deltaTime * 15); 
            }
            else
            {
                gameObject.Recycle();
            }
        }
    }

    protected override void FindComponents()
    {
        base.FindComponents();
        explosionLight = GetComponentInChildren<Light>();
    }
}
