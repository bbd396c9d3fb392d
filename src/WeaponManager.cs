using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a character's weapons, switches the active one and passes the fire command to it. Ammo is
/// kept per weapon.
/// </summary>
public class WeaponManager : MonoBehaviour
{
    public enum WeaponType
    {
        Primary,
        Secondary
    }

    [Tooltip("Empty - every Shooter among the children but the abilities' own")]
    public List<Shooter> weapons = new List<Shooter>();
    public int primaryWeaponNum = 0;
    public int secondaryWeaponNum = 1;

    private int activeWeaponNum = -1;
    private bool fire;
    private NetworkAgent networkAgent;

    public int ActiveWeaponNum
    {
        get { return activeWeaponNum; }
    }

    public Shooter ActiveWeapon
    {
        // Null before the first WeaponChange, while activeWeaponNum is -1.
        get { return activeWeaponNum >= 0 && activeWeaponNum < weapons.Count ? weapons[activeWeaponNum] : null; }
    }

    public float ShellSpeed
    {
        get { return ActiveWeapon != null ? ActiveWeapon.BulletSpeed : 0f; }
    }

    public GameObject MeleeWeaponModel { get; set; }

    private void Awake()
    {
        networkAgent = GetComponent<NetworkAgent>();
        if (weapons.Count == 0)
        {
            foreach (Shooter shooter in GetComponentsInChildren<Shooter>(true))
            {
                // Inactive children count too; shooters belonging to an ability stay out of the
                // list.
                if (shooter.GetComponentInParent<AbilityActivator>(true) == null) weapons.Add(shooter);
            }
        }
        for (int i = 0; i < weapons.Count; i++)
        {
            // ShootRemote finds weapons by this index, which is their position in the list.
            weapons[i].WeaponIndex = i;
        }
    }

    private void Start()
    {
        // Skipped when a weapon was already chosen before Start, so that choice stands.
        if (activeWeaponNum < 0)
        {
            InitializePlayerWeaponManager(GetComponent<PlayerController>() != null, false);
        }
    }

    /// <summary>
    /// Leaves only the primary weapon out; an autopilot's Ai then follows the armory's choice.
    /// </summary>
    public void InitializePlayerWeaponManager(bool playerControlled, bool autoPilot)
    {
        for (int i = 0; i < weapons.Count; i++)
        {
            if (i != primaryWeaponNum) SetWeaponShown(weapons[i], false);
        }
        // Forgetting the active weapon makes WeaponChange show and activate the primary even if it
        // already was the active one.
        activeWeaponNum = -1;
        WeaponChange(primaryWeaponNum);
    }

    public void WeaponChange(int weaponNum)
    {
        // Out-of-range numbers and the current weapon are ignored.
        if (weaponNum < 0 || weaponNum >= weapons.Count || weaponNum == activeWeaponNum) return;

        if (ActiveWeapon != null)
        {
            // The old weapon stops firing before it is hidden.
            ActiveWeapon.SetFire(false);
            SetWeaponShown(ActiveWeapon, false);
        }

        activeWeaponNum = weaponNum;
        SetWeaponShown(ActiveWeapon, true);
        ActiveWeapon.ActivateWeapon();

        if (networkAgent != null)
        {
            networkAgent.ActiveVeaponNum = activeWeaponNum;
        }
        // A held trigger carries over to the new weapon.
        if (fire)
        {
            ActiveWeapon.SetFire(true);
        }
    }

    void SetWeaponShown(Shooter weapon, bool show)
    {
        // A Shooter on the manager's own object is never hidden, as that would switch the manager
        // off too.
        if (weapon.gameObject != gameObject)
        {
            weapon.gameObject.SetActive(show);
        }
    }

    public void StartFire(bool _fire)
    {
        fire = _fire;
        if (ActiveWeapon != null)
        {
            ActiveWeapon.SetFire(fire);
        }
    }

    public bool CanShoot()
    {
        return ActiveWeapon != null && ActiveWeapon.HasAmmo;
    }

    public void UpdateAmmo(int change)
    {
        if (ActiveWeapon != null)
        {
            ActiveWeapon.ChangeAmmo(change);
        }
    }

    /// <summary>
    /// Returns whether the weapon took the ammo.
    /// </summary>
    public bool RecieveAmmo(WeaponType weaponType, float amount)
    {
        int weaponNum = weaponType == WeaponType.Primary ? primaryWeaponNum : secondaryWeaponNum;
        if (weaponNum < 0 || weaponNum >= weapons.Count) return false;
        // The amount is truncated: 2.9 gives 2.
        return weapons[weaponNum].AddAmmo((int)amount);
    }

    /// <summary>
    /// Tells the network whether the character is really firing.
    /// </summary>
    public void CheckFactFireStatus()
    {
        if (networkAgent != null)
        {
            // Holding fire with no usable ammo counts as not shooting.
            networkAgent.Shooting = fire && CanShoot();
        }
    }

    /// <summary>
    /// A shot sent by the controlling client, fired by the weapon with that index.
    /// </summary>
    public void ShootRemote(int weaponIndex, Quaternion rotation, Vector3 position, int targetId)
    {
        for (int i = 0; i < weapons.Count; i++)
        {
            // Every weapon with a matching index fires; if none matches, there is no shot.
            if (weapons[i].WeaponIndex == weaponIndex)
            {
                weapons[i].Shoot(rotation, position, targetId);
            }
        }
    }
}
