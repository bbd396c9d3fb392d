using UnityEngine;

/// <summary>
/// A spent shell: thrown out sideways when spawned, returned to its pool after maxLifeTime.
/// </summary>
public class ShellLifetime : ObjectLifetime
{
    public Vector3 ejectVelocity = new Vector3(2f, 2f, 0f);

    void OnEnable()
    {
        lifetime = 0f;
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.velocity = transform.rotation * ejectVelocity;
        }
        UpdateManager.Register(this);
    }

    void OnDisable()
    {
        UpdateManager.Unregister(this);
    }
}
