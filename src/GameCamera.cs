/*
 * Drives the single game camera, which other code reaches through static wrappers that forward to
 * a lazily found instance. LateUpdate picks one mode per frame: it does nothing while the death
 * effect runs, then snaps to a follow target with the shake offset added, else eases toward a
 * fixed position, else turns toward a look-at target. Explosion, hit and bullet events feed
 * CameraShake, which scales shake force by distance and runs a short decaying jitter in
 * offsetShake. The death effect lifts the camera and holds it until SetFollowTarget is called
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    private static GameCamera _instance;


    [SerializeField]
    private CameraStaticPosition[] cameraStaticPositions;

    private CameraStaticPosition cameraStaticPosition;

	protected float multiplier;
	protected float startY;
	protected Transform followTarget;
	protected Transform lookAtTarget;
    protected Transform positionTarget;
    protected Transform targetTemp;
    protected Transform startPosTransform;
    protected float elapsedTime;

    protected bool findPlayerCorRunning;

    protected Vector3 newPos;
    private CameraPositionController cameraPosController;

    protected Vector3 offsetShake = Vector3.zero;

    private Coroutine deathEffectCor;

    protected Vector3 camPoint;

    protected bool isShaking;
    protected bool deathEffectCorRunning;

    protected float shakeForce;
    /// <summary>
    /// With maxShakeDistance this sets a linear falloff: full force at the epicenter and none at 25
    /// units or more.
    /// </summary>
    protected float maxShakeForce = 100f;

    protected float shakeTime = 0.12f;

    protected int shakeCount;

    protected int myOwnerId;

    protected float shakeElapsedTime;

    protected float shakeDistance;
    protected float maxShakeDistance = 25f;

    protected Transform myTransform;

    private Collider col;

    private GameObject JoystickLook;

    private Camera myCamera;

    private void Awake()
    {
        FindComponents();
    }

    void OnEnable()
    {
        offsetShake = Vector3.zero;
        // offsetShake is cleared here because OnDisable can stop a shake coroutine partway
        // through, leaving a nonzero offset.
        SubscribeEvents(true);
    }
	
	void LateUpdate()
	{
        if (deathEffectCorRunning)
        {
            return;
        }

		if (followTarget != null)
		{
            // Follow mode copies the target's pose exactly each frame, plus the current shake
            // offset.
            newPos = followTarget.position + offsetShake;

            myTransform.rotation = followTarget.rotation;
            myTransform.position = newPos;            

			return;
		}

		if (positionTarget != null)
		{
            // The position eases at 10 times deltaTime and the rotation at 5 times, so the camera
            // glides over several frames to a static spot.
            myTransform.position = Vector3.Slerp(myTransform.position, positionTarget.position, Time.deltaTime * 10f);
            myTransform.rotation = Quaternion.Slerp(myTransform.rotation, positionTarget.rotation, Time.deltaTime * 5);

			return;
		}

		if (lookAtTarget != null) 
		{
			transform.rotation = Quaternion.Slerp(myTransform.rotation, Quaternion.LookRotation(lookAtTarget.position - myTransform.position), Time.deltaTime * 50);
		}
	}

    public void SetPositionInstance(Transform _positionTarget)
    {
        positionTarget = _positionTarget;
    }

    /// <summary>
    /// Takes the first static position with the requested type and hands it to the static
    /// SetPosition, which stores it as positionTarget. It has an effect only while followTarget is
    /// null.
    /// </summary>
    public void SetPositionInstance(CameraStaticPosition.CameraPosType _cameraPosType)
    {
        for (int i = 0; i < cameraStaticPositions.Length; i++)
        {
            cameraStaticPosition = cameraStaticPositions[i];

            if (cameraStaticPosition.cameraPosType == _cameraPosType)
            {
                if (cameraStaticPosition != null)
                {
                    SetPosition(cameraStaticPosition.transform);
                }

                break;
            }
        }
    }

    public void SetLookAtInstance(Transform _lookAtTarget)
    {
		lookAtTarget = _lookAtTarget;
    }

    public void SetZoomValueInstance(WeaponMod.SightType _sightType)
    {
        switch (_sightType)
        {
            case WeaponMod.SightType.None:
                myCamera.fieldOfView = 60;
                break;
            case WeaponMod.SightType.Holo:
                myCamera.fieldOfView = 60;
                break;
            case WeaponMod.SightType.Acog:
                myCamera.fieldOfView = 60;
                break;
            case WeaponMod.SightType.Sniper5x:
                // Only the 5x sniper sight narrows the view. Every other sight keeps the default
                // 60-degree field of view.
                myCamera.fieldOfView = 20;
                break;

            default:
                myCamera.fieldOfView = 60;
                break;
        }
    }

    public void SetFollowTargetInstance(Transform _followTarget, int _ownerId)
	{
        followTarget = _followTarget;
        myOwnerId = _ownerId;

        SetCameraTarget(_followTarget);

        // A new follow target ends the death effect, which otherwise waits forever and keeps
        // LateUpdate from moving the camera.
        if (deathEffectCorRunning)
        {
            StopCoroutine(deathEffectCor);
            deathEffectCorRunning = false;
        }
    }

    private void SetCameraTarget(Transform targetPlayerTransform)
    {
        if (cameraPosController)
        {
            cameraPosController.StopCamPosController();
        }

        // If the player has a dedicated camera-position transform, the camera follows that
        // transform instead of the player root, and its CameraPositionController is kept so it can
        // be stopped on the next target change.
        ComponentFinder compFinder = targetPlayerTransform.GetComponent<ComponentFinder>();
        if (compFinder.CameraPosition() != null)
        {
            followTarget = compFinder.CameraPosition();

            cameraPosController = followTarget.GetComponent<CameraPositionController>();
        }
    }

    private void ShowDeathEffectInstance(Vector3 lastPos)
    {
        deathEffectCor = StartCoroutine(DeathEffectCor(lastPos));
    }

    /// <summary>
    /// The camera rises 5 units over 5 seconds while turning to face the death position. The second
    /// loop then holds the coroutine open so deathEffectCorRunning stays true until
    /// SetFollowTargetInstance or OnDisable clears it.
    /// </summary>
    IEnumerator DeathEffectCor(Vector3 deathPos)
    {
        deathEffectCorRunning = true;
        Vector3 startPos = myTransform.position;
        Vector3 endPos = new Vector3(startPos.x, startPos.y + 5f, startPos.z);

        float maxEffectTime = 5f;
        float effectTime = 0;

        while (effectTime < maxEffectTime)
        {
            myTransform.position = Vector3.Lerp(startPos, endPos, effectTime / maxEffectTime);
            transform.rotation = Quaternion.Slerp(myTransform.rotation, Quaternion.LookRotation(deathPos - myTransform.position), Time.deltaTime * 50);

            effectTime += Time.deltaTime;

            yield return null;	
        }

        while (true)
        {
            //wait until respawn
            yield return null;
        }
    }
	    
	private bool PointIsVisibleInstance(Vector3 _point)
    {
		// A point counts as visible only if it is within 40 units, not behind the camera (its dot
		// product with forward is zero or more), and inside the viewport with a 0.1 margin on each
		// side.
		if (Vector3.Distance(_point, myTransform.position) > 40f)
		{
			return false;
		}

		if (Vector3.Dot(myTransform.forward, _point - myTransform.position) < 0)
		{
			return false;
		}

		camPoint = myCamera.WorldToViewportPoint(_point);

		if (camPoint.x < 1.1f && camPoint.x > -0.1f
		    && camPoint.y < 1.1f && camPoint.y > -0.1f && camPoint.z > -0.1f)
		{
			return true;
		}

		return false;
	}

    public static void SetPosition(Transform _positionTarget)
    {
        instance.SetPositionInstance(_positionTarget);
    }

    public static void SetPosition(CameraStaticPosition.CameraPosType _cameraPosType)
    {
        instance.SetPositionInstance(_cameraPosType);
    }

    public static void SetLookAt(Transform _lookAtTarget)
    {
		instance.SetLookAtInstance(_lookAtTarget);
    }

    public static void SetFollowTarget(Transform _followTarget, int _ownerId)
	{
        instance.SetFollowTargetInstance(_followTarget, _ownerId);
    }

    public static void ShowDeathEffect(Vector3 lastPos)
    {
        instance.ShowDeathEffectInstance(lastPos);
    }

	public static bool PointIsVisible(Vector3 _point)
	{
		return instance.PointIsVisibleInstance(_point);
	}

    private void CameraShake(Vector3 shakeEpicenter, float shakePowerCoeff)
    {
        if (followTarget == null)
        {
            return;
        }

        shakeDistance = (shakeEpicenter - followTarget.transform.position).magnitude;
        // For example, a blast 10 units away gives 100 * (1 - 10 / 25) = 60, which is then
        // multiplied by the event's coefficient.
        shakeForce = shakeDistance > maxShakeDistance ? 0f : maxShakeForce * (1 - shakeDistance / maxShakeDistance);
        shakeForce = shakeForce * shakePowerCoeff;

        CameraShake(shakeForce);
    }

    private void CameraShake(float shakeForce)
    {
        StartCoroutine(CameraShakeCour(shakeForce * 0.25f));
    }

    IEnumerator CameraShakeCour(float shakeForceCalculated)
    {
        // Only one shake runs at a time. A shake requested during another starts a coroutine that
        // ends at once.
        if (!isShaking)
        {
            isShaking = true;

            // Continuing the example, 60 * 0.25 = 15 gives 15 / 10 = 1 shake, which clamps to 4.
            // The loop then runs i = 1 to 3, holding offsets of 15/75, 15/150 and 15/225 for 0.12
            // seconds each.
            shakeCount = (int)(shakeForceCalculated / 10);
            shakeCount = Mathf.Clamp(shakeCount, 4, 8);

            for (int i = 1; i < shakeCount; i++)
            {
                shakeElapsedTime = 0;
                offsetShake = Random.onUnitSphere * (shakeForceCalculated / (75 * i));

                while (shakeElapsedTime < shakeTime)
                {
                    shakeElapsedTime += Time.deltaTime;
                    yield return null;
                }
            }

            offsetShake = Vector3.zero;
            isShaking = false;
        }
    }

    private void FindComponents()
    {
        myTransform = GetComponent<Transform>();

        GameObject cameraStaticPositionsContainer = GameObject.Find("CameraPositions");
        cameraStaticPositions = cameraStaticPositionsContainer.GetComponentsInChildren<CameraStaticPosition>();

        // This goes through the static instance property. If no instance is cached yet, the
        // property looks one up and runs FindComponents on it.
        SetPosition(CameraStaticPosition.CameraPosType.DefaultCenter);

        myCamera = GetComponent<Camera>();

        //set music manager to camera
        MusicManager musicManager = ObjectFinder.MusicManager;
        if(musicManager != null)
        {
            Transform musicManagerTransform = musicManager.transform;

            // Parenting the music manager at zero offset makes the audio source move with the
            // camera.
            musicManagerTransform.SetParent(transform);
            musicManagerTransform.localPosition = Vector3.zero;
        }
    }

    public static GameCamera instance
    {
        get
        {
            // The first access finds the scene's GameCamera and runs FindComponents, so the static
            // wrappers work even before Awake.
            if (_instance == null)
            {
                _instance = (GameCamera)GameObject.FindObjectOfType(typeof(GameCamera));
                _instance.FindComponents();
            }
            return _instance;
        }
    }

    private void SubscribeEvents(bool subscribe)
    {
        if (subscribe)
        {
            HitEffect.OnExplosionCameraShake += CameraShake;
            CharacterStats.OnHitCameraShake += CameraShake;
            Bullet.OnCameraShake += CameraShake;
        }
        else
        {
            HitEffect.OnExplosionCameraShake -= CameraShake;
            CharacterStats.OnHitCameraShake -= CameraShake;
            Bullet.OnCameraShake -= CameraShake;
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        SubscribeEvents(false);

        deathEffectCorRunning = false;
        isShaking = false;
    }

    public static void SetZoomValue(WeaponMod.SightType _sightType)
    {
        // Unlike the other wrappers, this one does nothing until an instance has been cached,
        // rather than looking one up.
        if (_instance != null)
        {
            _instance.SetZoomValueInstance(_sightType);
        }
    }

}
