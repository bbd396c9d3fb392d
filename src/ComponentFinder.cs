/*
 * Holds references to an actor's named parts so other components can reach them through one
 * object. BattlePlatform, WeaponPlatformHorizontal, EyePoint and HealthBarPosition fall back to
 * the actor's own transform when unset; every other getter returns its field unchanged, which may
 * be null.
 */
using UnityEngine;

/// <summary>
/// Points the other components of an actor to its parts.
/// </summary>
public class ComponentFinder : MonoBehaviour
{
    public Transform battlePlatform;
    public Transform weaponPlatformHorizontal;
    public Transform weaponPlatformVertical;
    public Transform eyePoint;
    public Transform factLookAt;
    public Transform cameraPosition;
    public Transform gunSocket;
    public Transform healthBarPosition;
    public Transform healthField;
    public Transform forceField;
    public DroneFormationHelper droneFormationHelper;
    public Animator bodyAnimator;
    public PlayerAnimationControl playerAnimationControl;

    public Transform BattlePlatform() { return battlePlatform != null ? battlePlatform : transform; }
    public Transform WeaponPlatformHorizontal() { return weaponPlatformHorizontal != null ? weaponPlatformHorizontal : transform; }
    public Transform WeaponPlatformVertical() { return weaponPlatformVertical; }
    public Transform EyePoint() { return eyePoint != null ? eyePoint : transform; }
    public Transform FactLookAt() { return factLookAt; }
    public Transform CameraPosition() { return cameraPosition; }
    public Transform GunSocket() { return gunSocket; }
    public Transform HealthBarPosition() { return healthBarPosition != null ? healthBarPosition : transform; }
    public Transform HealthField() { return healthField; }
    public Transform ForceField() { return forceField; }
    public DroneFormationHelper DroneFormationHelper() { return droneFormationHelper; }
}
