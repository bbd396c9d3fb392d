/*
 * A delayed artillery strike: a targeting marker shrinks over maxLifeTime, then the shell explodes
 * at hitPlace. The impact point is snapped to ground by a downward raycast or to the nearest
 * NavMesh point. A collider hit directly takes full damage, others in explosionRadius take linear
 * falloff damage, and the object is recycled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class BulletMortar : Bullet
{
    public float maxLifeTime = 3f;
    /// <summary>
    /// The splash uses this fixed mask instead of layerMask.
    /// </summary>
    private int hittableLayerMask = 23552;

    [Space(10)]
    public Transform hitPlace;
    public Transform targetingSystem;

    private float lifetime;
    private Collider[] colliders;
    private int hits;
    private int maxHits;
    private float scaleFactor;
    private float damageReduceDist;
    private NavMeshHit nmHit;
    private Vector3 upperPoint;

    private Collider directHitCollider;

    void OnEnable()
    {
        StartCoroutine(ArtillaryStrike());
    }

    IEnumerator ArtillaryStrike()
    {
        lifetime = 0f;
        scaleFactor = 1f;
        targetingSystem.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        while (lifetime < maxLifeTime)
        {
            yield return null;
            lifetime += Time.deltaTime;
            // The marker shrinks linearly but never reaches zero. With maxLifeTime 3, at 1.5 s the
            // scale is 2.5 / 4 = 0.625, and at the end it is 0.25.
            scaleFactor = (maxLifeTime + 1f - lifetime) / (maxLifeTime + 1f);
            targetingSystem.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }

        Explode(hitPlace.position);
        DisableBullet();
    }

    void Explode(Vector3 explosionPos)
    {
        directHitCollider = null;
        // The ray starts 10 units above the target and reaches 12 down, so it finds surfaces from
        // 10 above to 2 below.
        upperPoint = new Vector3(explosionPos.x, explosionPos.y + 10f, explosionPos.z);
        if (Physics.Raycast(upperPoint, -transform.up, out rcHit, 12f, layerMask))
        {
            directHitCollider = rcHit.collider;
            explosionPos = rcHit.point;
        } else if (NavMesh.SamplePosition(explosionPos, out nmHit, 1f, NavMesh.AllAreas))
        {
            explosionPos = nmHit.position;
        }
        hitEffectPrefab.Spawn(explosionPos, Quaternion.identity);

        colliders = null;
        colliders = Physics.OverlapSphere(explosionPos, explosionRadius, hittableLayerMask);
        maxHits = 4;
        hits = 0;

        // The direct hit takes full damage and is skipped in the splash loop, so it is not damaged
        // twice.
        if(directHitCollider != null)
            SetDamage(directHitCollider, explosionPos, explosionPos, 1f);

        for (int i = 0; i < colliders.Length; i++)
        {
            if(colliders[i] == directHitCollider)
            {
                continue;
            }
            // Falloff uses the distance from the collider's transform. With radius 5 and distance
            // 2, the damage factor is 0.6, and anything beyond the radius is clamped to 0.
            damageReduceDist = 1f - Vector3.Distance(colliders[i].transform.position, explosionPos) / explosionRadius;
            damageReduceDist = Mathf.Max(0f, damageReduceDist);
            SetDamage(colliders[i], explosionPos, explosionPos, damageReduceDist);
            hits++;
            // The loop stops once hits passes 4, so at most five splash colliders are damaged in
            // addition to the direct hit.
            if (hits > maxHits)
            {
                break;
            }
        }
    }

    protected override void DisableBullet() {
       base.DisableBullet();
        // The rotation is reset before the object goes back to the pool.
        transform.rotation = Quaternion.identity;
        gameObject.Recycle();
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }
}
