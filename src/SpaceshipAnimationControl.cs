/*
 * Tilts two platform transforms in response to changes in the ship's movement. A coroutine started
 * in OnEnable samples the roll platform's position about every 0.3 s and takes the change in
 * displacement between samples. It turns the sideways and forward parts of that change into roll
 * and pitch angles and eases both platforms toward them every frame. OnDisable stops the
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public class SpaceshipAnimationControl : MonoBehaviour {

	public Transform krengenPlatform;
	public Transform tangagePlatform;
	public float minHeight;
	public float maxHeight;
	public float maxChangeHeightTime = 1f;

	private float maxWaitTime = 0.3f;
	private float krengenSpeed;
	private float krengenSpeedDynamic;
	private float krengenSpeedDynamicLerp;
	private float tangageSpeed;
	private float tangageSpeedDynamic;
	private float tangageSpeedDynamicLerp;
	private Vector3 wpLocalRot;
	private float waitTime;
	private Vector3 myPos;
	private Vector3 myPosFrameAgo;
	private Vector3 movingSpeed;
	private Vector3 movingSpeedFrameAgo;
	private Vector3 speedDynamic;

	private void Awake () {
        // Setting myPos here keeps the first displacement from being measured from the world
        // origin.
        myPos = krengenPlatform == null ? transform.position : krengenPlatform.position;
    }

	private void Start () {
		if (ObjectFinder.GetDemoMode ()) {
			minHeight = 1.5f;
			maxHeight = 1.8f;
		}
		ChackLocalControl ();
	}

	private void OnEnable () {
		StartCoroutine (CheckKrengen ());
	}

	public void ChackLocalControl () {
	}

	private IEnumerator CheckKrengen () {
		while (true) {
			if (krengenPlatform != null) {
				if (waitTime > maxWaitTime) {
					myPosFrameAgo = myPos;
					myPos = krengenPlatform.position;
					movingSpeedFrameAgo = movingSpeed;
					movingSpeed = myPos - myPosFrameAgo;
					// This is the difference between two successive displacements. Its sideways
					// part is scaled by 100 and clamped to ±45 degrees, so 0.2 gives 20° and 0.6
					// gives 45°.
					speedDynamic = movingSpeed - movingSpeedFrameAgo;
					krengenSpeed = Vector3.Dot (-krengenPlatform.right, speedDynamic);
					krengenSpeedDynamic = Mathf.Clamp (krengenSpeed * 100f, -45f, 45f);

					if (tangagePlatform != null) {
						tangageSpeed = Vector3.Dot (tangagePlatform.forward, speedDynamic);
						tangageSpeedDynamic = Mathf.Clamp (tangageSpeed * 100f, -45f, 45f);
					}

					waitTime = 0;
				}
				waitTime += Time.deltaTime;
				// A Lerp factor of 5 times deltaTime eases the angle a little each frame instead
				// of jumping to it.
				krengenSpeedDynamicLerp = Mathf.Lerp (krengenSpeedDynamicLerp, krengenSpeedDynamic, 5f * Time.deltaTime);
				krengenPlatform.localRotation = Quaternion.Euler (0f, 0f, krengenSpeedDynamicLerp);
			}

			// The pitch target only updates when krengenPlatform exists. Without it the target
			// stays 0, and the pitch eases back to 0.
			if (tangagePlatform != null) {
				tangageSpeedDynamicLerp = Mathf.Lerp (tangageSpeedDynamicLerp, tangageSpeedDynamic, 5f * Time.deltaTime);
				tangagePlatform.localRotation = Quaternion.Euler (tangageSpeedDynamicLerp, 0, 0);
			}
			yield return null;
		}
	}

	private void OnDisable () {
		StopAllCoroutines ();
	}
}
