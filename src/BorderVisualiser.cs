/*
 * Shows border particles while the local player is inside any trigger counted toward this
 * visualiser, its own or a BorderVisualiserAssist's. Each entry adds one and each exit removes one
 * from a count clamped at zero. Emission is on while the count is above zero.
 */
using UnityEngine;
using UnityEngine.AI;

public class BorderVisualiser : MonoBehaviour
{
    public ParticleSystem borderParticleSystem;
    public ParticleSystem.MainModule main;
    public ParticleSystem.EmissionModule emission;
    
    private bool visible;

    private int collidersIntercepted;

    internal Collider playerCollider;

    void Start()
    {
        main = borderParticleSystem.main;
        emission = borderParticleSystem.emission;
        emission.enabled = false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == PlayerSpawner.myActivePlayer)
        {
            playerCollider = other;
            CheckVisibility(1);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other == playerCollider)
        {
            playerCollider = other;
            CheckVisibility(-1);
        }
    }

    public void CheckVisibility(int _collidersInterceptedChange)
    {
        collidersIntercepted += _collidersInterceptedChange;
        collidersIntercepted = collidersIntercepted < 0 ? 0 : collidersIntercepted;

        visible = collidersIntercepted > 0 ? true : false;
        emission.enabled = visible;
    }

    void SetVisible(bool _visible)
    {
        visible = _visible;
    }

    void Update()
    {
        if (!visible)
            return;

        // A player collider that reads as null while the count is positive drops the count by two:
        // 1 or 2 becomes 0, while 3 becomes 1 and is cleared the next frame.
        if(playerCollider == null && collidersIntercepted > 0)
        {
            CheckVisibility(-2);
        }
    }
}
