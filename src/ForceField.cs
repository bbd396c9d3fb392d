using UnityEngine;

/// <summary>
/// A shield around an actor: it absorbs hits until its power is spent, then goes down until it is
/// recharged.
/// </summary>
public class ForceField : MonoBehaviour
{
    public float maxPower = 100f;

    private float power;
    private NetworkAgent networkAgent;

    private void Awake()
    {
        networkAgent = GetComponentInParent<NetworkAgent>();
        power = maxPower;
    }

    public int ActorId
    {
        get { return GetInstanceID(); }
    }

    public int TeamId
    {
        get { return networkAgent.TeamId; }
    }

    public float Power
    {
        get { return power; }
    }

    public void TakeHit(float damage)
    {
        power -= damage;
        if (power <= 0f)
        {
            power = 0f;
            gameObject.SetActive(false);
        }
    }

    public void RechargeForceField()
    {
        power = maxPower;
        gameObject.SetActive(true);
    }
}
