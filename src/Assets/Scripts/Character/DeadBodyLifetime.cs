using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Character
{
    /// <summary>
    /// A dead body: pushed by the last hit, returned to its pool after lifeTime.
    /// </summary>
    public class DeadBodyLifetime : MonoBehaviour
    {
        public float lifeTime = 5f;

        public void Initialize(Vector3 stopForceVector)
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = stopForceVector;
            }
            StopAllCoroutines();
            StartCoroutine(LifeTimeCor());
        }

        IEnumerator LifeTimeCor()
        {
            yield return new WaitForSeconds(lifeTime);
            gameObject.Recycle();
        }
    }
}
