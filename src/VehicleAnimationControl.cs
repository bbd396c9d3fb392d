/*
 * Turns a two-part turret toward lookAtObj. The horizontal part yaws within its own plane and the
 * vertical part pitches, both at rotationSpeed degrees per second. The coroutine waits one frame
 * before it starts following.
 */
using UnityEngine;
using System.Collections;

public class VehicleAnimationControl : PlayerAnimationControl {

	public Transform towerHorizontal;
	public Transform towerVertical;
	public float rotationSpeed = 3f;

	private Vector3 targetPos;
	private Vector3 v3;
	private float distanceToPlane;
	private Vector3 planePoint;
	private Quaternion qWPhorizontal;
	private Quaternion qWPVertical;
	private Quaternion qWPVerticalStart;

	private void OnEnable () {
		qWPVerticalStart = towerVertical.localRotation;
		StartCoroutine (FollowTargetCor ());
	}

	private IEnumerator FollowTargetCor () {
		yield return null;
		while (true) {
			if (lookAtObj != null) {
				targetPos = lookAtObj.position;

				// This is the target's signed height above the horizontal part's plane.
				// Subtracting it projects the target onto that plane, so the yaw ignores height.
				distanceToPlane = Vector3.Dot (towerHorizontal.up, targetPos - towerHorizontal.position);
				planePoint = targetPos - towerHorizontal.up * distanceToPlane;

				qWPhorizontal = Quaternion.LookRotation (planePoint - towerHorizontal.position, towerHorizontal.up);

				// The local vector (0, height, flat distance) gives the pitch. A height of 10 at a
				// distance of 10 gives 45°, which still passes the limit when the start rotation
				// is identity. Beyond 45° from the start rotation, the vertical part keeps its
				// last angle.
				v3 = new Vector3 (0, distanceToPlane, (planePoint - towerVertical.position).magnitude);
				qWPVertical = Quaternion.LookRotation (v3);

				towerHorizontal.rotation = Quaternion.RotateTowards (towerHorizontal.rotation, qWPhorizontal, 
					rotationSpeed * Time.deltaTime);

					if (Quaternion.Angle(qWPVerticalStart, qWPVertical) <= 45f) {
						towerVertical.localRotation = Quaternion.RotateTowards (towerVertical.localRotation, qWPVertical, 
							rotationSpeed * Time.deltaTime);
					}
			}	
			yield return null;
		}
	}
}
