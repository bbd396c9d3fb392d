/*
 * Shows the vehicle button while the local active player is inside this trigger and hides it when
 * the player leaves. Only the client that controls the vehicle reacts.
 */
using UnityEngine;

public class ControlChangeSphere : MonoBehaviour {

    private NetworkAgent networkAgent;
    private NetworkAgent otherNetworkAgent;
    VehicleButton vehicleButton;

    void Awake ()
    {
        networkAgent = transform.root.GetComponent<NetworkAgent>();
        vehicleButton = ObjectFinder.GetVehicleButton();
    }

    void OnTriggerEnter(Collider other)
    {
        ActivateButton(true, other);
    }

    void OnTriggerExit(Collider other)
    {
        ActivateButton(false, other);
    }

    void ActivateButton(bool activate, Collider targetCol)
    {
        // Colliders without a NetworkAgent, and players other than PlayerSpawner.myActivePlayer,
        // are ignored.
        if (!networkAgent.LocalControl) return;
        otherNetworkAgent = targetCol.GetComponent<NetworkAgent>();
        if (!otherNetworkAgent) return;

        if (targetCol.gameObject == PlayerSpawner.myActivePlayer)
        {
            if (activate)
            {
                vehicleButton.ActivateVehicleButton(networkAgent.gameObject);
            }
            else
            {
                vehicleButton.DeactivateVehicleButton();
            }
        }
    }
}
