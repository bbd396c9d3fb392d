/*
 * A missile that moves forward at bulletSpeed on every managed update and may steer toward a
 * target it locks after a short delay. WaitForLock picks the target by networked id, by the
 * nearest within a cone, or by the nearest overall. ManagedUpdate leads the target using its last
 * per-frame displacement and rotates toward the predicted point. The missile explodes when its
 * travelled distance exceeds shootDistance, or when it touches an enemy-layer collider after the
 * first 0.5 units of flight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletHomingMissile : BulletSlow
{
	public float homingSensitivity;
	public bool heightCorrected;
	public float lockAngle;

	/// <summary>
	/// The lock is chosen this many seconds after enabling.
	/// </summary>
	protected float maxTimeBeforeLock = 0.05f;
	
	protected bool changeDirectionCooldown = false;

	protected Transform LockOnTarget;
	protected Transform target;
	
	protected Quaternion rotation;

	protected Vector3 oneFrameAgo;
	protected Vector3 targetPositionCorrected;
	protected Vector3 targetSpeed;
	protected Vector3 rayDirection;

	protected float coolDownTime;
	protected float timeBeforeLock;

	protected float distanceToTarget;
	protected float shellTimeToTarget;
	protected float distance;
	protected float damageReduceDist;
	protected float targetDistance;

	protected SearchableCharacter searchableCharacter;
	protected List<SearchableCharacter> scTemp = new List<SearchableCharacter>();

	void OnEnable()
	{
		start = true;
		LockOnTarget = null;
		travelledDistance = 0f;
		collided = false;

		// A homingSensitivity of zero starts no lock search, so the missile flies straight.
		if (homingSensitivity != 0)
		{
			StartCoroutine(WaitForLock());
		}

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
	}

	void OnDisable()
	{
		start = false;
		StopAllCoroutines();
		UpdateManager.Unregister(this);
	}

	protected IEnumerator WaitForLock()
	{
		timeBeforeLock = 0f;

		while (timeBeforeLock < maxTimeBeforeLock)
		{
			timeBeforeLock += Time.deltaTime;
			yield return null;
		}
		// A targetId of -1 selects a local search. Any other value looks up that character id
		// directly.
		if (targetId != -1) {
			LockOnTarget = FindNewTargetNetworked(targetId);
		} else {
			LockOnTarget = lockAngle > 0f ? FindNewTargetAdvanced() : FindNewTarget();
		}
	}

	public override void ManagedUpdate()
	{
		if (!start)
			return;
		if (LockOnTarget != null)
		{
			// targetSpeed is the target's displacement since the previous managed update, not a
			// per-second velocity.
			targetSpeed = LockOnTarget.position - oneFrameAgo;
			oneFrameAgo = LockOnTarget.position;

			distanceToTarget = Vector3.Distance(LockOnTarget.position, myTransform.position);

			shellTimeToTarget = distanceToTarget / bulletSpeed;

			// Time to target divided by the frame time gives frames to impact, which is multiplied
			// by the per-frame displacement. Example: at distance 40 and speed 20 the time is 2 s,
			// which is 100 frames at 0.02 s, so a target moving 0.1 per frame is led by 10 units.
			targetPositionCorrected = LockOnTarget.position + (targetSpeed) * (shellTimeToTarget / Time.deltaTime);

			if(heightCorrected)
			{
				// The aim height is the target's height plus twice its height above the missile.
				// With the missile at y 0 and the target at y 1, the missile aims at y 3.
				targetPositionCorrected.y = 3f * (LockOnTarget.position.y) - 2f * (myTransform.position.y);
				
			}
			relativePos = targetPositionCorrected - myTransform.position;
			rotation = Quaternion.LookRotation(relativePos);
				// Each frame turns the missile a fraction of homingSensitivity times the frame
				// time toward the predicted point.
				myTransform.rotation = Quaternion.Slerp(myTransform.rotation, rotation, homingSensitivity * Time.deltaTime);
		} 
		myTransform.Translate(0, 0, bulletSpeed * Time.deltaTime, Space.Self);

		travelledDistance += Time.deltaTime * bulletSpeed;
		if (travelledDistance > shootDistance) {
			Explode(null, myTransform.position, myTransform.rotation);
		}
	}

	/// <summary>
	/// This returns the nearest character that is not this object, is on another team and is
	/// visible. It returns null when none is strictly closer than shootDistance.
	/// </summary>
	protected Transform FindNewTarget()
	{
		targetDistance = shootDistance;
		target = null;

		foreach (var sc in CharacterStats.searhableCharacters)
		{
			if (sc.scTransform == transform)
				continue;
			if (sc.scTeamId == teamId)
				continue;
			if (sc.IsInvisible)
				continue;

			distance = Vector3.Distance(sc.scTransform.position, myTransform.position);
			if (distance < targetDistance)
			{
				targetDistance = distance;
				target = sc.scTransform;
			}
		}
		return targetDistance < shootDistance ? target : null;
	}

	/// <summary>
	/// This returns the first character whose characterId matches, without checking team or
	/// visibility.
	/// </summary>
	protected Transform FindNewTargetNetworked(int _targetId)
	{
		searchableCharacters = CharacterStats.searhableCharacters;
		for (int i = 0; i < searchableCharacters.Count; i++)
		{
			searchableCharacter = searchableCharacters[i];
			if (searchableCharacter.characterId == _targetId)
			{
				target = searchableCharacter.scTransform;
				return target;
			}
		}
		return null;
	}

	/// <summary>
	/// Candidates must be within shootDistance and within lockAngle degrees of the missile's
	/// forward direction. The nearest of them is returned, or null if none qualify.
	/// </summary>
	protected Transform FindNewTargetAdvanced()
	{
		targetDistance = shootDistance;
		target = null;

		scTemp.Clear();
		foreach (var sc in CharacterStats.searhableCharacters)
		{
			if (sc.scTransform == transform)
				continue;
			if (sc.scTeamId == teamId)
				continue;
			if (sc.IsInvisible)
				continue;
			if (Vector3.Distance(sc.scTransform.position, myTransform.position) > shootDistance)
				continue;

			if (Mathf.Abs(Vector3.Angle(myTransform.forward, sc.scTransform.position - myTransform.position)) > lockAngle)
				continue;
			scTemp.Add(sc);
		}
		if (scTemp.Count == 0)
			return null;

		foreach (var sc in scTemp)
		{
			distance = Vector3.Distance(sc.scTransform.position, myTransform.position);
			if (distance < targetDistance)
			{
				targetDistance = distance;
				target = sc.scTransform;
			}
		}

		return target;
	}

	protected override void ProcessCollision(Collider other)
	{
		// Collisions are ignored during the first 0.5 units of flight.
		if (travelledDistance < 0.5f)
		{
			return;
		}
		if (!layerMaskEnemy.Contains(other.gameObject.layer))
		{
			return;
		}
		collided = true;
		Explode(other, myTransform.position, myTransform.rotation);
	}
}
