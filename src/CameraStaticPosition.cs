/*
 * Marks a scene object as a camera spot of one kind, with DefaultCenter as the only kind.
 */
using UnityEngine;

public class CameraStaticPosition : MonoBehaviour
{
    public enum CameraPosType
    {
        DefaultCenter
    }

    public CameraPosType cameraPosType;
}
