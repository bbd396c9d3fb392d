using UnityEngine;

/// <summary>
/// Whether the local player's drones guard the player or hunt.
/// </summary>
public class DroneModeControl : MonoBehaviour
{
    public static bool DefenceMode;

    /// <summary>
    /// Called by the HUD toggle; Ai.SetDroneMode leaves out every unit the local player doesn't own.
    /// </summary>
    public void SetDefenceMode(bool defenceMode)
    {
        DefenceMode = defenceMode;
        foreach (Ai ai in FindObjectsOfType<Ai>())
        {
            if (ai.GetComponent<PlayerController>() == null) ai.SetDroneMode(defenceMode);
        }
    }
}
