/*
 * Launches drones. On the locally controlled copy, each shot spawns the drone prefab at the barrel
 * through the network agent and broadcasts the shot, with no spread or queue logic. The effect,
 * activation and deactivation methods are replaced with simpler versions that do not call the base
 * class.
 */
using UnityEngine;

public class ShooterDrone : Shooter
{
    [Space(10)]
    public GameObject bulletPrefab;

    public override void CreatePool ()
    {
        if(slave)
        {
            return;
        }
    }

    //spawning bullet and sending command to network
    public override void Shoot(Quaternion rpcBulletDir, Vector3 rpcBulletPos, int targetId)
    {

        // Only the locally controlled copy spawns; remote copies return here.
        if (myGameObject == null || !myGameObject.activeSelf || !localControl) { return; }

        if(weaponManager != null && !weaponManager.CanShoot()) { return; }

        // For team id -777 the shot is dropped once more than 24 searchable characters of that
        // team exist; with 25 present, no further drone is launched.
        if (networkAgent.TeamId == -777)
        {
            int teamCount = SearchableCharacter.CountSearchableCharacters(networkAgent.TeamId, false);
            if (teamCount > 24) { return; }
        }

        networkAgent.ClientSpawn(bulletPrefab.name, false, barrelEndTransform.position, barrelEndTransform.rotation);
        // The RPC carries the barrel's actual rotation and position, with target id -1.
        networkAgent.SendShootRPC(specialWeapon, weaponIndex, barrelEndTransform.rotation, barrelEndTransform.position, -1);

        PlayShootEffect(true);

        //change ammo values for magazine-less weapons
        if (clipSize != 0) { ammoInClip--; }

        if (weaponManager != null)
        {
            weaponManager.UpdateAmmo(-bulletsConsuption);
        }

        if(weaponAnimator != null)
        {
            weaponAnimator.SetInteger(animationIndexId, recoilAnimIndex);
            weaponAnimator.SetTrigger(animationRecoilTriggerId);
        }
    }

    /// <summary>
    /// Restarts the muzzle particles by disabling and re-enabling them, and plays the gun sound
    /// only when sounds are enabled in settings.
    /// </summary>
    protected override void PlayShootEffect(bool play)
    {
        //in shooting bullet weapons there is separate logic

        if (shootParticles != null)
        {
            shootParticles.SetActive(false);
            shootParticles.SetActive(true);
        }

        if ((gunAudio != null) && SettingsManager.enableSounds)
        {
            gunAudio.Play();
        }
    }

    public override void ActivateWeapon()
    {
        // Clears running coroutines and the shooting flags without calling the base activation.
        StopAllCoroutines();
        FindNetworkAgent();

        shooting = false;
        halfCdDone = false;

        if (weaponAnimator != null)
        {
            // Animation speed grows more slowly than fire rate: 600 shots per minute gives 10 to
            // the power 0.7, about 5.0.
            weaponAnimator.SetFloat(animationSpeedId, Mathf.Pow( fireRate / 60f, 0.7f));
            weaponAnimator.SetInteger(animationIndexId, recoilAnimIndex);
        }
    }

    protected override void FindComponents()
    {
        base.FindComponents();

        if (bulletPrefab != null)
        {
            try
            {
                bulletSpeed = bulletPrefab.GetComponent<Bullet>().bulletSpeed;
                // The same speed estimate as the bullet shooter, without the check for a networked
                // prefab.
                if (bulletSpeed > 20) { bulletSpeed = 90; }//not enough time to search or make bullet projection
            }
            catch
            {
                //it's not a bullet. bullet travel so fast that flytime will nearly 0
                bulletSpeed = 999;
            }
        }
        else
        {
            bulletSpeed = 999;
        }
    }

    /// <summary>
    /// Does not call the base deactivation; it only hides the particles and light.
    /// </summary>
    protected override void DeactivateWeapon()
    {
        //disable shooting effects
        if (shootParticles != null) { shootParticles.SetActive(false); }
        if (shootLight != null) { shootLight.enabled = false; }
    }
}
