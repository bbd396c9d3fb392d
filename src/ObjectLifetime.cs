using UnityEngine;

/// <summary>
/// Returns a pooled object to its pool maxLifeTime seconds after it is spawned.
/// </summary>
public class ObjectLifetime : MonoBehaviour
{
    public float maxLifeTime = 1f;

    protected float lifetime;

    void OnEnable()
    {
        lifetime = 0f;
        UpdateManager.Register(this);
    }

    void OnDisable()
    {
        UpdateManager.Unregister(this);
    }

    public void ManagedUpdate()
    {
        lifetime += Time.deltaTime;
        if (lifetime >= maxLifeTime)
        {
            gameObject.Recycle();
        }
    }
}
