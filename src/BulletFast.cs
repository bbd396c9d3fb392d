/*
 * A hitscan bullet with a purely visual fake projectile, driven by stateId from UpdateManager
 * between OnEnable and OnDisable. One managed update after enabling, a single raycast applies
 * damage and hit effects and fixes hitDistance. The fake bullet then flies at a fixed speed along
 * local z until it has covered that distance, optionally jittering its trail. It then waits for
 * the trail to expire, or fades the trail's alpha over fadeTime, and recycles to the pool.
 * FindComponents must have run first, because it caches the renderers, the wait time and the
 * initial alpha values that OnEnable and the fade read.
 */
using UnityEngine;

public class BulletFast : Bullet
{
    /// <summary>
    /// This is the distance the fake bullet covers between trail offset changes. It is measured in
    /// the same units as fakeBuletSpeed.
    /// </summary>
    public float curveStep = 2f;
    public float curvePower = 0.2f;
    /// <summary>
    /// This is the chance that the trail is shown for a shot. At 1 or above no roll is made and the
    /// trail's enabled flag is left as it was.
    /// </summary>
    public float trailChance = 1f;
    [Space(20)]
    [Header("If >0f, trail disappears slowly in that time, if 0f, desappears in simple way")]
    public float fadeTime = 0f;

    public Transform fakeBullet = null;
    public TrailRenderer myTrailRenderer = null;
    public Transform trailTransform = null;
    public bool rotateTrail = false;
    public bool curveTrail2d = false;
    public float rotateTrailSpeed = 0f;
    bool makeCurveTrail = false;

    /// <summary>
    /// The visual bullet's speed in units per second. It also drives travelledDistance and the
    /// trail jitter counter, while the real hit is resolved instantly by the raycast.
    /// </summary>
    float fakeBuletSpeed = 300f;
    float travelledDistance;

    /// <summary>
    /// This counts seconds spent in state 3. It is compared with maxWaitBeforeDestroyTime, which
    /// FindComponents sets to the trail time, to fadeTime, or to 0 when there is no trail.
    /// </summary>
    float waitBeforeDestroyTime;
    float maxWaitBeforeDestroyTime;
    float trDistrtDist;

    float startBulletPos;

    Vector3 fakeBuletSpeedVector;

    Renderer myRenderer;
    Coroutine shootCor;

    bool firstTake;
    bool started;

    /// <summary>
    /// The states are: 0 skips a frame, 1 raycasts and places the fake bullet, 2 moves it, and 3
    /// waits or fades, then recycles.
    /// </summary>
    int stateId = 0;

    void OnEnable()
    {
        travelledDistance = 0f;
        if (myTrailRenderer != null)
        {
            gradient = myTrailRenderer.colorGradient;
            if (trailChance < 1f)
            {
                // For example, with trailChance 0.3 about three shots in ten get a trail. When the
                // trail is shown, it is cleared so it does not draw a streak from the previous
                // pooled position.
                if (UnityEngine.Random.value < trailChance)
                {
                    myTrailRenderer.enabled = true;
                    if (fadeTime > 0f)
                    {
                        ResetTrailGradient();
                    }
                    myTrailRenderer.Clear();
                }
                else
                {
                    myTrailRenderer.enabled = false;
                }
            }
            else
            {
                if (fadeTime > 0f)
                    ResetTrailGradient();
                myTrailRenderer.Clear();
            }
        }

        // The state machine restarts on every activation, so a reused pooled bullet fires again
        // from state 0.
        stateId = 0;
        UpdateManager.Register(this);
    }

    /// <summary>
    /// This restores each alpha key to the value captured in FindComponents, undoing the previous
    /// shot's fade. It indexes initialAlphas by key position, so the gradient must keep the same
    /// key count.
    /// </summary>
    void ResetTrailGradient()
    {
        gradient = myTrailRenderer.colorGradient;
        tempAlphaKeys = gradient.alphaKeys;
        for (int i = 0; i < tempAlphaKeys.Length; i++)
        {
            tempAlphaKeys[i].alpha = initialAlphas[i];
        }
        gradient.alphaKeys = tempAlphaKeys;
        myTrailRenderer.colorGradient = gradient;
    }

