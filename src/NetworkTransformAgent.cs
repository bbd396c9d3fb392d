using UnityEngine;

/// <summary>
/// Keeps a networked transform in step with its owner.
/// </summary>
public class NetworkTransformAgent : MonoBehaviour
{
}
