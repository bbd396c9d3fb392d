/*
 * Lobs a projectile in an arc toward the AI's corrected target position, or toward a position and
 * rotation supplied by the caller. A locally computed aim point gets a minimum range and optional
 * horizontal scatter. The projectile's Rigidbody velocity is set so that it reaches that point
 * after timeToTarget seconds. The aim point, not the barrel pose, is what gets broadcast.
 */
using UnityEngine;

public class ShooterMortarSimple : ShooterBullet
{
    [Space(10)]
    public float timeToTarget; //prediction time

    /// <summary>
    /// Found in the parent objects on activation; it must be present before a shot is aimed
    /// locally.
    /// </summary>
    Ai ai;
    Vector3 hitPositionAim;
    Quaternion hitRotationAim;
    protected bool rpcShoot;

    Vector3 shootDirection;
    float shootDistance;

    public override void ActivateWeapon()
    {
        base.ActivateWeapon();

        if (ai == null)
        {
            ai = GetComponentInParent<Ai>();
        }
    }

    //spawning bullet and sending command to network
    public override void Shoot(Quaternion rpcBulletDir, Vector3 rpcBulletPos, int targetId)
    {
        if (myGameObject == null || !myGameObject.activeSelf) { return; }
        if (weaponManager != null && !weaponManager.CanShoot()) { return; }

        bullet = null;

        //if its rpc shoot create grenade at rpc position
        if(rpcBulletDir != Quaternion.identity || rpcBulletPos != Vector3.zero)
        {
            rpcShoot = true;
        }
        else
        {
            rpcShoot = false;
        }
        hitRotationAim = (rpcBulletDir == Quaternion.identity ? hitRotationAim : rpcBulletDir);
        hitPositionAim = (rpcBulletPos == Vector3.zero ? hitPositionAim : rpcBulletPos);


        
        if (rpcBulletPos == Vector3.zero)
        {
            //******************create !random! position to shoot to****************
            shootDirection = ai.TargetPositionCorrected - myTransform.position;
            shootDistance = shootDirection.magnitude;
            // Targets closer than 8 units are aimed 8 units away in the same direction; a target 5
            // units away is aimed at 8.
            shootDistance = (shootDistance < 8 ? 8 : shootDistance);

            //radial accuracy
            if (chaoticSpread)
            {
                // Chaotic spread adds a random x/z offset, within the spread ranges, to the aim
                // point.
                shootDirection = shootDirection.normalized * shootDistance + new Vector3(Random.Range(-spreadX, spreadX), 0, Random.Range(-spreadY, spreadY));
            }
            else
            {
                shootDirection = shootDirection.normalized * shootDistance;
            }

            hitPositionAim = myTransform.position + shootDirection;

           
            // The aim point takes the target's height, and the rotation faces it horizontally from
            // the shooter.
            hitPositionAim.y = ai.TargetPositionCorrected.y;
            Vector3 lookPos = new Vector3(myTransform.position.x, hitPositionAim.y, myTransform.position.z);
            hitRotationAim = Quaternion.LookRotation(hitPositionAim - lookPos);

        }
        else
        {
            hitPositionAim = rpcBulletPos;
            hitRotationAim = rpcBulletDir;
        }
        
       
        //******************create bullet****************
        bullet = bulletPrefab.Spawn(barrelEndTransform.position, barrelEndRotation);

        // Passes 0 instead of damageReducePattern. Next, TrajectoryCalculator sets the velocity so
        // the shell reaches hitPositionAim after timeToTarget seconds under Physics.gravity.
        bullet.GetComponent<Bullet>().SetBullet(networkAgent.PlayerIdAi, networkAgent.TeamIdAi, damage, 0, distance, targetId);

        //******************make it fly in bullet direction**************
        bullet.GetComponent<Rigidbody>().velocity = (TrajectoryCalculator.HitTargetAtTime(
            barrelEndTransform.position, hitPositionAim, Physics.gravity, timeToTarget));

        PlayShootEffect(true);

        //change ammo values for magazine-less weapons
        if (clipSize != 0) { ammoInClip--; }
        if (burstSize != 0) { ammoInBurst--; }

        if (weaponManager != null) 
        {
            weaponManager.UpdateAmmo(-bulletsConsuption);
        }

        if (localControl && playerController != null && playerController.enabled)
        {
            // Recoil is applied unscaled, without the queue-based reduction used by the bullet
            // shooter.
            playerController.VisualizeRecoil(recoilValues);
        }

        if (!constantAnimation)
        {
            PlayWeaponAnimation();
        }

        if (shootByRPC)
        {
            // Receivers get the chosen aim point and rotation, so the same landing spot is sent
            // instead of new scatter.
            rpcRotation = hitRotationAim;
            rpcCoord = hitPositionAim;
            networkAgent.SendShootRPC(specialWeapon, weaponIndex, rpcRotation, rpcCoord, targetId);
        }
    }

    protected override void DeactivateWeapon()
    {
        base.DeactivateWeapon();

        // Also stops this component's coroutines after the base deactivation.
        StopAllCoroutines();
    }
}
