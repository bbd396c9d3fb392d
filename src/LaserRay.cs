/*
 * Draws a straight beam along the local forward axis and, when maxLifeTime is positive, narrows it
 * linearly to zero before deactivating the object.
 */
using UnityEngine;
using System.Collections;

public class LaserRay : MonoBehaviour
{
    public float maxLength;
    public float maxLifeTime;
    public bool noAutoDisable = false;
    
	private LineRenderer lr;
    private float lifeTime;
	private float maxBeamPower;
	private float currentWidth;

	void Awake()
	{
        lr = GetComponent<LineRenderer>();
        // The prefab's initial width becomes the full-power width restored on each enable.
        maxBeamPower = lr == null ? 0 : lr.startWidth;
    }

    void OnEnable()
    {
        lr.SetPosition(1, new Vector3(0, 0, maxLength));
		lr.startWidth = maxBeamPower;
		lr.endWidth = maxBeamPower;
		if (maxLifeTime > 0)
        {
            StartCoroutine(LifeTime());
        }
    }
    
    IEnumerator LifeTime()
    {
        lifeTime = 0;
        while(lifeTime < maxLifeTime)
        {
            lifeTime += Time.deltaTime;
            yield return null;

            if (lr != null && lifeTime < maxLifeTime)
			{
				// Width scales with the remaining time: maxBeamPower 0.4, maxLifeTime 1 and
				// lifeTime 0.75 give 0.1; anything below 0.05 snaps to 0.
				currentWidth = (maxLifeTime - lifeTime) / maxLifeTime * maxBeamPower;
				if(currentWidth < 0.05f)
					currentWidth = 0f;
				
				lr.startWidth = currentWidth;
				lr.endWidth = currentWidth;
			}
        }
		if (!noAutoDisable)
			gameObject.SetActive(false);
    }
    
}
