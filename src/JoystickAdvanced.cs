/*
 * Turns pointer presses and drags into the horizontal and vertical cross-platform axes. The stick
 * is either fixed at an anchor or appears wherever the press lands. Each axis value is the drag
 * offset divided by joystickMoveRadius, which is measured after the first layout pass. Whether the
 * stick is static is read from SettingsManager and followed through its change event.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;

public class JoystickAdvanced : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
	
	public string horizontalAxisName = "h"; // The name given to the horizontal axis for the cross platform input
	public string verticalAxisName = "v"; // The name given to the vertical axis for the cross platform input
	//axises sensitivity
	public float Xsensitivity = 1.0f; // Sensitivigy of joystick in x axis
	public float Ysensitivity = 1.0f; // Sensitivigy of joystick in y axis
	//components
	public RectTransform joystickImageTransform;
	public RectTransform joystickBorderTransform;
	public RectTransform staticJoystickPositionTr;
	public Canvas canvas;

	private Vector2 pointerDelta;
	private bool touchSupported;
	/// <summary>
	/// Static, so one flag is shared by every instance; it is set on press and cleared on release.
	/// </summary>
	public static bool touched;
	
	private Image joystickImage; 
	private GameObject joystickBorderGo;
	
	private Vector3 m_StartPos;
	
	private Vector2 joyPosV2;
	private Vector2 direction;
	private Vector3 m_JoytickOutput;
	
	private CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis; // Reference to the joystick in the cross platform input
	private CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis; // Reference to the joystick in the cross platform input
	
	private Vector2 m_PreviousTouchPos; // Stored Pointer Values from Previous Frame
	
	private Vector2 m_Center;
	private Vector2 startPos;
	private Image m_Image;
	private Vector2 m_PreviousMouse;
	
	private Vector2 prevAxisValue;
	
	private float joystickMoveRadius;
	private float touchPadHeight;

	private bool staticJoystick;
	/// <summary>
	/// In static mode, records whether the press began inside the stick's radius; drags are ignored
	/// otherwise.
	/// </summary>
	private bool correctJoystickStart;

	
	void Start()
	{
		// Decides whether presses read data.position or Input.mousePosition.
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer){
			touchSupported = true;
		}
		
		joystickImage = joystickImageTransform.GetComponent<Image>();
		joystickBorderGo = joystickBorderTransform.gameObject;

		StartCoroutine(GetRectWifth());
	}


	public IEnumerator GetRectWifth(){
		// Waiting until the end of the frame lets layout give the border its final rect.
		yield return new WaitForEndOfFrame();
		// The radius is in screen pixels: a 200-unit border on a canvas scaled 1.5 gives 200 * 1.5
		// / 2 = 150.
		joystickMoveRadius = joystickBorderTransform.rect.width* canvas.scaleFactor / 2f;
		SetStaticJoystick(SettingsManager.enableStaticJoystick);

		// Subscribed only after the first layout pass. OnDisable unsubscribes, and re-enabling
		// subscribes again.
		SettingsManager.OnStaticJoystickSettingsChange += SetStaticJoystick;
	}
	void OnEnable()
	{
		CreateVirtualAxes(); // Setup the joystick
		// The border is cached in Start, so the first enable skips this and the coroutine handles
		// it instead. Later enables refresh the static setting here.
		if(joystickBorderGo != null){
			SetStaticJoystick(SettingsManager.enableStaticJoystick);
			SettingsManager.OnStaticJoystickSettingsChange += SetStaticJoystick;
		}
	}

	public void SetStaticJoystick(bool _static){
		if(gameObject == null) return;
		staticJoystick = _static;
		if(staticJoystick){
			joystickBorderGo.SetActive(true);
			joystickImage.enabled = true;
			joystickImageTransform.position = staticJoystickPositionTr.position;
			joystickBorderTransform.position = staticJoystickPositionTr.position;
		}
		else{
			joystickBorderGo.SetActive(false);
			joystickImage.enabled = false;
		}
	}

	/// <summary>
	/// Removes any axis already registered under each name before registering a fresh one, so
	/// re-enabling replaces the axes instead of colliding with them.
	/// </summary>
	void CreateVirtualAxes()
	{
		// create new axes based on axes to use
		if(CrossPlatformInputManager.AxisExists(horizontalAxisName)){
			CrossPlatformInputManager.UnRegisterVirtualAxis(horizontalAxisName);
		}
		
		m_HorizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
		CrossPlatformInputManager.RegisterVirtualAxis(m_HorizontalVirtualAxis);
		if(CrossPlatformInputManager.AxisExists(verticalAxisName)){
			CrossPlatformInputManager.UnRegisterVirtualAxis(verticalAxisName);
		}

		m_VerticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
		CrossPlatformInputManager.RegisterVirtualAxis(m_VerticalVirtualAxis);
	}

	public void OnPointerDown(PointerEventData data)
	{
		touched = true;
		if(staticJoystick){
			m_Center = staticJoystickPositionTr.position;
			if(touchSupported) startPos = data.position;
			else startPos = Input.mousePosition;

			// A press outside the radius leaves correctJoystickStart false, so the whole gesture
			// is ignored until release.
			if((m_Center - startPos).magnitude < joystickMoveRadius){
				correctJoystickStart = true;
				joystickImageTransform.position = startPos;

				pointerDelta = new Vector2(data.position.x - m_Center.x, data.position.y - m_Center.y);
				// Normalized times magnitude equals pointerDelta, so this is the offset in radius
				// units: 75 px right with a radius of 150 gives (0.5, 0).
				direction = pointerDelta.normalized * pointerDelta.magnitude / joystickMoveRadius;

				UpdateVirtualAxes(direction);
			}
			else{
				correctJoystickStart = false;
			}
		}
		else{
			if(touchSupported){ // Pressed
				// Floating mode centres the stick and border on the press point and shows them.
				m_Center = data.position;
			}else{
				m_Center = Input.mousePosition;
			}
			joystickImage.enabled = true;
			joystickBorderGo.SetActive(true);
			joystickImageTransform.position = m_Center;
			joystickBorderTransform.position = m_Center;

		}
	}
	
	public void OnDrag(PointerEventData data)
	{
		
		if(staticJoystick && !correctJoystickStart){
			return;
		}

		pointerDelta = new Vector2(
			data.position.x - m_Center.x,
			data.position.y - m_Center.y);
	
		// Axes are sent before the knob is clamped, so a drag 300 px out on a 150 px radius gives
		// an axis of 2 while the knob stops at the rim.
		direction = pointerDelta.normalized * pointerDelta.magnitude / joystickMoveRadius;
	
		UpdateVirtualAxes(direction);

		if(pointerDelta.magnitude > joystickMoveRadius) pointerDelta = pointerDelta.normalized * joystickMoveRadius;

		joyPosV2 = m_Center + pointerDelta;
		joystickImageTransform.position = new Vector3(joyPosV2.x, joyPosV2.y, 0);
	}

	
	void UpdateVirtualAxes(Vector2 newValue)
	{
		m_HorizontalVirtualAxis.Update(newValue.x);
		m_VerticalVirtualAxis.Update(newValue.y);
	}

	public void OnPointerUp(PointerEventData data)
	{
		// Releasing zeros both axes; a static stick recentres its knob and a floating one hides.
		m_HorizontalVirtualAxis.Update(0);
		m_VerticalVirtualAxis.Update(0);
		touched = false;
		correctJoystickStart = false;
		if(!staticJoystick){
			joystickImage.enabled = false;
			joystickBorderGo.SetActive(false);
		}
		else{
			joystickImageTransform.position = staticJoystickPositionTr.position;
		}
	}

	void OnDisable()
	{
		// Hides the visuals and clears the press gate whatever the mode. The next enable or
		// settings change restores the static layout.
		joystickImage.enabled = false;
		joystickBorderGo.SetActive(false);
		correctJoystickStart = false;
		if(!staticJoystick){
			joystickImage.enabled = false;
			joystickBorderGo.SetActive(false);
		}
		SettingsManager.OnStaticJoystickSettingsChange -= SetStaticJoystick;
	}
}
