using UnityEngine;
using Xunit;

public class WeaponTests : SceneTest
{
    [Fact]
    public void HitscanFireDealsDamageAtFireRateAndSpendsAmmo()
    {
        Actors.UpdateManager();
        var hit = Actors.Effect("Hit", 0.2f);
        var bullet = Actors.FastBullet("Bullet", hit);

        var shooterGo = Actors.Character("Shooter", Vector3.zero);
        var gun = Actors.Gun<ShooterBullet>(shooterGo, bullet);
        gun.damage = 10f;
        gun.fireRate = 600f;
        gun.clipSize = 30;
        gun.burstSize = 10;
        gun.maxAmmo = 100;
        var target = Actors.Spawn(Actors.Character("Target", new Vector3(0, 0, 10)), 2);
        Actors.Spawn(shooterGo, 1);

        Engine.Frame(0.02f);
        shooterGo.GetComponent<WeaponManager>().StartFire(true);
        Engine.Run(0.39f);
        shooterGo.GetComponent<WeaponManager>().StartFire(false);
        Engine.Run(0.5f);

        Assert.Equal(60f, target.currentHealth);
        Assert.Equal(26, gun.AmmoInClip);
        Assert.Equal(6, gun.AmmoInBurst);
        Assert.Equal(96, gun.Ammo);
    }
}
