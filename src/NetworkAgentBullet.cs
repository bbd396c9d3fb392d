using UnityEngine;

/// <summary>
/// Marks a bullet that is spawned over the network instead of from the local pool.
/// </summary>
public class NetworkAgentBullet : MonoBehaviour
{
}
