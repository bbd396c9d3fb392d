/*
 * Scrolls the track material's texture sideways at a rate set through Speed, using a coroutine
 * started in Start.
 */
using UnityEngine;
using System.Collections;

public class TankTrackControl : MonoBehaviour {

	public Renderer rend;
	public float speedCoeff = -1;
	private Material mat;
	private float speed;
	private float textureOffset;
	private float textureOffsetNext;
	private float startVolume;

	private void Start () {
		// Reading .material gives this renderer its own material instance, so other objects
		// sharing the material do not scroll.
		mat = rend.material;
		StartCoroutine (RotateTracksCor ());
	}

	public float Speed {
		set{ speed = value; }
		get{ return speed; }
	}

	private IEnumerator RotateTracksCor () {
		while (true) {
			if (speed != 0) {
				if (textureOffset < -1000f) {
					textureOffset += 1000f;
				}
				// Lerping toward offset plus speed times coeff by deltaTime moves the offset by
				// speed times coeff times deltaTime. With speed 2, coeff -1 and dt 0.02, that is
				// -0.04 per frame. The offset is only wrapped on the negative side.
				textureOffsetNext = textureOffset + speed * speedCoeff;
				textureOffset = Mathf.Lerp (textureOffset, textureOffsetNext, Time.deltaTime);
				mat.mainTextureOffset = new Vector2 (textureOffset, 0f);
			}
			yield return null;
		}
	}
}
