/*
 * Plays one randomly chosen animator action when the object starts. Awake caches the parameter
 * hashes, and Start sets ActionType and then fires the trigger.
 */
using UnityEngine;

public class RandomActionOnStart : MonoBehaviour {

	public int actionsCount = 1;
	private int actionType;
	private int actionTrigger;
	private Animator animator;

	private void Awake () {
		actionType = Animator.StringToHash ("ActionType");
		actionTrigger = Animator.StringToHash ("ActionTrigger");
		animator = GetComponent<Animator> ();
	}

	private void Start () {
		// The integer Range excludes its upper bound, so the value is 0 to actionsCount-1. With
		// the default of 1 it is always 0.
		animator.SetInteger (actionType, Random.Range (0, actionsCount));
		animator.SetTrigger (actionTrigger);
	}
}
