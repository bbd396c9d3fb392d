using UnityEngine;

/// <summary>
/// Passes the HUD buttons to the local player's character.
/// </summary>
public class ButtonsListener : MonoBehaviour
{
    public void PlayerWeaponFireAuto(bool fire)
    {
        WeaponManager weaponManager = PlayerSpawner.myActivePlayer != null ? PlayerSpawner.myActivePlayer.GetComponent<WeaponManager>() : null;
        if (weaponManager != null)
        {
            weaponManager.StartFire(fire);
        }
    }
}
