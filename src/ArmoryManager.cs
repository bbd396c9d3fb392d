/*
 * Relays a weapon choice to whatever has subscribed: SelectWeapon raises the static
 * OnSelectWeaponEvent with the weapon number and does nothing when no handler is attached.
 */
using UnityEngine;

public class ArmoryManager : MonoBehaviour
{
    public enum ItemType { Primary, Secondary, Special, PlayerModel, SuppotDrone, Material }

    public delegate void SelectWeaponEvent(int weaponNum);
    public static event SelectWeaponEvent OnSelectWeaponEvent;

    public static void SelectWeapon(int weaponNum)
    {
        if (OnSelectWeaponEvent != null)
        {
            OnSelectWeaponEvent(weaponNum);
        }
    }
}
