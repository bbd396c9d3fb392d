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

    /// <summary>
    /// A HUD ability button passes its ActionsController.ActionType.
    /// </summary>
    public void PlayerActionFire(int actionType)
    {
        ActionsController actionsController = PlayerSpawner.myActivePlayer != null ? PlayerSpawner.myActivePlayer.GetComponent<ActionsController>() : null;
        if (actionsController != null)
        {
            actionsController.Fire((ActionsController.ActionType)actionType);
        }
    }
}
