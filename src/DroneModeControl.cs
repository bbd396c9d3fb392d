using UnityEngine;

/// <summary>
/// Whether the local player's drones guard the player or hunt.
/// </summary>
public class DroneModeControl : MonoBehaviour
{
    public static bool DefenceMode;
}
