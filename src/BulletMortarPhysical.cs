/*
 * A physics-driven shell that moves under its Rigidbody rather than by translation, and starts no
 * lock search. Each managed update only turns the transform to face its velocity and counts
 * lifetime, exploding after 8 s. An enemy-layer collision after the first 0.5 s freezes the body
 * and explodes, facing back along the incoming velocity.
 */
using UnityEngine;

public class BulletMortarPhysical : BulletHomingMissile
{
	float maxLifeTime = 8; 
	float lifeTime; 

	Rigidbody rb;

	void OnEnable()
	{
		start = true;
		LockOnTarget = null;
		travelledDistance = 0f;
		collided = false;

		// The Rigidbody is fetched once and kept across pooled reuses.
		if (rb == null)
			rb = GetComponent<Rigidbody>();

		if (destroyWithDelay)
		{
			if (myRenderer != null)
			{
				myRenderer.enabled = true;
			}
			myCollider.enabled = true;
			if (myParticleSystem != null)
			{
				emission.enabled = true;
			}
		}

        UpdateManager.Register(this);
        lifeTime = 0;
    }

	void OnDisable()
	{
		start = false;
		StopAllCoroutines();
		UpdateManager.Unregister(this);
		// The body is made non-kinematic again, since a collision froze it and the next use needs
		// physics motion.
		rb.isKinematic = false;
	}

	public override void ManagedUpdate()
	{
		if (!start)
			return;

		myTransform.rotation = Quaternion.LookRotation(rb.velocity);

		lifeTime += Time.deltaTime;
		if (lifeTime > maxLifeTime) {
			Explode(null, myTransform.position, myTransform.rotation);
		}
	}

	protected override void ProcessCollision(Collider other)
	{
		// Collisions in the first 0.5 s of lifetime are ignored.
		if (lifeTime < 0.5f)
		{
			return;
		}
		if (!layerMaskEnemy.Contains(other.gameObject.layer))
		{
			return;
		}
		collided = true;
		rb.isKinematic = true;
		Explode(other, myTransform.position, Quaternion.LookRotation(-rb.velocity));
	}
}
