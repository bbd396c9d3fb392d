using UnityEngine;

/// <summary>
/// Marks a base that spawns units; its health is not scaled by the player count.
/// </summary>
public class BaseSpawner : MonoBehaviour
{
}
