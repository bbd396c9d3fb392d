using UnityEngine;

/// <summary>
/// The music sources, which travel with the camera.
/// </summary>
public class MusicManager : MonoBehaviour
{
}
