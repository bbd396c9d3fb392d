/*
 * Keeps this object turned only to the heading of the "WeaponPlatform" transform under the same
 * root, dropping its pitch and roll. The lookup runs on enable and the copy runs every LateUpdate.
 */
using UnityEngine;

public class FreezeRotation : MonoBehaviour
{
    Quaternion rotation;
    Transform weaponPlatform;

    private void OnEnable()
    {
        // The search passes true, so it includes inactive children, and it stops at the first
        // match by name.
        foreach (Transform child in transform.root.GetComponentsInChildren<Transform>(true))
        {
            if (child.name == "WeaponPlatform")
            {
                weaponPlatform = child;
                break;
            }
        }

        rotation = weaponPlatform.rotation;
    }

    void LateUpdate()
    {
        rotation = weaponPlatform.rotation;
        // Zeroing the quaternion's x and z leaves only its y and w parts, which gives the yaw-only
        // turn.
        rotation.x = 0;
        rotation.z = 0;
        transform.rotation = rotation;
    }
}
