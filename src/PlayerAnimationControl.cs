/*
 * Base controller that decides whether a character's animator is enabled and where its gun socket
 * sits. Subclasses override the empty weapon, recoil and action hooks. Awake finds the
 * NetworkAgent and the gun socket. SetCollMode, SetZoomMode and SetVisible then update
 * alwaysVisible, zoomMode and isVisible, and SetVisible moves the gun socket to a matching parent.
 */
using UnityEngine;

public class PlayerAnimationControl : MonoBehaviour {

	public Animator animator;
	public Transform lookAtObj;
	public float speedCoeff = 0.3f;

	public bool readyToFire = true;
	[SerializeField] protected bool isVisible;
	[SerializeField] protected bool sprint;
	[SerializeField] protected bool alwaysVisible;
	[SerializeField] protected bool zoomMode;
	[SerializeField] protected bool parkGunSocket;

	protected NetworkAgent networkAgent;
	protected NetworkTransformAgent networkTransformAgent;
	protected Animator recoilAnimator;
	protected Transform gunSocket;
	protected Transform gunSocketBaseIk;
	protected Transform gunSocketBaseNoIk;

	private void Awake () {
		FindComponents ();
	}

	protected virtual void FindComponents () {
		networkAgent = transform.GetComponentInParent<NetworkAgent> ();
		// This expects a NetworkAgent on a parent. gunSocketBaseIk remembers the socket's original
		// parent so the socket can go back there after parking.
		gunSocket = networkAgent.GetComponent<ComponentFinder> ().GunSocket ();
		if (gunSocket != null) {
			gunSocketBaseIk = gunSocket.parent;
		}
		if (ObjectFinder.GetDemoMode ()) {
			alwaysVisible = true;
		}
	}

	/// <summary>
	/// Passing false sets AlwaysAnimate and turns on alwaysVisible, so later SetVisible calls keep
	/// the animator enabled.
	/// </summary>
	public virtual void SetCollMode (bool _cull) {
		if (animator == null) {
			animator = GetComponent<Animator> ();
		}
		if (!_cull) {
			animator.cullingMode = AnimatorCullingMode.AlwaysAnimate; 
		} else {
			animator.cullingMode = AnimatorCullingMode.CullCompletely;
		}
		alwaysVisible = !_cull;
	}

	public virtual void SetZoomMode (bool _zoom) {
		zoomMode = _zoom;
		SetVisible (!_zoom);
	}

	public virtual void SetSprint (bool _sprint, bool atOnce = true) {
		sprint = _sprint;
	}

	/// <summary>
	/// Zoom takes priority over alwaysVisible. With both set, isVisible ends up false and the gun
	/// socket is parked, yet the animator stays enabled because alwaysVisible is checked again
	/// below.
	/// </summary>
	public virtual void SetVisible (bool visible) {
		if (alwaysVisible) {
			visible = true;
		}
		if (zoomMode) {
			visible = false; //move away from camera to avoid enter view to zoom lens
		}
		isVisible = visible;
		if (animator == null) {
			animator = GetComponent<Animator> ();
		}
		if (alwaysVisible) {
			animator.enabled = true;
		} else {
			animator.enabled = isVisible;
		}
		CheckGunSocketPos ();
	}

	/// <summary>
	/// Parks the socket under lookAtObj's parent when the character is hidden or zoomed, and
	/// otherwise returns it to the IK parent. If parking is needed but lookAtObj is null, nothing
	/// moves and the local pose is left as it was.
	/// </summary>
	private void CheckGunSocketPos () {
		parkGunSocket = !isVisible || zoomMode;
		if (!parkGunSocket) {
			gunSocket.SetParent (gunSocketBaseIk);
		} else {
			if (lookAtObj == null) {
				return;
			}
			gunSocketBaseNoIk = lookAtObj.parent;
			gunSocket.SetParent (gunSocketBaseNoIk);
		}
		// Zeroing the local pose snaps the socket exactly onto its new parent.
		gunSocket.localRotation = Quaternion.identity;
		gunSocket.localPosition = Vector3.zero;
	}

	public Transform LookObj
	{
		get{ return lookAtObj; }
	}

	public int MeleeAnimationId { get; set; }

	public virtual void SetWeaponPose (WeaponType weaponType, Transform leftHandPos, Vector3 rightHandOffset){
	}

	public virtual void PlayRecoilAnimation (bool play){
	}

	public virtual void MakeAction (ActionsController.ActionType _actionType, float _actionTime){
	}

    public virtual void CanselActions() {
    }

}
