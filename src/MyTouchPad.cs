using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using UnityStandardAssets.CrossPlatformInput;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class MyTouchPad : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
	public enum AxisOption
	{
		Both, // Control both
		OnlyHorizontal, // Control only horizontal
		OnlyVertical // Control only vertical
	}

	


	public string horizontalAxisName = "Horizontal"; // The name given to the horizontal axis for the cross platform input
	public string verticalAxisName = "Vertical"; // The name given to the vertical axis for the cross platform input
	public float Xsensitivity = 1.0f; // Sensitivigy of joystick in x axis
	public float Ysensitivity = 1.0f; // Sensitivigy of joystick in y axis
	public AxisOption axesToUse = AxisOption.Both; // The options for the axes that the still will use


	private Vector2 pointerDelta;
	public RectTransform fireButtonArea;
	public ButtonsListener buttonListener;
	private bool touchSupported;
	public static bool touched;
	
	private Vector3 m_StartPos;
	private Vector2 m_PreviousDelta;
	private Vector3 m_JoytickOutput;
	private bool m_UseX; // Toggle for using the x axis
	private bool m_UseY; // Toggle for using the Y axis
	private CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis; // Reference to the joystick in the cross platform input
	private CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis; // Reference to the joystick in the cross platform input
	
	private Vector2 m_PreviousTouchPos; // Stored Pointer Values from Previous Frame
	
	private Vector2 m_Center;
	private UnityEngine.UI.Image m_Image;
	private Vector2 m_PreviousMouse;
	
	private Vector2 prevAxisValue;
	private Vector2 axisValue;

	private float touchPadWidth;
	private float touchPadHeight;

	private float horizontalContolCoeff;
	private float verticalControlCoeff;

	void OnEnable()
	{
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer){
			touchSupported = true;
		}
		CreateVirtualAxes();

		// Maps half the screen width to 360 and the full height to 180. On a 1920x1080 screen a
		// 96px drag adds 18 horizontally, and a 108px drag adds 18 vertically.
		touchPadWidth = Screen.width/2f;
		touchPadHeight = Screen.height;

		horizontalContolCoeff = 360f / touchPadWidth;
		verticalControlCoeff = 180 / touchPadHeight;

		// Sends the carried value, reset to zero when the axes were created, so nothing stale is
		// output on enable.
		UpdateVirtualAxes(Vector2.zero);
	}

	void Start()
	{
		m_Image = GetComponent<UnityEngine.UI.Image>();
		m_Center = m_Image.transform.position;
	}

	public void CreateVirtualAxes()
	{
		// set axes to use	
		m_UseX = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyHorizontal);
		m_UseY = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyVertical);
		
		// create new axes based on axes to use
		if (m_UseX)
		{
			if(CrossPlatformInputManager.AxisExists(horizontalAxisName)){
				CrossPlatformInputManager.UnRegisterVirtualAxis(horizontalAxisName);
			}

			m_HorizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
			CrossPlatformInputManager.RegisterVirtualAxis(m_HorizontalVirtualAxis);
		}
		if (m_UseY)
		{
			if(CrossPlatformInputManager.AxisExists(verticalAxisName)){
				CrossPlatformInputManager.UnRegisterVirtualAxis(verticalAxisName);
			}
			m_VerticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
			CrossPlatformInputManager.RegisterVirtualAxis(m_VerticalVirtualAxis);
		}
		prevAxisValue = Vector2.zero;
	}
	
	public void OnPointerDown(PointerEventData data)
	{
		if(touchSupported){ // Pressed
			m_Center = data.position;
		}else{
			m_Center = Input.mousePosition;
		}

		// Uses data.position even though the press centre may come from the mouse, so both must
		// lie in the same screen space.
		if(RectTransformUtility.RectangleContainsScreenPoint(fireButtonArea, data.position, data.pressEventCamera)){
			buttonListener.PlayerWeaponFireAuto(true);
		}
		touched = true;
	}
	
	public void OnDrag(PointerEventData data)
	{
		pointerDelta = new Vector2(
			data.position.x - m_Center.x,
			data.position.y - m_Center.y);
		
		pointerDelta.x = pointerDelta.x * Xsensitivity * horizontalContolCoeff;
		pointerDelta.y = pointerDelta.y * Ysensitivity * verticalControlCoeff;
		
		UpdateVirtualAxes(pointerDelta);
	}

	
	void UpdateVirtualAxes(Vector2 newValue)
	{
		axisValue = prevAxisValue + newValue;

		if (m_UseX)
		{
			m_HorizontalVirtualAxis.Update(axisValue.x);
		}
		
		if (m_UseY)
		{
			m_VerticalVirtualAxis.Update(axisValue.y);
		}
	}
	
	
	public void OnPointerUp(PointerEventData data)
	{	
		// Keeps the total so the next drag continues from here instead of snapping back.
		prevAxisValue = axisValue;
		buttonListener.PlayerWeaponFireAuto(false);
		touched = false;
	}

		
}
