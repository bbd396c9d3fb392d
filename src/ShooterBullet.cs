/*
 * Fires one or more projectiles per shot from a barrel. Bullets come from a pool, or through the
 * network agent when the prefab carries a NetworkAgentBullet. Shoot applies an optional start
 * delay on the locally controlled copy, then calls SpawnBullet. SpawnBullet builds each bullet's
 * rotation from the spread and gives the bullet its damage data, then updates ammo, recoil and
 * animation once, and finally sends an RPC describing the shot. A caller that passes a
 * non-identity rotation or a non-zero position overrides the barrel values that would otherwise be
 * computed locally.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Bullet launching script that works with external pool manager
/// and also supports network play logic
/// </summary>
public class ShooterBullet : Shooter
{
    [Space(10)]
    public GameObject bulletPrefab;
    /// <summary>
    /// Last bullet spawned; reset to null at the start of each SpawnBullet call.
    /// </summary>
    protected GameObject bullet;
    public int bulletsAtOnce;
    public int maxBulletsOnScene;
    /// <summary>
    /// Set in FindComponents when the prefab carries a NetworkAgentBullet; then only the locally
    /// controlled copy creates bullets, through the network agent.
    /// </summary>
    protected bool networkedBullet;

    //network operations buffer
    protected Quaternion rpcRotation;
    /// <summary>
    /// Values last sent with SendShootRPC.
    /// </summary>
    protected Vector3 rpcCoord;

    /// <summary>
    /// Chaotic mode draws random angles in [-spreadX, spreadX] and [-spreadY, spreadY]; even mode
    /// uses spreadY as the full width of the fan.
    /// </summary>
    public float spreadX = 3;
    public float spreadY = 3;
    public bool chaoticSpread = true;

    /// <summary>
    /// Pools the bullet and shell prefabs before use; a slave weapon skips pooling.
    /// </summary>
    public override void CreatePool()
    {
        if (slave)
        {
            return;
        }

        if (bulletPrefab != null)
        {
            bulletPrefab.CreatePool();
        }

        if (shellPrefab != null)
        {
            shellPrefab.CreatePool();
        }
    }

    /// <summary>
    /// Swaps the bullet prefab at runtime and pools the new one so later Spawn calls can use it.
    /// </summary>
    public void SetBulletPrefab(GameObject _newPrefab)
    {
        bulletPrefab = _newPrefab;

        if(bulletPrefab != null)
        {
            bulletPrefab.CreatePool();
        }
    }

    //spawning bullet and sending command to network
    public override void Shoot(Quaternion _rpcBulletDir, Vector3 _rpcBulletPos, int _targetId)
    {
        // An inactive weapon, or a weapon manager that refuses the shot, cancels it before any
        // delay starts.
        if (myGameObject == null || !myGameObject.activeSelf) { return; }

        if(weaponManager != null && !weaponManager.CanShoot()) { return; }

        // Only the locally controlled copy waits shootDelayTime; remote copies spawn at once.
        if (shootDelayTime == 0 || !localControl)
        {
            SpawnBullet(_rpcBulletDir, _rpcBulletPos, _targetId);
        }
        else
        {
            shootDelayCoroutine = StartCoroutine(ShootDelayCor(_rpcBulletDir, _rpcBulletPos, _targetId));
        }
    }

    /// <summary>
    /// Adds up Time.deltaTime frame by frame until it reaches shootDelayTime, then spawns; a 0.1 s
    /// delay at 60 fps takes about six frames.
    /// </summary>
    private IEnumerator ShootDelayCor(Quaternion _rpcBulletDir, Vector3 _rpcBulletPos, int _targetId)
    {
        float delayTime = 0;
        while (delayTime < shootDelayTime)
        {
            yield return null;
            delayTime += Time.deltaTime;
        }

        SpawnBullet(_rpcBulletDir, _rpcBulletPos, _targetId);
    }

    private void SpawnBullet(Quaternion _rpcBulletDir, Vector3 _rpcBulletPos, int _targetId)
    {
        bullet = null;
        bulletNum = 0;
        // One pass per bullet; bulletNum also serves as the bullet's index in the even fan.
        while (bulletNum < bulletsAtOnce)
        {
            //create rotation
            if (chaoticSpread)
            {
                if (shootByRPC) //one-to-many players
                {
                    barrelEndRotation = Quaternion.Euler(Random.Range(-spreadX, spreadX) * accuracyCoeff, Random.Range(-spreadY, spreadY) * accuracyCoeff, 0);
                }
                else //offline
                {
                    // Offline spread widens as bulletInQueue grows relative to maxBulletInQueue;
                    // with shootByRPC it is scaled by accuracyCoeff instead.
                    barrelEndRotation = Quaternion.Euler(Random.Range(-spreadX, spreadX) * (1 + bulletInQueue / maxBulletInQueue), Random.Range(-spreadY, spreadY) * (1 + bulletInQueue / maxBulletInQueue), 0);
                }

                if (bulletsAtOnce > 1)
                {
                    // Only multi-bullet shots advance bulletInQueue, and it is capped at
                    // maxBulletInQueue.
                    bulletInQueue = (bulletInQueue >= maxBulletInQueue ? maxBulletInQueue : bulletInQueue + 1);
                }
            }
            else
            {
                // Even fan across spreadY, centred on the barrel. For example, 3 bullets with
                // spreadY 30 give -15, 0 and 15 degrees; a single bullet flies straight.
                barrelEndRotation = Quaternion.Euler(0, bulletsAtOnce > 1 ? spreadY * (bulletNum * 1f / (bulletsAtOnce * 1f - 1) - 0.5f) : 0f, 0);
            }

            // An identity rotation and a zero position mean no value was supplied, so the spread
            // is combined with the barrel's current rotation and the barrel position is used;
            // supplied values are used as given, with no spread added.
            barrelEndRotation = (_rpcBulletDir == Quaternion.identity ? barrelEndRotation * barrelEndTransform.rotation : _rpcBulletDir);
            barrelEndPosition = (_rpcBulletPos == Vector3.zero ? barrelEndTransform.position : _rpcBulletPos);

            if (networkedBullet)
            {
                //sending command to all clients spawn prefabs
                if (localControl)
                {
                    // Non-local copies skip this, so networked bullets are created only by the
                    // controlling client's ClientSpawn call.
                    bullet = networkAgent.ClientSpawn(bulletPrefab.name, false, barrelEndPosition, barrelEndRotation);
                    bullet.GetComponent<Bullet>().SetBullet(networkAgent.PlayerIdAi, networkAgent.TeamIdAi, damage, damageReducePattern, distance, _targetId);
                }
            }
            else
            {
                //spawn bullet
                bullet = bulletPrefab.Spawn(barrelEndPosition, barrelEndRotation);
                // Pooled local spawn; the Bullet receives the owner, team, damage and range data
                // and the target id.
                bullet.GetComponent<Bullet>().SetBullet(networkAgent.PlayerIdAi, networkAgent.TeamIdAi, damage, damageReducePattern, distance, _targetId);  
            }
            
            bulletNum++;
        }

        // Effects, ammo, recoil and animation run once per shot, not once per bullet.
        PlayShootEffect(true);

        //change ammo values for magazine-less weapons
        if (clipSize != 0) { ammoInClip--; }
        if (burstSize != 0) { ammoInBurst--; }

        if(weaponManager != null)
        {
            // The weapon manager is charged bulletsConsuption per shot, whatever the value of
            // bulletsAtOnce.
            weaponManager.UpdateAmmo(-bulletsConsuption);
        }

        if (localControl && playerController != null && playerController.enabled)
        {
            if (!shootByRPC)
            {
                // Early shots kick less: with bulletInQueue at 0 the recoil is halved, and at 2 or
                // more it is used unchanged.
                if (bulletInQueue < 2)
                {
                    recoilValuesCorrected = recoilValues / (2 - bulletInQueue);
                }
                else
                {
                    recoilValuesCorrected = recoilValues;
                }
            }
            else
            {
                recoilValuesCorrected = recoilValues;
            }

            playerController.VisualizeRecoil(recoilValuesCorrected);
        }

        if (!constantAnimation)
        {
            PlayWeaponAnimation();
        }

        if (shootByRPC)
        {
            // Identity is sent for multi-bullet shots or while rpcSendRotation is off, so receivers
            // build the rotation from their own barrel and spread.
            rpcRotation = (!rpcSendRotation || bulletsAtOnce > 1 ? Quaternion.identity : barrelEndRotation);
            // The position is sent only when rpcSendPosition is set; zero means the receiver uses
            // its own barrel position, the same check SpawnBullet makes.
            rpcCoord = (rpcSendPosition ? barrelEndTransform.position : Vector3.zero);
            networkAgent.SendShootRPC(specialWeapon, weaponIndex, rpcRotation, rpcCoord, _targetId);
        }
    }

    /// <summary>
    /// Estimates bulletSpeed from the prefab's Bullet, storing any speed above 20 as 90. If the
    /// prefab has no Bullet component, the access on the null GetComponent result throws, and the
    /// catch sets 999 so that flight time counts as near zero.
    /// </summary>
    protected override void FindComponents()
    {
        base.FindComponents();

        if (bulletPrefab != null)
        {
            try
            {
                bulletSpeed = bulletPrefab.GetComponent<Bullet>().bulletSpeed;
                if (bulletSpeed > 20) { bulletSpeed = 90; }//not enough time to search or make bullet projection
                if(bulletPrefab.GetComponent<NetworkAgentBullet>() != null) { networkedBullet = true; }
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
    /// Hides the muzzle particles and light after the base deactivation.
    /// </summary>
    protected override void DeactivateWeapon()
    {
        base.DeactivateWeapon();

        //disable shooting effects
        if (shootParticles != null) { shootParticles.SetActive(false); }
        if (shootLight != null) { shootLight.enabled = false; }
    }
}
