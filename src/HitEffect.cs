/*
 * Drives a short-lived effect with a timer advanced by UpdateManager instead of Update: OnEnable
 * plays the optional sound, resets the timer and registers, and OnDisable unregisters. Stage 0
 * waits delayTime, then turns on the delayed object and raises the camera-shake event; stage 1
 * waits maxLifeTime and then recycles the object. Subclasses override FindComponents, Recharge and
 * ManagedUpdate.
 */
using UnityEngine;

public class HitEffect : MonoBehaviour {
	public bool randomSoundPitch = false;
	private AudioSource audioEffect;
	public GameObject psTurnOnWithDelay; 
	public float maxLifeTime = 0f;
	public float delayTime = 0f;
	private float delayPassed = 0f;
    public float cameraShakeCoeff = 0f;

    public delegate void ExplosionCameraShake(Vector3 position, float coeff);
    public static event ExplosionCameraShake OnExplosionCameraShake;

    private void Awake()
    {
        FindComponents();
    }

    public virtual void Recharge()
    {
        lifetime = 0;
        stateId = 0;
    }

    void OnEnable()
	{
        if (SettingsManager.enableSounds && audioEffect != null)
		{
			if (randomSoundPitch)
			{
				// A random pitch between 0.8 and 1.2 varies repeated plays of the same sound.
				audioEffect.pitch = Random.Range(0.8f, 1.2f);
			}
			audioEffect.Play();
		}

		if(psTurnOnWithDelay != null)
		{
			// Hidden on every enable so that, when the object is reused, it reappears only after
			// the delay has elapsed.
			psTurnOnWithDelay.SetActive (false);
		}

		lifetime = 0.0f;
        stateId = 0;
        UpdateManager.Register(this);
    }

	void OnDisable()
	{
		StopAllCoroutines();
        UpdateManager.Unregister(this);
    }

    protected virtual void FindComponents()
    {
        audioEffect = GetComponent<AudioSource>();
    }

    protected float lifetime;
    protected int stateId;

    /// <summary>
    /// Time from enable to recycle is about delayTime plus maxLifeTime, for example 0.5 + 2 = 2.5
    /// seconds; the shake event fires only if cameraShakeCoeff is positive and a handler is
    /// subscribed.
    /// </summary>
    public virtual void ManagedUpdate()
    {
        if (stateId == 0)
        {
            //waiting for time delay
            if (lifetime < delayTime)
            {
                lifetime += Time.deltaTime;
            }
            else
            {
                if (psTurnOnWithDelay != null)
                    psTurnOnWithDelay.SetActive(true);

                if (cameraShakeCoeff > 0)
                {
                    if(OnExplosionCameraShake != null)
                    {
                        OnExplosionCameraShake(transform.position, cameraShakeCoeff);
                    }
                }

                stateId = 1;
                lifetime = 0f;
            }
        }
        else if(stateId == 1)
        {
            //explosion
            if (lifetime < maxLifeTime)
            {
                lifetime += Time.deltaTime;
            }
            else
            {
                gameObject.Recycle();
            }
        }
    }
}
