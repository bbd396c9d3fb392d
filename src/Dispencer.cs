/*
 * Runs a placed dispenser for totalLifeTime seconds and then destroys it by dealing 10000
 * explosive damage to its own CharacterStats. Whenever the accumulated tick time exceeds
 * maxTickTime, it walks the shared CharacterStats.searhableCharacters list, skips anyone farther
 * than radius, and acts by type: FrostField damages enemies, Health heals teammates that are not
 * buildings, Ammo refills primary ammo for teammate players, and Wall does nothing. Team and
 * player ids come from the NetworkAgent cached in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



public class Dispencer : MonoBehaviour
{
    public DispencerType dispencerType;
    public enum DispencerType
    {
        Health,
        Ammo,
        Wall,
        FrostField
    }
    public float radius;
    public float totalLifeTime;
    
    public float maxTickTime;
    public float tickPower;
    public AudioSource tickSound;
    
    private int myTeamId;
    private int myPlayerId;

    private Transform myTransform;

    private NetworkAgent networkAgent;

    private List<SearchableCharacter> searhableCharacters;
    private SearchableCharacter searchableCharacter;
    private WeaponManager weaponManager;
    
    private bool bonusRecieved;
    

    void Start()
    {
        StartCoroutine(DispencerLifeTime());
    }
    

    /// <summary>
    /// Both timers grow by the frame time before yielding, so each check sees the time since the
    /// last reset; with maxTickTime 1 the first tick fires once a little over a second has passed.
    /// </summary>
    IEnumerator DispencerLifeTime()
    {
        float lifeTime = 0;
        float tickTime = 0;

        int affectedActors = 0;

        while (lifeTime < totalLifeTime)
        {
            lifeTime += Time.deltaTime;
            tickTime += Time.deltaTime;

            yield return null;
            

            if (dispencerType == DispencerType.Wall)
            {

            }
            else if(tickTime > maxTickTime)
            {
                // Ids are reread on every tick, so the values the NetworkAgent holds at that
                // moment are used.
                myTeamId = networkAgent.TeamId;
                myPlayerId = networkAgent.PlayerId;

                affectedActors = 0;

                for (int i = 0; i < searhableCharacters.Count; i++ )
                {
                    searchableCharacter = searhableCharacters[i];

                    //enemies
                    if (searchableCharacter.scTeamId != myTeamId) 
                    {
                        if (Vector3.Distance(searchableCharacter.scTransform.position, myTransform.position) > radius)
                            continue;

                        switch (dispencerType)
                        {
                            //deal ice damage
                            case DispencerType.FrostField:

                                //limit max affected enemies
                                if (affectedActors > 5)
                                    break;
                                //slow down enemies nearby
                                searchableCharacter.csCharacterStats.TakeDamage(Bullet.DamageType.Frost, 5, 1, Vector3.zero, Vector3.zero, tickPower, 2.5f, myPlayerId);
                                
                                // The limit is checked before this increment, so counts 0 through
                                // 5 pass and up to six enemies are slowed per tick.
                                affectedActors++;

                            	break;
                        }
                    }
                    //teammates
                    else
                    {
                        if (Vector3.Distance(searchableCharacter.scTransform.position, myTransform.position) > radius)
                            continue;

                        // Reset for each teammate so a reward only follows a bonus this teammate
                        // actually accepted.
                        bonusRecieved = false;
                        switch (dispencerType)
                        {
                            //restore health to teammates
                            case DispencerType.Health:

                                //don't restore health for buildings
                                if (searchableCharacter.searchableCharacterType == SearchableCharacter.SearchableCharacterType.Building)
                                    break;

                                bonusRecieved = searchableCharacter.csCharacterStats.TakeHealth(tickPower);

                            	break;
                            
                            //restore ammo to teammates
                            case DispencerType.Ammo:
                                
                                // Only player characters get ammo, taken from the WeaponManager on
                                // that teammate.
                                if (searchableCharacter.scIsPlayer == false)
                                    break;

                                weaponManager = searchableCharacter.GetComponent<WeaponManager>();
                                bonusRecieved = weaponManager.RecieveAmmo(WeaponManager.WeaponType.Primary, tickPower);
                            	
                                break;
                        }
                        // A 50-point reward RPC is sent for each teammate that accepted health or
                        // ammo this tick, except the dispenser's own player.
                        if (bonusRecieved == true)
                            if (myPlayerId != searchableCharacter.scPlayerId)
                                networkAgent.SendRewardRPC(50);
                    }

                    // Plays once per in-range character handled, enemies included, because
                    // out-of-range ones leave through continue before reaching here.
                    if(tickSound != null)
                        tickSound.Play();
                  }

                // Reset only after a tick, so tickTime keeps growing between ticks.
                tickTime = 0;
                }
        }
        // Player id -777 is passed as the damage source, the same value Spawner gives enemies.
        GetComponent<CharacterStats>().TakeDamage(Bullet.DamageType.Explosive, 10000, 1, transform.position, Vector3.zero, 0, 0, -777);
    }


    /// <summary>
    /// Caches the agent, transform and shared character list before Start launches the coroutine.
    /// </summary>
    void Awake()
    {
        networkAgent = GetComponent<NetworkAgent>();
        searhableCharacters = CharacterStats.searhableCharacters;
        myTransform = transform;
    }
}
