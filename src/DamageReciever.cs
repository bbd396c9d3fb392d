using UnityEngine;

/// <summary>
/// Marks a collider as a hittable part of an actor and leads the damage to its CharacterStats.
/// </summary>
public class DamageReciever : MonoBehaviour
{
    private CharacterStats characterStats;
    private NetworkAgent networkAgent;

    private void Awake()
    {
        characterStats = GetComponentInParent<CharacterStats>();
        networkAgent = GetComponentInParent<NetworkAgent>();
    }

    public CharacterStats CharacterStats
    {
        get { return characterStats; }
    }

    public int ActorId
    {
        get { return networkAgent.photonView.viewID; }
    }

    public int TeamId
    {
        get { return networkAgent.TeamId; }
    }
}
