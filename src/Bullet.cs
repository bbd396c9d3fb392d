/*
 * Holds the damage rules shared by every round. SetBullet records the owner, team, damage, range
 * and target; a subclass then reports what it struck through SetDamage for a single hit or Explode
 * for an area. Both send damage to a ForceField or to the CharacterStats behind a DamageReciever,
 * and skip the bullet's own team unless friendly fire is allowed. Explode also raises the static
 * camera-shake event and ends with DisableBullet, which a subclass can override to delay
 * recycling.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every round. SetBullet hands it the shooter's ids, damage, range and target; SetDamage
/// deals the damage to what a collider belongs to, and Explode damages everything in
/// explosionRadius.
/// </summary>
public class Bullet : MonoBehaviour
{
    /// <summary>
    /// These are plain enum members, so reordering them changes the integer each damage type
    /// carries.
    /// </summary>
    public enum DamageType
    {
        Ballistic,
        Fire,
        Frost,
        ArmorPiercing,
        Explosive,
        Acid,
        Electricity,
        Healing
    }

    public delegate void CameraShakeEvent(Vector3 position, float coeff);
    public static event CameraShakeEvent OnCameraShake;

    public DamageType damageType;
    public float damage = 1f;
    public float bulletSpeed;
    public float shootDistance = 100f;
    [Tooltip("Full damage up to this distance, falling to minDamageCoeff at twice it; 0 - no falloff")]
    public float effectiveDistance;
    public float minDamageCoeff = 1f;
    public float explosionRadius;
    public float effectPower;
    public float effectTime;
    public float stopForce = 1f;
    public float cameraShakeCoeff = 1f;
    /// <summary>
    /// -1 sets every bit, so by default the explosion search covers all layers.
    /// </summary>
    public LayerMask layerMask = -1;
    public LayerMask layerMaskUnhittable;
    public GameObject hitEffectPrefab;
    public GameObject actorHitEffectPrefab;

    protected Transform myTransform;
    protected NetworkAgent networkAgent;
    protected CharacterStats characterStats;
    protected DamageReciever damageReciever;
    protected ForceField forceField;
    protected Collider hittedCol;
    protected RaycastHit rcHit;
    protected Vector3 initialPos;
    protected GameObject currentHitEffect;

    protected int playerId;
    protected int teamId;
    protected int targetId = -1;
    protected int hittedActorId;
    protected List<int> hittedActorIds = new List<int>();
    protected float hitDistance;
    protected float damageReduceDistance = 1f;
    protected bool isHittable;

    public int PlayerId
    {
        get { return playerId; }
    }

    protected int TeamId
    {
        get { return teamId; }
    }

    private void Awake()
    {
        FindComponents();
    }

    /// <summary>
    /// Called from Awake; an override calls this base first so myTransform is set before it caches
    /// its own components.
    /// </summary>
    protected virtual void FindComponents()
    {
        myTransform = transform;
    }

    public virtual void ManagedUpdate()
    {
    }

    /// <summary>
    /// A damage or distance of 0 keeps the bullet's own value.
    /// </summary>
    public void SetBullet(int _playerId, int _teamId, float _damage, int _damageReducePattern, float _distance, int _targetId)
    {
        playerId = _playerId;
        teamId = _teamId;
        if (_damage > 0f) damage = _damage;
        if (_distance > 0f) shootDistance = _distance;
        targetId = _targetId;
        // The start point is read from the current position, so a bullet moved after this call
        // keeps its earlier spot as its start.
        initialPos = transform.position;
    }

    /// <summary>
    /// Deals damage * damageCoeff to the actor the collider belongs to, or to the force field it is,
    /// unless it is of the bullet's own team. Returns whether a hit was registered.
    /// </summary>
    protected bool SetDamage(Collider hitCollider, Vector3 origin, Vector3 hitPoint, float damageCoeff, bool spawnHitEffect = false, bool friendlyFire = false, bool hitForceFields = false)
    {
        if (hitCollider == null) return false;

        ForceField field = hitCollider.GetComponent<ForceField>();
        if (field != null)
        {
            // A force field counts only when hitForceFields is true; Explode leaves it false, so
            // blasts never drain shields.
            if (!hitForceFields || (field.TeamId == teamId && !friendlyFire)) return false;
            field.TakeHit(damage * damageCoeff);
        }
        else
        {
            DamageReciever reciever = hitCollider.GetComponent<DamageReciever>();
            if (reciever == null || (reciever.TeamId == teamId && !friendlyFire)) return false;

            // When hitPoint equals origin, as in Explode's direct hit, the normalized vector is
            // zero and the target receives no push.
            Vector3 stopForceVector = (hitPoint - origin).normalized * stopForce;
            reciever.CharacterStats.TakeDamage(damageType, damage, damageCoeff, hitPoint, stopForceVector, effectPower, effectTime, playerId);
        }

        if (spawnHitEffect)
        {
            GetHitEffect(hitCollider);
            SpawnHitEffect(hitPoint, origin - hitPoint);
        }
        return true;
    }

    protected void GetHitEffect(Collider hitCollider)
    {
        bool actorHit = hitCollider.GetComponent<DamageReciever>() != null;
        // An actor hit uses actorHitEffectPrefab when one is set; any other collider, or an actor
        // without that prefab, falls back to hitEffectPrefab.
        currentHitEffect = actorHit && actorHitEffectPrefab != null ? actorHitEffectPrefab : hitEffectPrefab;
    }

    protected void SpawnHitEffect(Vector3 point, Vector3 normal)
    {
        if (currentHitEffect != null)
        {
            // A zero normal would give no direction to look along, so identity rotation is used
            // instead.
            currentHitEffect.Spawn(point, normal == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(normal));
        }
    }

    /// <summary>
    /// The collider hit directly takes full damage, the rest within explosionRadius less with
    /// distance. A bullet that is its own explosion effect stays for its lifetime.
    /// </summary>
    protected void Explode(Collider hitCollider, Vector3 position, Quaternion rotation, bool selfEffect = false)
    {
        if (hitEffectPrefab != null)
        {
            hitEffectPrefab.Spawn(position, rotation);
        }

        hittedActorIds.Clear();
        // The directly hit collider takes coefficient 1 and, once damaged, is recorded so the area
        // pass below does not damage its actor a second time.
        if (hitCollider != null && SetDamage(hitCollider, position, position, 1f))
        {
            AddHittedActor(hitCollider);
        }

        if (explosionRadius > 0f)
        {
            Collider[] colliders = Physics.OverlapSphere(position, explosionRadius, layerMask);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] == hitCollider || !AddHittedActor(colliders[i])) continue;

                // The fall-off is measured to the collider's transform, not its surface: with
                // radius 5, a target 2 away gets 1 - 2/5 = 0.6, and one whose pivot lies beyond 5
                // gets 0.
                float coeff = Mathf.Max(0f, 1f - Vector3.Distance(colliders[i].transform.position, position) / explosionRadius);
                SetDamage(colliders[i], position, colliders[i].transform.position, coeff);
            }
        }

        if (OnCameraShake != null)
        {
            OnCameraShake(position, cameraShakeCoeff);
        }

        if (!selfEffect)
        {
            DisableBullet();
        }
    }

    /// <summary>
    /// Returns false only for an actor already damaged by this explosion, so an actor with several
    /// colliders is hit once; colliders without a DamageReciever always pass.
    /// </summary>
    bool AddHittedActor(Collider col)
    {
        DamageReciever reciever = col.GetComponent<DamageReciever>();
        if (reciever == null) return true;
        if (hittedActorIds.Contains(reciever.ActorId)) return false;
        hittedActorIds.Add(reciever.ActorId);
        return true;
    }

    protected virtual void DisableBullet()
    {
        gameObject.Recycle();
    }
}
