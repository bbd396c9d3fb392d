using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using UnityStandardAssets.CrossPlatformInput;

namespace UnityStandardAssets.CrossPlatformInput
{
	/// <summary>
	/// A fixed-base stick whose knob stays within MovementRange pixels of its start position and
	/// writes a -1..1 value per axis.
	/// </summary>
	public class Joystick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
	{
		
		public enum AxisOption
		{
			Both, // Control both
			OnlyHorizontal, // Control only horizontal
			OnlyVertical // Control only vertical
		}


		public int MovementRange = 100;
		public AxisOption axesToUse = AxisOption.Both; // The options for the axes that the still will use
		public string horizontalAxisName = "Horizontal"; // The name given to the horizontal axis for the cross platform input
		public string verticalAxisName = "Vertical"; // The name given to the vertical axis for the cross platform input

		Transform myTransform;
		bool touchSupported;
		Vector3 m_StartPos;
		bool m_UseX; // Toggle for using the x axis
		bool m_UseY; // Toggle for using the Y axis

		CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis; // Reference to the joystick in the cross platform input
		CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis; // Reference to the joystick in the cross platform input

		Vector3 fingerPosition;
		float dist;
		float distTest;
		Vector3 dirVector;
		int deltaInt;

		public Vector3 JoyPosition
		{
			get { 
				return new Vector3(-delta.x, 0 , delta.y);
			}
		}
		Vector3 delta;
		Touch[] taps;

		/// <summary>
		/// The start position is read again in Start, once the layout has placed the object.
		/// </summary>
		void Awake(){
			myTransform = GetComponent<Transform>();
			m_StartPos = myTransform.position;
		}

		void OnEnable()
		{
			if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer){
				touchSupported = true;
			}

		}

		void Start()
		{
			m_StartPos = myTransform.position; // Stores the default position of the joystick
			CreateVirtualAxes(); // Setup the joystick
		}

		void UpdateVirtualAxes(Vector3 value)
		{
			// The offset is divided by MovementRange, so at range 100 a knob 50px right of the
			// start gives a horizontal value of 0.5.
			delta = m_StartPos - value;
			// Only y is negated here. x is negated when it is sent to the axis, so both axes end
			// up positive to the right and up.
			delta.y = -delta.y;
			delta /= MovementRange;
			if (m_UseX)
			{
				m_HorizontalVirtualAxis.Update(-delta.x);
			}

			if (m_UseY)
			{
				m_VerticalVirtualAxis.Update(delta.y);
			}
		}

		void CreateVirtualAxes()
		{
			// set axes to use
			m_UseX = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyHorizontal);
			m_UseY = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyVertical);

			// create new axes based on axes to use
			if (m_UseX)
			{
				m_HorizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
				CrossPlatformInputManager.RegisterVirtualAxis(m_HorizontalVirtualAxis);
			}
			if (m_UseY)
			{
				m_VerticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
				CrossPlatformInputManager.RegisterVirtualAxis(m_VerticalVirtualAxis);
			}
		}


		public void OnDrag(PointerEventData data)
		{
			Vector3 newPos = Vector3.zero;

			if (m_UseX)
			{
				deltaInt = (int)(data.position.x - m_StartPos.x);
				deltaInt = Mathf.Clamp(deltaInt, - MovementRange, MovementRange);
				newPos.x = deltaInt;
			}

			if (m_UseY)
			{
				deltaInt = (int)(data.position.y- m_StartPos.y);
				deltaInt = Mathf.Clamp(deltaInt, -MovementRange, MovementRange);
				newPos.y = deltaInt;
			}

			fingerPosition = new Vector3(data.position.x, data.position.y, 0);
			// Past the range, the knob is pinned to the circle edge along the finger direction, so
			// a diagonal drag is not clamped per axis into a square corner.
			dist = Vector3.Distance(m_StartPos, fingerPosition);

			if(dist > MovementRange){
				dirVector = fingerPosition - m_StartPos;
				dirVector.Normalize();
				newPos = dirVector * MovementRange + m_StartPos;
			}
			else{
				newPos = m_StartPos + newPos;
			}

			myTransform.position = new Vector3(newPos.x, newPos.y, newPos.z);
			UpdateVirtualAxes(myTransform.position);
		}

		

		/// <summary>
		/// True only strictly inside the range radius. Taps on the rim or beyond are ignored.
		/// </summary>
		bool InRistrictedArea(Vector3 tapPos){
			distTest = Vector3.Distance(m_StartPos, tapPos);
			if(distTest < MovementRange){
				return true;
			}
			return false;
		}

		public void OnPointerDown(PointerEventData data)
		{
			if(touchSupported){
				taps = Input.touches;
				if(taps.Length > 0){
					// Uses the newest touch, on the assumption that it is the one that caused this
					// event when several fingers are down.
					Touch newestTap = taps[taps.Length - 1];
					if(InRistrictedArea(new Vector3(newestTap.position.x, newestTap.position.y, 0))){
						if(newestTap.phase == TouchPhase.Began || newestTap.phase == TouchPhase.Moved){
							Vector3 delta = new Vector3 ( newestTap.position.x- m_StartPos.x, newestTap.position.y - m_StartPos.y );
							myTransform.position = Vector3.ClampMagnitude(delta, MovementRange) + m_StartPos;
							UpdateVirtualAxes(myTransform.position);
						}
						if(newestTap.phase == TouchPhase.Ended){
							myTransform.position = m_StartPos;
							UpdateVirtualAxes(m_StartPos);
						}
					}
				}
			}
			else{
				if(Input.GetMouseButtonDown(0)){
					Vector2 pos = Input.mousePosition;
					if(InRistrictedArea(pos)){
						Vector3 delta = new Vector3 ( pos.x - m_StartPos.x, pos.y - m_StartPos.y );
						myTransform.position = Vector3.ClampMagnitude(delta, MovementRange) + m_StartPos;
						UpdateVirtualAxes(myTransform.position);
					}
				}
				if(Input.GetMouseButtonUp(0)){
					myTransform.position = m_StartPos;
					UpdateVirtualAxes(m_StartPos);
				}
			}
		}


		public void OnPointerUp(PointerEventData data)
		{
			myTransform.position = m_StartPos;
			UpdateVirtualAxes(m_StartPos);
		}

			

		
		/// <summary>
		/// Removes the axes registered in Start. Re-enabling the object does not register them
		/// again.
		/// </summary>
		void OnDisable()
		{
			// remove the joysticks from the cross platform input
			if (m_UseX)
			{
				m_HorizontalVirtualAxis.Remove();
			}
			if (m_UseY)
			{
				m_VerticalVirtualAxis.Remove();
			}
		}
	}
}
