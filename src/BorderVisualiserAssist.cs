/*
 * Extra trigger volume for a BorderVisualiser: the local player's entry adds one to its count and
 * sets its playerCollider, and leaving removes one.
 */
using UnityEngine;

public class BorderVisualiserAssist : MonoBehaviour
{
    public BorderVisualiser borderVisualiser;

    private Collider playerCollider;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == PlayerSpawner.myActivePlayer)
        {
            playerCollider = other;
            borderVisualiser.playerCollider = other;
            borderVisualiser.CheckVisibility(1);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other == playerCollider)
        {
            borderVisualiser.CheckVisibility(-1);
        }
    }
}
