using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.Effects
{
    public class ExplosionPhysicsForce : MonoBehaviour
    {
        // Does basically what AddExplosionForce function does,
        // but also takes particle size into account
        public float explosionForce = 4.0f;

        private System.Collections.IEnumerator Start()
        {
            // wait one frame because some explosions instantiate debris which should then
            // be pushed by physics force
            yield return null;

            // A ParticleSystemMultiplier must be on the same object.
            float multiplier = GetComponent<ParticleSystemMultiplier>().multiplier;
            // The multiplier scales the radius, the force and the upward lift together. For
            // example, a multiplier of 1 gives a radius of 10 and a lift of 1.
            float r = 10 * multiplier;
            var cols = Physics.OverlapSphere(transform.position, r);
            var rigidbodies = new List<Rigidbody>();
            foreach (var col in cols)
            {
                // A rigidbody with several colliders appears several times in the overlap.
                // Deduplicating pushes it only once.
                if (col.attachedRigidbody != null && !rigidbodies.Contains(col.attachedRigidbody))
                {
                    rigidbodies.Add(col.attachedRigidbody);
                }
            }
            foreach (var rb in rigidbodies)
            {
                rb.AddExplosionForce(explosionForce * multiplier, transform.position, r, 1*multiplier, ForceMode.Impulse);
            }
        }
    }
}
