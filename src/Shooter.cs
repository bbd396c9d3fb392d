/*
 * Runs a weapon's fire loop. SetFire sets the trigger flag and starts FireCor, which keeps going
 * while the flag holds. On each pass FireCor first reloads an empty clip or waits out a finished
 * burst, then asks WeaponManager.CanShoot, calls the virtual Shoot and waits 60/fireRate seconds,
 * marking halfCdDone halfway through. Subclasses override Shoot, CreatePool and PlayShootEffect,
 * and use the protected state set up by Awake and FindComponents. Disabling the weapon clears both
 * flags and stops its coroutines.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of every weapon. While its WeaponManager holds fire, it shoots at fireRate rounds a
/// minute, reloads an empty clip and pauses between bursts; the subclasses make the shot.
/// </summary>
public class Shooter : MonoBehaviour
{
    public float damage = 1f;
    [Tooltip("Rounds per minute")]
    public float fireRate = 60f;
    public float distance;
    public int damageReducePattern;
    [Space(10)]
    public int clipSize;
    public float reloadTime = 1f;
    public int burstSize;
    public float burstCooldown = 0.5f;
    public int bulletsConsuption = 1;
    [Tooltip("0 - unlimited")]
    public int maxAmmo;
    public float shootDelayTime;
    public float accuracyCoeff = 1f;
    public float maxBulletInQueue = 10f;
    public Vector3 recoilValues;
    [Space(10)]
    public bool specialWeapon;
    public bool slave;
    public bool shootByRPC;
    public bool rpcSendPosition;
    public bool rpcSendRotation;
    public bool constantAnimation;
    public int weaponIndex;
    [Space(10)]
    public Transform barrelEndTransform;
    public GameObject shellPrefab;
    public GameObject shootParticles;
    public Light shootLight;
    public AudioSource gunAudio;
    public Animator weaponAnimator;
    public int recoilAnimIndex;

    protected GameObject myGameObject;
    protected Transform myTransform;
    protected WeaponManager weaponManager;
    protected NetworkAgent networkAgent;
    protected PlayerController playerController;
    protected bool localControl = true;

    protected int ammo;
    protected int ammoInClip;
    protected int ammoInBurst;
    protected float bulletInQueue;
    protected int bulletNum;
    protected float bulletSpeed;
    protected Vector3 barrelEndPosition;
    protected Quaternion barrelEndRotation;
    protected Vector3 recoilValuesCorrected;
    protected Coroutine shootDelayCoroutine;
    protected bool shooting;
    /// <summary>
    /// True once half of the current cooldown has passed. It is reset at each shot and on
    /// ActivateWeapon.
    /// </summary>
    protected bool halfCdDone;

    protected int animationIndexId;
    protected int animationRecoilTriggerId;
    protected int animationSpeedId;

    /// <summary>
    /// The trigger state from SetFire. FireCor checks it once per pass, so clearing it ends the
    /// loop after the current wait.
    /// </summary>
    private bool fire;

    public AudioSource GunAudio
    {
        get { return gunAudio; }
        set { gunAudio = value; }
    }

    public int WeaponIndex
    {
        get { return weaponIndex; }
        set { weaponIndex = value; }
    }

    public float BulletSpeed
    {
        get { return bulletSpeed; }
    }

    public int Ammo
    {
        get { return ammo; }
    }

    public int AmmoInClip
    {
        get { return ammoInClip; }
    }

    public int AmmoInBurst
    {
        get { return ammoInBurst; }
    }

    public bool HasAmmo
    {
        // A maxAmmo of 0 or less means unlimited ammo.
        get { return maxAmmo <= 0 || ammo > 0; }
    }

    private void Awake()
    {
        // Starts with full stores. A clipSize or burstSize of 0 turns that limit off in FireCor.
        ammo = maxAmmo;
        ammoInClip = clipSize;
        ammoInBurst = burstSize;

        FindComponents();
        CreatePool();
    }

    private void OnEnable()
    {
        shooting = false;
    }

    private void OnDisable()
    {
        DeactivateWeapon();
    }

    protected virtual void FindComponents()
    {
        myGameObject = gameObject;
        myTransform = transform;
        // Weapons under an AbilityActivator get no WeaponManager, so FireCor never asks CanShoot
        // for them.
        weaponManager = GetComponentInParent<AbilityActivator>() == null ? GetComponentInParent<WeaponManager>() : null;
        playerController = GetComponentInParent<PlayerController>();
        if (barrelEndTransform == null)
        {
            barrelEndTransform = myTransform;
        }

        animationIndexId = Animator.StringToHash("RecoilIndex");
        animationRecoilTriggerId = Animator.StringToHash("Recoil");
        animationSpeedId = Animator.StringToHash("ShootSpeed");

        FindNetworkAgent();
    }

    protected void FindNetworkAgent()
    {
        networkAgent = GetComponentInParent<NetworkAgent>();
        // No NetworkAgent means offline play, which counts as local control.
        localControl = networkAgent == null || networkAgent.LocalControl;
    }

    public virtual void CreatePool()
    {
    }

    public virtual void ActivateWeapon()
    {
        // Done again on activation, so localControl follows the agent that holds the weapon at
        // that moment.
        FindNetworkAgent();
        shooting = false;
        halfCdDone = false;
    }

    protected virtual void DeactivateWeapon()
    {
        fire = false;
        shooting = false;
        // This stops FireCor mid-wait, so its closing step that hides particles and light does not
        // run here.
        StopAllCoroutines();
    }

    public virtual void Shoot(Quaternion rpcBulletDir, Vector3 rpcBulletPos, int targetId = -1)
    {
    }

    public void SetFire(bool _fire)
    {
        fire = _fire;
        // The shooting check keeps a second FireCor from starting while one runs. StartCoroutine
        // needs an active object.
        if (fire && !shooting && myGameObject.activeInHierarchy)
        {
            StartCoroutine(FireCor());
        }
    }

    IEnumerator FireCor()
    {
        shooting = true;
        while (fire)
        {
            if (clipSize != 0 && ammoInClip <= 0)
            {
                yield return Wait(reloadTime);
                // With limited ammo the reserve caps the refill: clipSize 30 with ammo 12 gives
                // 12. The reserve itself is not reduced here.
                ammoInClip = maxAmmo > 0 ? Mathf.Min(clipSize, ammo) : clipSize;
                // continue checks fire again, so releasing the trigger during a reload ends the
                // loop.
                continue;
            }
            if (burstSize != 0 && ammoInBurst <= 0)
            {
                yield return Wait(burstCooldown);
                ammoInBurst = burstSize;
                continue;
            }
            if (weaponManager != null && !weaponManager.CanShoot())
            {
                // break skips straight to the closing step that hides the effects.
                break;
            }

            // Passes the agent's look-at target id, or -1 when there is no agent.
            Shoot(Quaternion.identity, Vector3.zero, networkAgent != null ? networkAgent.LookAtTargetId : -1);

            // For example, a fireRate of 600 gives 0.1 s between shots.
            float cooldown = 60f / fireRate;
            float cooldownTime = 0f;
            halfCdDone = false;
            while (cooldownTime < cooldown)
            {
                yield return null;
                // Time is added after each frame's yield, so the wait rounds up to whole frames.
                cooldownTime += Time.deltaTime;
                halfCdDone = cooldownTime >= cooldown / 2f;
            }
        }
        if (shootParticles != null) shootParticles.SetActive(false);
        if (shootLight != null) shootLight.enabled = false;
        shooting = false;
    }

    /// <summary>
    /// Counts scaled frame time, as the cooldown does, so it stalls while Time.timeScale is 0.
    /// </summary>
    IEnumerator Wait(float time)
    {
        float waited = 0f;
        while (waited < time)
        {
            yield return null;
            waited += Time.deltaTime;
        }
    }

    public void ChangeAmmo(int change)
    {
        if (maxAmmo > 0)
        {
            // Clamped to the range 0 to maxAmmo. Weapons with unlimited ammo ignore changes.
            ammo = Mathf.Clamp(ammo + change, 0, maxAmmo);
        }
    }

    /// <summary>
    /// Returns false when the weapon has unlimited ammo or is already full.
    /// </summary>
    public bool AddAmmo(int amount)
    {
        if (maxAmmo <= 0 || ammo >= maxAmmo) return false;
        // ChangeAmmo clamps the result, so adding 50 to 90 of 100 gives 100.
        ChangeAmmo(amount);
        return true;
    }

    protected virtual void PlayShootEffect(bool play)
    {
        if (shootParticles != null)
        {
            // Switching the object off first restarts it, so a repeat shot replays the particles.
            shootParticles.SetActive(false);
            shootParticles.SetActive(play);
        }
        if (shootLight != null)
        {
            shootLight.enabled = play;
        }
        if (!play) return;

        if (gunAudio != null && SettingsManager.enableSounds)
        {
            gunAudio.Play();
        }
        if (shellPrefab != null)
        {
            // The shell is spawned from the pool at the weapon's own transform, not at the barrel
            // end.
            shellPrefab.Spawn(myTransform.position, myTransform.rotation);
        }
    }

    protected void PlayWeaponAnimation()
    {
        if (weaponAnimator != null)
        {
            // Only the recoil trigger is set here.
            weaponAnimator.SetTrigger(animationRecoilTriggerId);
        }
    }
}
