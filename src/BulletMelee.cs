/*
 * A melee swing: half a second after enabling, it overlaps a capsule between two points and
 * damages each distinct actor in it once. It then plays a pitched hit sound if anything overlapped
 * and deactivates itself one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletMelee : Bullet
{
	[Space(10)]
    public Transform hitCapsulePoint1;
    public Transform hitCapsulePoint2;
    public float hitCapsuleRadius;
    public AudioSource hitSound;

    Collider[] damageRecieverColliders;

    float startSoundPitch = 1f;

    /// <summary>
    /// This caches the starting pitch for the random variation and clears the parent Shooter's
    /// GunAudio when this swing has its own sound.
    /// </summary>
    void Start()
    {
        myTransform = transform;
        if (hitSound != null)
        {
            startSoundPitch = hitSound.pitch;
            Shooter sh = GetComponentInParent<Shooter>();
            if (sh != null)
            {
                sh.GunAudio = null;
            }
        }
    }

    void OnEnable()
    {
        StartCoroutine(Hit());
    }

    IEnumerator Hit()
    {
        yield return new WaitForSeconds(0.5f);
        ProcessHit();
        yield return null;
        gameObject.SetActive(false);
    }

    void ProcessHit()
    {
        // The actor set is cleared per swing, so each actor takes at most one hit per swing even
        // when it has several colliders.
        hittedActorIds.Clear();
        damageRecieverColliders = Physics.OverlapCapsule(hitCapsulePoint1.position, hitCapsulePoint2.position, hitCapsuleRadius, layerMask);
        for (int i = 0; i < damageRecieverColliders.Length; i++)
        {
            hittedCol = damageRecieverColliders[i];
            damageReciever = hittedCol.GetComponent<DamageReciever>();
            if (damageReciever != null)
            {
                // Same-team receivers are skipped. Force fields are taken by actor id without any
                // team check.
                if (damageReciever.TeamId == TeamId)
                {
                    continue;
                }
                hittedActorId = damageReciever.ActorId;
            }
            else
            {
                forceField = hittedCol.GetComponent<ForceField>();
                if (forceField != null)
                {
                    hittedActorId = forceField.ActorId;
                }
                else
                {
                    continue;
                }
            }
            if (hittedActorIds.Contains(hittedActorId))
            {
                continue;
            }
            hittedActorIds.Add(hittedActorId);
            SetDamage(hittedCol, myTransform.position, hittedCol.transform.position, 1f, true, false, true);
        }

    	// The sound plays when any collider overlapped, including same-team or non-damageable
    	// ones, unless it is already playing.
    	if(damageRecieverColliders.Length > 0 && hitSound != null && !hitSound.isPlaying)
    	{
            // The pitch varies by up to 15 percent either way around the cached start pitch.
            hitSound.pitch = startSoundPitch * Random.Range(0.85f, 1.15f);
            hitSound.Play();
    	}
    }
}
