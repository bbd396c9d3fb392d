/*
 * Copies the target's world position each frame, after every Update has run.
 */
using UnityEngine;

public class FollowUI : MonoBehaviour {

	public Transform target;
	private Transform myTransform;

	private void Awake(){
		myTransform = transform;
	}
	void LateUpdate () {
		myTransform.position = target.position;
	}
}
