/*
 * Shows the frame time in milliseconds and the frames per second in the top-left corner, using a
 * smoothed average so the numbers don't flicker.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
	float deltaTime = 0.0f;
	public int Fontsize = 2;
	public Color TextColor = Color.white;

	void Update()
	{
		// This is an exponential moving average in which each frame moves the estimate 10% toward
		// the latest delta.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}

	void OnGUI()
	{
		int w = Screen.width, h = Screen.height;

		GUIStyle style = new GUIStyle();

		Rect rect = new Rect(0, 0, w, h * 2 / 30);
		style.alignment = TextAnchor.UpperLeft;
		// The font scales with screen height: at 1080 pixels with Fontsize 2, 1080 * 2 / 30 = 72.
		// All of it is integer arithmetic.
		style.fontSize = h * Fontsize / 30;
		style.normal.textColor = TextColor;
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		GUI.Label(rect, text, style);
	}
		
}
