/*
 * Shortens a laser sight line to whatever it hits ahead, checking four times a second instead of
 * every frame; the loop is not started in demo mode and stops when the object is disabled.
 */
using UnityEngine;
using System.Collections;

public class LaserSightScript : MonoBehaviour
{
    private LineRenderer lr;
    public float maxLength;
    private RaycastHit hit;
    private Transform myTransform;
    private WaitForSeconds laserSightWait = new WaitForSeconds(0.25f);
    private int layerMask = 23297;

    void Awake()
    {
        lr = GetComponent<LineRenderer>();
        myTransform = GetComponent<Transform>();
    }

    void OnEnable()
    {
        if(!ObjectFinder.GetDemoMode())
            StartCoroutine(LaserSightCooldown());
    }
    
    IEnumerator LaserSightCooldown()
    {
        while (true)
        {
            if (Physics.Raycast(myTransform.position, myTransform.forward, out hit, maxLength, layerMask))
            {
                if (hit.collider)
                {
                    // Hits within one unit of maxLength draw the full length: with maxLength 50, a
                    // hit at 30 draws 30 but a hit at 49.5 draws 50.
                    if (hit.distance + 1f < maxLength)
                    {
                        lr.SetPosition(1, new Vector3(0, 0, hit.distance));
                    }
                    else
                    {
                        lr.SetPosition(1, new Vector3(0, 0, maxLength));
                    }
                }
            }
            else
            {
                lr.SetPosition(1, new Vector3(0, 0, maxLength));
            }
            

            yield return laserSightWait;
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }
}
