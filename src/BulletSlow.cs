using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A round that flies through the scene and explodes on contact with an enemy layer. With
/// destroyWithDelay it hides and stops emitting at once but returns to the pool only after
/// destroyDelay, so its trail can fade.
/// </summary>
public class BulletSlow : Bullet
{
    public LayerMask layerMaskEnemy;
    public bool destroyWithDelay;
    public float destroyDelay = 1f;

    protected Collider myCollider;
    protected Renderer myRenderer;
    protected ParticleSystem myParticleSystem;
    protected ParticleSystem.EmissionModule emission;

    protected bool start;
    protected bool collided;
    protected float travelledDistance;
    protected Vector3 relativePos;
    protected List<SearchableCharacter> searchableCharacters;

    protected override void FindComponents()
    {
        base.FindComponents();
        myCollider = GetComponent<Collider>();
        myRenderer = GetComponentInChildren<Renderer>();
        myParticleSystem = GetComponentInChildren<ParticleSystem>();
        if (myParticleSystem != null)
        {
            emission = myParticleSystem.emission;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (start && !collided) ProcessCollision(other);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (start && !collided) ProcessCollision(collision.collider);
    }

    protected virtual void ProcessCollision(Collider other)
    {
    }

    protected override void DisableBullet()
    {
        if (!destroyWithDelay)
        {
            base.DisableBullet();
            return;
        }

        start = false;
        if (myRenderer != null) myRenderer.enabled = false;
        if (myCollider != null) myCollider.enabled = false;
        if (myParticleSystem != null) emission.enabled = false;
        StartCoroutine(RecycleWithDelay());
    }

    IEnumerator RecycleWithDelay()
    {
        yield return new WaitForSeconds(destroyDelay);
        base.DisableBullet();
    }
}
