/*
 * Melee ability that mounts its weapon model, hidden, on the player's gun socket and fires every
 * child Shooter at once. Initialize gives each Shooter an index unique to this action type.
 * ShootRemote matches that index to replay one shooter's shot with a given rotation and position.
 * Initialize must run before Fire or ShootRemote, since it fills the shooter list.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbilityActivatorMelee : AbilityActivator
{
    [Space(10)]
    public float damage;
    public int meleeAnimationId;
    public Transform meleeWeaponModel;

    private Transform gunSocket;
    private Shooter shooter;

    private List<Shooter> shooters = new List<Shooter>();

    public override void Fire()
    {
        base.Fire();

        if (cooldown)
            return;

        for (int i = 0; i < shooters.Count; i++)
        {
            shooters[i].Shoot(Quaternion.identity, Vector3.zero);
        }
        regenCor = StartCoroutine(RegenCor(0));
    }

    public override void ShootRemote(int _weaponIndex, Quaternion _rot, Vector3 _pos)
    {
        for (int i = 0; i < shooters.Count; i++)
        {
            shooter = shooters[i];

            if (shooter.WeaponIndex == _weaponIndex)
            {
                shooter.Shoot(_rot, _pos);
            }
        }
    }

    protected void SetBullet()
    {
    }

    public override void Initialize(ActionsController.ActionType _actionType, bool _demoMode)
    {
        base.Initialize(_actionType, _demoMode);

        // Each action type gets its own block of indices: for action type value 2, shooters get
        // 200, 201, 202 in child order.
        int idStarter = ((int)_actionType) * 100;
    

        var compFind = playerController.GetComponent<ComponentFinder>();
        var weaponManager = playerController.GetComponent<WeaponManager>();
        gunSocket = compFind.GunSocket();

        // Zeroing local rotation and position makes the model sit exactly at the socket.
        meleeWeaponModel.SetParent(gunSocket);
        meleeWeaponModel.localRotation = Quaternion.identity;
        meleeWeaponModel.localPosition = Vector3.zero;
        weaponManager.MeleeWeaponModel = meleeWeaponModel.gameObject;
        meleeWeaponModel.gameObject.SetActive(false);

        compFind.playerAnimationControl.MeleeAnimationId = meleeAnimationId;

        // Passing true also collects Shooters on inactive children.
        Shooter[] childShooters = transform.GetComponentsInChildren<Shooter>(true);
        Shooter childShooter = null;
        for (int i = 0; i < childShooters.Length; i++)
        {
            childShooter = childShooters[i];
            shooters.Add(childShooter);

            childShooter.WeaponIndex = idStarter + i;
            childShooter.specialWeapon = true;
            childShooter.damage = damage;
        }
	
        SetBullet();
    }

}
