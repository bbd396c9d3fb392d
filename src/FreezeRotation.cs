using UnityEngine;

public class FreezeRotation : MonoBehaviour
{
    Quaternion rotation;
    Transform weaponPlatform;

    private void OnEnable()
    {
        // This searches the whole root hierarchy, including inactive objects. The first
        // "WeaponPlatform" is used and must exist.
        Transform[] array = transform.root.GetComponentsInChildren<Transform>(true);
        foreach (Transform item in array)
        {
            if (item.name == "WeaponPlatform")
            {
                weaponPlatform = item;
                break;
            }
        }

        rotation = weaponPlatform.rotation;
    }

    /// <summary>
    /// LateUpdate runs after the platform has been rotated this frame.
    /// </summary>
    void LateUpdate()
    {
        rotation = weaponPlatform.rotation;
        // Dropping x and z keeps only the yaw, so the object turns with the platform but stays
        // upright.
        rotation.x = 0;
        rotation.z = 0;
        transform.rotation = rotation;
    }
}
