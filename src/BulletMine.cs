using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class BulletMine : Bullet
{
    private float maxLifeTime = 10f;
    private float maxTimeBeforeArm = 0.5f;
    private int hittableLayerMask = 22528;

    [Space(10)]
    public Transform mineBody;
    public GameObject jumpEffect;
    public AudioSource jumpSuound;

    private Vector3 mineStartPos;
    private Vector3 mineEndPos;
    private NavMeshAgent navMeshAgent;
    private float lifeTime;
    private float timeBeforeArm;
    private float damageReduceDist;
    private Collider[] colliders;
    private bool armed;
    private int maxHits;
    private int hits;

    protected override void FindComponents()
    {
        base.FindComponents();
        this.navMeshAgent = GetComponent<NavMeshAgent>();
        this.navMeshAgent.enabled = false;
    }
    
    void OnEnable() {
        myTransform = transform;
        armed = false;
        jumpEffect.SetActive(false);
        StartCoroutine(WaitForArming());
        StartCoroutine(LifeTime());

        mineStartPos = Vector3.zero;
        mineEndPos = new Vector3(mineStartPos.x, mineStartPos.y + 1.5f, mineStartPos.z);
        mineBody.localPosition = mineStartPos;
    }

    IEnumerator WaitForArming()
    {
        timeBeforeArm = 0f;

        while (timeBeforeArm < maxTimeBeforeArm)
        {
            timeBeforeArm += Time.deltaTime;
            yield return null;
        }

        armed = true;
    }

    IEnumerator LifeTime()
    {
        lifeTime = 0f;
        yield return null;
        this.navMeshAgent.enabled = true;
        while (lifeTime < maxLifeTime) {
            lifeTime += Time.deltaTime;
            yield return null;
        }

        Explode();
    }

    IEnumerator Detonation()
    {
        armed = false;
        jumpEffect.SetActive(true);
        if (SettingsManager.enableSounds)
        {
            jumpSuound.Play();
        }

        timeBeforeArm = 0f;

        while (timeBeforeArm < maxTimeBeforeArm)
        {
            timeBeforeArm += Time.deltaTime;
            mineBody.localPosition = Vector3.Lerp(mineStartPos, mineEndPos, Mathf.Sin(Mathf.Pow(timeBeforeArm / maxTimeBeforeArm, 0.33333333f)));
            yield return null;
        }
        jumpEffect.SetActive(false);

        Explode();
    }

    void Explode()
    {
        hitEffectPrefab.Spawn(mineBody.position, mineBody.rotation);

#if UNITY_EDITOR
        Debug.DrawRay(mineBody.position, Vector3.up * 10f, Color.green, 2f);
#endif
        colliders = null;
        colliders = Physics.OverlapSphere(transform.position, explosionRadius, hittableLayerMask);
        maxHits = 5;
        hits = 0;
        for (int i = 0; i < colliders.Length; i++)
        {
            damageReduceDist = 1f - Vector3.Distance(colliders[i].transform.root.position, myTransform.position) / explosionRadius;
            damageReduceDist = Mathf.Max(0f, damageReduceDist);
            SetDamage(colliders[i], myTransform.position, myTransform.position, damageReduceDist);
            hits++;
            if (hits > maxHits)
            {
                break;
            }
        }

        DisableBullet();
    }

    protected override void DisableBullet()
    {
        base.DisableBullet();
        gameObject.Recycle();
    }

    void OnTriggerStay(Collider other)
    {
        if (!armed)
        {
            return;
        }
        this.networkAgent = other.transform.root.GetComponent<NetworkAgent>();
        if(this.networkAgent != null && this.networkAgent.TeamId != TeamId)
        {
            isHittable = true;
        }
        else
        {
            isHittable = false;
        }

        if (!isHittable)
        {
            return;
        }

        StartCoroutine(Detonation());
    }

    void OnTriggerEnter(Collider other)
    {
        if (!armed)
        {
            return;
        }
        this.networkAgent = other.transform.root.GetComponent<NetworkAgent>();
        if(this.networkAgent != null && this.networkAgent.TeamId != TeamId)
        {
            isHittable = true;
        }
        else
        {
            isHittable = false;
        }

        if (!isHittable)
        {
            return;
        }

        StartCoroutine(Detonation());
    }

    void OnDisable()
    {
        armed = false;
        StopAllCoroutines();
        this.navMeshAgent.enabled = false;
    }
}
