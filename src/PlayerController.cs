using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// Moves the local player with the movement stick's axes and turns it with the touch pad's look
/// axes, which hold the total look angles.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public float moveSpeed = 5f;
    public float maxPitch = 60f;
    public float recoilReturnSpeed = 5f;
    public string moveHorizontalAxis = "h";
    public string moveVerticalAxis = "v";
    public string lookHorizontalAxis = "Horizontal";
    public string lookVerticalAxis = "Vertical";

    private Transform myTransform;
    private Transform weaponPlatform;
    private float speedCoeff = 1f;
    private float yawOffset;
    private float pitchOffset;
    private Vector2 recoil;

    private void Awake()
    {
        myTransform = transform;
        yawOffset = myTransform.eulerAngles.y - CrossPlatformInputManager.GetAxis(lookHorizontalAxis);
        ComponentFinder cf = GetComponent<ComponentFinder>();
        if (cf != null) weaponPlatform = cf.WeaponPlatformHorizontal();
    }

    private void Update()
    {
        Vector3 move = new Vector3(CrossPlatformInputManager.GetAxis(moveHorizontalAxis), 0f, CrossPlatformInputManager.GetAxis(moveVerticalAxis));
        move = Vector3.ClampMagnitude(move, 1f);

        float yaw = CrossPlatformInputManager.GetAxis(lookHorizontalAxis) + yawOffset + recoil.y;
        float pitch = Mathf.Clamp(pitchOffset - CrossPlatformInputManager.GetAxis(lookVerticalAxis) - recoil.x, -maxPitch, maxPitch);

        myTransform.rotation = Quaternion.Euler(0f, yaw, 0f);
        if (weaponPlatform != null && weaponPlatform != myTransform)
        {
            weaponPlatform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        }
        myTransform.position += myTransform.rotation * move * moveSpeed * speedCoeff * Time.deltaTime;

        recoil = Vector2.Lerp(recoil, Vector2.zero, recoilReturnSpeed * Time.deltaTime);
    }

    /// <summary>
    /// 1 is full speed; a frozen player gets less.
    /// </summary>
    public void SetSpeedEffect(float _speedCoeff)
    {
        speedCoeff = _speedCoeff;
    }

    /// <summary>
    /// Kicks the aim up by recoil.x and sideways by up to recoil.y; it settles back over time.
    /// </summary>
    public void VisualizeRecoil(Vector3 recoilValues)
    {
        recoil.x += recoilValues.x;
        recoil.y += Random.Range(-recoilValues.y, recoilValues.y);
    }

    /// <summary>
    /// Turns the aim so that it points from basePosition at position.
    /// </summary>
    public void LookAtPosition(Vector3 position, Vector3 basePosition)
    {
        Vector3 direction = position - basePosition;
        float flat = new Vector2(direction.x, direction.z).magnitude;
        yawOffset = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg - CrossPlatformInputManager.GetAxis(lookHorizontalAxis);
        pitchOffset = -Mathf.Atan2(direction.y, flat) * Mathf.Rad2Deg + CrossPlatformInputManager.GetAxis(lookVerticalAxis);
        recoil = Vector2.zero;
    }
}
