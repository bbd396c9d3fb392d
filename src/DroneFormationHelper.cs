/*
 * Hands out formation slots, taken from child DronePositionHelper objects, to drones on request.
 * The slot list is read once on enable.
 */
using UnityEngine;

public class DroneFormationHelper : MonoBehaviour
{
	private DronePositionHelper[] dronePositionHelpers;
    private int dpsCount;

    void OnEnable()
    {
        dronePositionHelpers = GetComponentsInChildren<DronePositionHelper>();
        dpsCount = dronePositionHelpers.Length;
    }
    
    /// <summary>
    /// Returns the slot already held by this drone, or else the first free slot in child order,
    /// clearing any later duplicate. Example: with slots [A, empty, B], drone B gets slot 1 and
    /// slot 2 is freed. Returns null when every slot belongs to other drones.
    /// </summary>
    public Transform getFormationPosition(Transform droneTransform)
    {
        for (int i = 0; i < dpsCount; i++)
        {
            if (dronePositionHelpers[i].droneTransform == droneTransform)
            {
                return dronePositionHelpers[i].transform;
            }
            else if (dronePositionHelpers[i].droneTransform == null)
            {
                dronePositionHelpers[i].droneTransform = droneTransform;
                if (i+1 < dpsCount)
                    for (int ii = i+1; ii < dpsCount; ii++)
                    {
                        if (dronePositionHelpers[ii].droneTransform == droneTransform)
                            dronePositionHelpers[ii].droneTransform = null;
                    }
                return dronePositionHelpers[i].transform;
            }
        }
        return null;
    }
}
