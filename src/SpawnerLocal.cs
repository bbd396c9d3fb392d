/*
 * Spawns copies of enemyPrefab locally, one at a time, while enabled and until startSpownResource
 * spawns are used up. Update spawns whenever no cooldown runs, then starts a cooldown of 60 /
 * spownRate seconds that also turns the spawner a further 90 degrees about its vertical axis, so
 * successive spawns face four directions in turn. Start adds a random initial delay of 0 to 5
 * seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SpawnerLocal : MonoBehaviour
{
    
    public GameObject enemyPrefab;
    public GameObject flashPrefab;

    public float spownRate = 200f;
    public int startSpownResource;

    private int spownResource;

    private Transform barrelEndTransform;
    private Transform spownPointTransform;

    private bool spowning;
    private bool cooldown;

    private float angle;
    

    // Use this for initialization
    void Start()
    {
        barrelEndTransform = transform.Find("BarrelEnd").GetComponent<Transform>();
        spownPointTransform = transform.Find("SpownPoint").GetComponent<Transform>();

        StartCoroutine(StartCooldown());
    }

    // Update is called once per frame
    void Update()
    {
        if (spowning == true && cooldown == false && spownResource > 0)
        {
            flashPrefab.Spawn(barrelEndTransform.position, barrelEndTransform.rotation);
            enemyPrefab.Spawn(spownPointTransform.position, spownPointTransform.rotation);

            angle += 90;
            spownResource -= 1;

            // Converts a per-minute rate to seconds: spownRate 200 gives a 0.3 second cooldown.
            StartCoroutine(WaitForCooldown(60 / spownRate));
        }
    }

    IEnumerator WaitForCooldown(float coolDownTime)
    {
        cooldown = true;

        // The turn comes after a spawn, so the next spawn uses the new SpownPoint orientation.
        transform.eulerAngles = new Vector3(0, angle, 0);
        
        float cooldownTimePassed = 0;
        while (cooldownTimePassed < coolDownTime)
        {
            cooldownTimePassed += Time.deltaTime;

            yield return null;
        }

        cooldown = false;
    }

    IEnumerator StartCooldown()
    {
        cooldown = true;
        float coolDownTime = Random.Range(0f, 5f);
        float cooldownTimePassed = 0;

        while (cooldownTimePassed < coolDownTime)
        {
            cooldownTimePassed += Time.deltaTime;

            yield return null;
        }
        cooldown = false;
    }

    /// <summary>
    /// OnEnable runs before Start on first activation, so Start's random delay still applies then;
    /// a later re-enable resets the resource and spawns on the next frame.
    /// </summary>
    void OnEnable()
    {
        flashPrefab.CreatePool(5);

        angle = transform.eulerAngles.y;

        StopAllCoroutines();

        spownResource = startSpownResource;
        spowning = true;
        cooldown = false;
    }
    void OnDisable()
    {
        spowning = false;
        cooldown = false;
    }
}
