/*
 * Pooled bullet that flies forward each managed update and passes through up to
 * maxPassThroughObjectsNum registered hits before recycling. OnEnable resets hit state and
 * registers with UpdateManager, and OnDisable resets the travelled distance and unregisters, so
 * each reuse from the pool starts fresh. Damage on each hit is scaled by distance falloff.
 */
using UnityEngine;

public class BulletSlowInvisible : Bullet {
 

    [Space(10)]
    public int maxPassThroughObjectsNum = 1;
    public float hitDamageReduce = 0.5f;

    protected int passThroughObjectsNum;
    protected float travelledDistance;
    protected bool start;
    protected bool hitRegistred;
    protected bool lastHit;
    protected float hitCountDamageReduceCoeff;

    void OnEnable()
    {
        start = true;
        lastHit = false;
        hittedActorIds.Clear();
        passThroughObjectsNum = 0;
        UpdateManager.Register(this);
    }

    void OnDisable()
    {
        travelledDistance = 0f;
        StopAllCoroutines();
        UpdateManager.Unregister(this);
    }

    public override void ManagedUpdate()
    {
        if (!start)
            return;

        myTransform.Translate(0f, 0f, bulletSpeed * Time.deltaTime, Space.Self);
        travelledDistance += Time.deltaTime * bulletSpeed;

        if (travelledDistance > shootDistance)
        {
            gameObject.Recycle();
        }
    }

    protected void OnCollisionEnter(Collision collision)
    {
        if (!start)
            return;

       ProcessCollision(collision.collider);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!start)
            return;

        ProcessCollision(other);
    }

    protected virtual void ProcessCollision(Collider other)
    {
        if (travelledDistance < 0.5f)
            return;

        if (layerMaskUnhittable == (layerMaskUnhittable | (1 << other.gameObject.layer)))
        {
            gameObject.Recycle();
        }

        
        // Falloff gives full damage up to effectiveDistance, minDamageCoeff beyond twice it, and a
        // linear blend in between; with effectiveDistance 10 and minDamageCoeff 0.4, travelling 15
        // gives 0.4 + 0.6 * 5 / 10 = 0.7. Zero or negative effectiveDistance means no falloff.
        if (effectiveDistance > 0)
        {
            if (travelledDistance < effectiveDistance)
            {
                damageReduceDistance = 1f;
            }
            else if (travelledDistance > effectiveDistance * 2)
            {
                damageReduceDistance = minDamageCoeff;
            }
            else
            {
                damageReduceDistance = minDamageCoeff + (1 - minDamageCoeff) * ((effectiveDistance * 2 - travelledDistance) / (effectiveDistance));
            }
        }
        else
        {
            damageReduceDistance = 1f;
        }
        

        hitCountDamageReduceCoeff = 1 - hitDamageReduce * (passThroughObjectsNum / maxPassThroughObjectsNum);

        // Marks the hit that fills the quota: with a maximum of 3, after two registered hits the
        // next registered hit recycles the bullet.
        if (passThroughObjectsNum >= maxPassThroughObjectsNum - 1)
            lastHit = true;

        // Only a hit that SetDamage reports as registered counts toward the pass-through limit.
        hitRegistred = SetDamage(other, initialPos, myTransform.position, damageReduceDistance * hitCountDamageReduceCoeff, true);
        if (hitRegistred)
        {
            passThroughObjectsNum++;
            if (lastHit)
                gameObject.Recycle();
        }
    }
}
