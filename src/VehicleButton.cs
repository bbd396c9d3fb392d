using UnityEngine;

/// <summary>
/// The HUD button that takes the player into the vehicle it is shown for.
/// </summary>
public class VehicleButton : MonoBehaviour
{
    private GameObject vehicle;

    public GameObject Vehicle
    {
        get { return vehicle; }
    }

    public void ActivateVehicleButton(GameObject _vehicle)
    {
        vehicle = _vehicle;
        gameObject.SetActive(true);
    }

    public void DeactivateVehicleButton()
    {
        vehicle = null;
        gameObject.SetActive(false);
    }
}
