/*
 * Records which drone occupies this formation slot; null means the slot is free.
 */
using UnityEngine;

public class DronePositionHelper : MonoBehaviour
{
    public Transform droneTransform;
}
