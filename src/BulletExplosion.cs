/*
 * On each activation this waits one frame, then checks a 0.5-unit sphere around itself for a
 * damage receiver of another team. It explodes at its own position, passing the first such
 * collider as the direct hit, or null when none is found.
 */
using System.Collections;
using UnityEngine;

public class BulletExplosion : Bullet {
	protected override void FindComponents() {
		base.FindComponents();
		myTransform = GetComponent<Transform>();
	}

	void OnEnable() {
		StartCoroutine(Hit());
	}

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator Hit()
    {
        // The overlap test runs on the frame after enabling, not inside OnEnable itself.
        yield return null;

        Collider insideHitCollider = null;
        Collider[] colliders = Physics.OverlapSphere(transform.position, 0.5f, layerMask);
        for (int i = 0; i < colliders.Length; i++) {
            DamageReciever dRec = colliders[i].GetComponent<DamageReciever>();
            if (dRec != null) {
                if (dRec.TeamId != TeamId) {
                    // on spawn direct collider
                    insideHitCollider = colliders[i];
                    break;
                }
            }
        }

        Explode(insideHitCollider, myTransform.position, Quaternion.identity, true);
    }
}
