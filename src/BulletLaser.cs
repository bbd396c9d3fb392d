/*
 * An instant beam: one frame after enabling, it raycasts once and applies full damage to the first
 * hit. It sets the line's end to the hit distance or the full range, then narrows the line to zero
 * width over 0.3 s and recycles.
 */
using System.Collections;
using UnityEngine;

public class BulletLaser : Bullet {
    public float maxBeamPower = 0.7f;
    float maxLifeTime = 0.3f;

    LineRenderer lr = null;

    float beamPower;
    Quaternion rotation;

    protected override void FindComponents()
    {
        base.FindComponents();
        myTransform = GetComponent<Transform>();
        lr = GetComponent<LineRenderer>();
    }

    void Start() {
        hitEffectPrefab.CreatePool();
    }

    void OnEnable() {
        StartCoroutine(Hit());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    void ProcessHit()
    {
        if (Physics.Raycast(myTransform.position, myTransform.forward, out rcHit, shootDistance, layerMask))
        {
            // The end point is written as a distance along local z, so the line is laid out in the
            // object's local space.
            lr.SetPosition(1, new Vector3(0f, 0f, rcHit.distance));
            SetDamage(rcHit.collider, myTransform.position, rcHit.point, 1f, true);
        }
        else
        {
            lr.SetPosition(1, new Vector3(0f, 0f, shootDistance));
        }
    }

    IEnumerator Hit()
    {
        yield return null;

        ProcessHit();

        float lifetime = 0f;
        while (lifetime < maxLifeTime)
        {
            lifetime += Time.deltaTime;
            // The width shrinks linearly from maxBeamPower. With 0.7 at half the lifetime (0.15
            // s), the width is 0.35.
            beamPower = (maxLifeTime - lifetime) / maxLifeTime * maxBeamPower;
            lr.startWidth = beamPower;
            lr.endWidth = beamPower;

            yield return null;
        }
        
        gameObject.Recycle();
    }
}
