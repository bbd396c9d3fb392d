/*
 * Gives a drone a fixed lifetime: each enable starts a countdown that drains the optional
 * indicator from full to empty over totalLifeTime and then deals 10000 ballistic damage to its own
 * CharacterStats.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DroneSelfDestrucor : MonoBehaviour
{

    public Image indicator;

    private float lifeTime;
    private CharacterStats cs;
    public float totalLifeTime = 5f;

    void OnEnable()
    {
        cs = GetComponent<CharacterStats>();
        StartCoroutine(Lifetime());
    }
    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator Lifetime()
    {
        lifeTime = 0;

        if (indicator != null)
        {
            indicator.fillAmount = 1;
        }

        while (lifeTime < totalLifeTime)
        {
            if (indicator != null)
            {
                // Fill is the remaining fraction; with totalLifeTime 5 and 2 seconds passed it
                // shows 0.6.
                indicator.fillAmount = (totalLifeTime - lifeTime) / totalLifeTime;
            }

            lifeTime += Time.deltaTime;
            yield return null;
        }
        cs.TakeDamage(Bullet.DamageType.Ballistic, 10000, 1, cs.transform.position, Vector3.zero, 0, 0, -777);
    }
}