    void OnDisable()
    {
        UpdateManager.Unregister(this);
    }

    public override void ManagedUpdate()
    {
        // State 0 only advances, so the raycast happens one managed update after enabling.
        if(stateId == 0)
        {
            stateId = 1;
        }
        else if (stateId == 1)
        {
            BulletFastHit();

            // The fake bullet starts a random 1 to 3 units ahead. If the hit is closer than that
            // offset, for example a hit at 2 with an offset of 2.5, the bullet mesh is hidden for
            // this shot.
            startBulletPos = UnityEngine.Random.Range(1f, 3f);

            if (startBulletPos > hitDistance)
            {
                if (myRenderer != null)
                {
                    myRenderer.enabled = false;
                }
            }
            else
            {
                fakeBullet.localPosition = new Vector3(0f, 0f, startBulletPos);
                if (myRenderer != null)
                {
                    myRenderer.enabled = true;
                }
            }

            // The counter starts at minus curveStep, so the first trail offset comes after about
            // twice curveStep. Each later offset comes after about one curveStep, because the
            // counter is reset to 0.
            trDistrtDist = -curveStep;
            if (makeCurveTrail)
            {
                trailTransform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 90f));
                trailTransform.localPosition = Vector3.zero;
            }
            
            // This frame's advance is counted, although the fake bullet is only moved from state 2
            // on.
            travelledDistance += Time.deltaTime * fakeBuletSpeed;
            stateId = 2;
        }
        else if(stateId == 2)
        {
            // Example: with hitDistance 30 and a frame time of 0.02, each frame adds 6. State 1
            // reaches 6, state 2 moves four times to 30, and the next frame switches to state 3.
            if (travelledDistance < hitDistance)
            {
                fakeBullet.localPosition += fakeBuletSpeedVector * Time.deltaTime;
                travelledDistance += Time.deltaTime * fakeBuletSpeed;
                if (makeCurveTrail)
                {
                    // There are three jitter modes: a random 2D offset in x and y, a spin of
                    // fakeBullet with a one-sided x offset, or a symmetric x offset only.
                    if (trDistrtDist > curveStep)
                    {
                        trDistrtDist = 0f;
                        if (curveTrail2d)
                        {
                            trailTransform.localPosition = new Vector3(UnityEngine.Random.Range(-curvePower, curvePower), UnityEngine.Random.Range(-curvePower, curvePower), 0f);
                        }
                        else if(rotateTrail)
                        {
                            fakeBullet.Rotate(0f, 0f, rotateTrailSpeed);
                            trailTransform.localPosition = new Vector3(UnityEngine.Random.Range(curvePower * 0.75f, curvePower), 0f, 0f);
                        }
                        else
                        {
                            trailTransform.localPosition = new Vector3(UnityEngine.Random.Range(-curvePower, curvePower), 0f, 0f);
                        }
                    }
                    trDistrtDist += Time.deltaTime * fakeBuletSpeed;
                }
            }
            else
            {
                if (myRenderer != null)
                {
                    myRenderer.enabled = false;
                }

                // The fake bullet is hidden on arrival, while the trail keeps drawing during the
                // wait.
                waitBeforeDestroyTime = 0f;
                stateId = 3;
            }
        }
        else if (stateId == 3)
        {
            if (waitBeforeDestroyTime < maxWaitBeforeDestroyTime)
            {
                waitBeforeDestroyTime += Time.deltaTime;
                // The inner keys are scaled by 1 minus the elapsed share of the wait, while the
                // first and last keys keep their alpha. Halfway through, an inner key that started
                // at 0.8 becomes 0.4.
                if (fadeTime > 0 && myTrailRenderer.enabled)
                {
                    alphaProp = 1f - waitBeforeDestroyTime / maxWaitBeforeDestroyTime;
                    for (int i = 0; i < tempAlphaKeys.Length; i++)
                    {
                        if (i != 0 && i != gradCount - 1)
                        {
                            tempAlphaKeys[i].alpha = initialAlphas[i] * alphaProp;
                        }
                    }
                    gradient.alphaKeys = tempAlphaKeys;
                    myTrailRenderer.colorGradient = gradient;
                }
            }
            else
            {
                // The rotation is reset before the object goes back to the pool.
                myTransform.rotation = Quaternion.identity;
                this.gameObject.Recycle();
            }
        }
    }

    /// <summary>
    /// This raycasts along forward up to shootDistance and sets hitDistance, which states 1 and 2
    /// read. A miss sets hitDistance to the full range and applies no damage or effect.
    /// </summary>
    protected virtual void BulletFastHit()
    {
        if (Physics.Raycast(myTransform.position, myTransform.forward, out rcHit, shootDistance, layerMask))
        {
            hitDistance = rcHit.distance;

            // Damage falls off linearly from full at effectiveDistance to minDamageCoeff at twice
            // that distance. Example: with effectiveDistance 10, minDamageCoeff 0.5 and a hit at
            // 15, the result is 0.5 + 0.5 × (20 − 15) / 10 = 0.75.
            if (effectiveDistance > 0f)
            {
                if (hitDistance < effectiveDistance)
                {
                    damageReduceDistance = 1f;
                }
                else if (hitDistance > effectiveDistance * 2)
                {
                    damageReduceDistance = minDamageCoeff;
                }
                else
                {
                    damageReduceDistance = minDamageCoeff + (1f - minDamageCoeff) * ((effectiveDistance * 2 - hitDistance) / (effectiveDistance));
                }
            }
            else
            {
                damageReduceDistance = 1f;
            }

            SetDamage(rcHit.collider, myTransform.position, rcHit.point, damageReduceDistance);

            GetHitEffect(rcHit.collider);
            SpawnHitEffect(rcHit.point, rcHit.normal);
            
        }
        else
        {
            hitDistance = shootDistance;
        }
    }

    /// <summary>
    /// This needs fakeBullet assigned, since the trail renderer and the renderer are taken from it.
    /// </summary>
    protected override void FindComponents()
    {
        base.FindComponents();
        if (myTrailRenderer == null)
            myTrailRenderer = fakeBullet.GetComponentInChildren<TrailRenderer>();
        myRenderer = fakeBullet.GetComponent<Renderer>();

        if (myTrailRenderer != null)
        {
            // Without a fade, the wait equals the trail's lifetime, so the trail has fully faded
            // before recycling.
            maxWaitBeforeDestroyTime = myTrailRenderer.time;
            if (fadeTime > 0f)
            {
                // With a fade, the trail lifetime becomes twice fadeTime and the wait becomes
                // fadeTime. The alpha fade, not trail expiry, is what hides the trail; for
                // example, fadeTime 0.5 gives a trail time of 1 and a wait of 0.5.
                myTrailRenderer.time = fadeTime * 2f;
                maxWaitBeforeDestroyTime = fadeTime;
                initialAlphaKeys = myTrailRenderer.colorGradient.alphaKeys;
                gradCount = initialAlphaKeys.Length;
                initialAlphas = new float[gradCount];
                for (int i = 0; i < initialAlphas.Length; i++)
                {
                    initialAlphas[i] = initialAlphaKeys[i].alpha;
                }
            }
        }
        else
        {
            maxWaitBeforeDestroyTime = 0f;
        }

        fakeBuletSpeedVector = new Vector3(0f, 0f, fakeBuletSpeed);
        // The trail jitter and rotation only run when trailTransform is assigned.
        makeCurveTrail = (trailTransform != null);
    }

    /// <summary>
    /// These are working copies reused across frames to write the faded alpha keys back into the
    /// trail.
    /// </summary>
    Gradient gradient;
    int gradCount;
    GradientAlphaKey[] initialAlphaKeys;
    float[] initialAlphas;
    GradientAlphaKey[] tempAlphaKeys;
    float alphaProp;
}
