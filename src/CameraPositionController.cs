/*
 * Moves the camera locally between a default offset, a forward zoom and a first-person spot,
 * easing each change over zoomMaxTime seconds. SetAutoZoom eases the default position through
 * DefaultPosCor. SetControlZoom moves the camera through ZoomCor, or snaps it and moves the parent
 * base when entering or leaving mode 2. Both coroutines read the shared targets every frame, so a
 * call made mid-transition redirects the running coroutine instead of starting a second one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraPositionController : MonoBehaviour {
	public Transform lookTarget;
	private float zoomMaxTime = 1;

	public bool ConrolZoomed{
		get{return controlZoomed;}
	}

	public bool AutoZoomed{
		get{return autoZoomed;}
	}

	private float zoomTime;
	private float defaultPosChangeTime;
	private bool controlZoomed;
	private bool autoZoomed;
	private bool zoomCorRunning;
	private bool defaultCorRunning;
	private Vector3 initialPositiion;
	private Vector3 targetPosition;
	private Vector3 cameraBaseFpsModePos;
	private Vector3 cameraBaseTpsModePos;
	private Vector3 defaultPosition;
	private Vector3 targetDefaultPosition;
	private Vector3 lookTargetPos;
	private Vector3 tempPos;

	private float targetPositionOffset;
	private float currentOffset;

	private float lastAutoZoomVal;
	private float lastZoomVal;

	private Coroutine zoomCor;
	private Coroutine defaultPosCor;

	private Transform myTransform;
	private Transform baseTransform;
	private PlayerController playerController;

	private void Awake(){
		myTransform = transform;
		baseTransform = myTransform.parent;

		// The starting local position is what an auto zoom of 0 and StopCamPosController return
		// to.
		initialPositiion = myTransform.localPosition;
		defaultPosition = initialPositiion;

		cameraBaseFpsModePos = Vector3.zero;
		// The third-person base uses the parent's scene offset, while first-person mode puts the
		// base at its parent's origin.
		cameraBaseTpsModePos = baseTransform.localPosition;

		playerController = GetComponentInParent<PlayerController>();

	}
	public void StopCamPosController(){
		zoomCorRunning = false;
		defaultCorRunning = false;
		// Clearing lastAutoZoomVal lets the next SetAutoZoom call run even if it repeats the value
		// that was in effect before the stop.
		lastAutoZoomVal = 0;

		defaultPosition = initialPositiion;
		myTransform.localPosition = initialPositiion;

		StopAllCoroutines();
	}

	public void SetAutoZoom(float  _autoZoomValue){
		if(lastAutoZoomVal == _autoZoomValue) return;
		lastAutoZoomVal = _autoZoomValue;

		if(_autoZoomValue == 0){
			autoZoomed = false;
		}
		else{
			autoZoomed = true;
		}
		
		targetPositionOffset = _autoZoomValue;
		
		if(autoZoomed){
			targetDefaultPosition = new Vector3(0,0,_autoZoomValue);
		}
		else{
			targetDefaultPosition = initialPositiion;
		}
		
		// Resetting the timer restarts the running ease toward the new targetDefaultPosition,
		// which the coroutine re-reads each frame.
		if(defaultCorRunning){
			defaultPosChangeTime = 0;
		}
		else{
			defaultPosCor = StartCoroutine(DefaultPosCor());
		}
	}


	public void SetControlZoom(int _zoomValue)
	{
		if(lastZoomVal == _zoomValue) return;
		
		if(_zoomValue >0){
			controlZoomed = true;
		}
		else{
			controlZoomed = false;
		}
		
		targetPositionOffset = 1f;

		tempPos = lookTarget.GetChild(0).position;

		switch (_zoomValue){
			case 1 :
				targetPosition = new Vector3(0,0,targetPositionOffset);
				baseTransform.localPosition = cameraBaseTpsModePos;
				playerController.LookAtPosition(tempPos, baseTransform.position);
				break;
			case 0 :
				targetPosition = defaultPosition;
				baseTransform.localPosition = cameraBaseTpsModePos;
				playerController.LookAtPosition(tempPos, baseTransform.position);
				break;
			case 2 :
				targetPosition = new Vector3(0f,0.15f,0.2f);
				baseTransform.localPosition = cameraBaseFpsModePos;
				playerController.LookAtPosition(tempPos - targetPosition , baseTransform.position);
				break;
			default : break;
		}

		// Entering or leaving mode 2 also moves the base, so the camera snaps instead of easing
		// and any running zoom is halted.
		bool modeChanged = lastZoomVal == 2 || _zoomValue == 2;

		if(modeChanged){
			myTransform.localPosition = targetPosition;
			if (zoomCorRunning && zoomCor != null) {
				StopCoroutine(zoomCor);
				zoomCorRunning = false;
			}
		}
		else if (zoomCorRunning){
			zoomTime = 0;
		}
		else{
			zoomCor = StartCoroutine(ZoomCor());
		}

		lastZoomVal = _zoomValue;
	}
		
	
	protected IEnumerator ZoomCor(){
		zoomCorRunning = true;
		zoomTime = 0;
		
		while (zoomTime < zoomMaxTime){
			zoomTime += Time.deltaTime;
			
			targetPosition = controlZoomed ? new Vector3(0,0,targetPositionOffset) : defaultPosition;
			
			// Slerp's t grows from 0 to 1 over zoomMaxTime. With zoomMaxTime 1 and about 0.016 s
			// per frame, that takes roughly 60 frames and ends exactly on the target because t
			// clamps at 1.
			myTransform.localPosition = Vector3.Slerp(myTransform.localPosition, targetPosition, zoomTime / zoomMaxTime);
			
			yield return null;
		}
		zoomCorRunning = false;
	}

	protected IEnumerator DefaultPosCor(){
		defaultCorRunning = true;
		defaultPosChangeTime = 0;
		
		while (defaultPosChangeTime < zoomMaxTime){
			defaultPosChangeTime += Time.deltaTime;
			
			defaultPosition = Vector3.Slerp(defaultPosition, targetDefaultPosition, defaultPosChangeTime / zoomMaxTime);
			
			// While control zoomed, the default keeps easing but only ZoomCor moves the camera.
			if(!controlZoomed) myTransform.localPosition = defaultPosition;
			
			yield return null;
		}
		defaultCorRunning = false;
	}

	void OnDisable(){
		if(zoomCor != null || defaultPosCor != null) StopAllCoroutines();
		// Coroutines stopped here never reach their closing lines, so the flags are cleared by
		// hand.
		zoomCorRunning = defaultCorRunning = false;
	}
}
