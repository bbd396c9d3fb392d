/*
 * Tracks the health of one networked actor (player, monster, drone, vehicle or base) and turns
 * typed hits, heals and regeneration into health changes and, at zero health, the actor's
 * destruction. Awake gathers components. SetSearhableCharacter then registers the actor in the
 * shared target list, scales health once through SetAlive, and attaches a health slider. Every
 * health change passes through UpdateHealth. The side with local control applies and clamps the
 * change and writes it to the NetworkAgent, while other sides read the values back from it. For
 * the local player, UpdateHealth also checks an encrypted copy of current plus max health and
 * disconnects from Photon when that copy no longer matches.
 */
using Assets.Scripts.Character;
using Assets.Scripts.Common;
using Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterStats : MonoBehaviour
{
    public enum ActorType
    {
        Default,
        Character,
        Drone,
        Vehicle
    }

    [Space(10)]
    public ActorType actorType;
    public SearchableCharacter.SearchableCharacterType searchableCharacterType = SearchableCharacter.SearchableCharacterType.Player;
    [Space(10)]
    public int actorId = 0;
    [Space(10)]
    public float maxHealth = 10f;
    public float currentHealth = 0f;
    /// <summary>
    /// Fraction of maxHealth restored on each regen tick; RegenCor is started only when this is
    /// above zero at the moment the object is enabled.
    /// </summary>
    public float regenRate;
    /// <summary>
    /// Seconds that must accumulate between regen ticks.
    /// </summary>
    public float regenCooldown;
    [Tooltip("For AI target choosing. Less num - less priority")]
    public float targetPriority = 1f;
    public int power = 1;
    [Space(10)]
    public Transform visCheckTransform;
    public Transform aimAtTransform;
    [Space(10)]
    public GameObject deathEffectPrefab;
    public GameObject deadBodyPrefab;
    public GameObject spownEffect;
    public GameObject healthBarPrefab;
    // Resistance
    [Space(10)]
    public float damageCoeffBallistic = 1f;
    /// <summary>
    /// These resistance multipliers, together with damageCoeffBallistic above, are picked by damage
    /// type id in TakeDamage; a value below 1 also suppresses that type's special bullet effect.
    /// </summary>
    public float damageCoeffFire = 1f;
    public float damageCoeffFrost = 1f;
    public float damageCoeffArmorPiercing = 1f;
    public float damageCoeffExplosive = 1f;
    public float damageCoeffAcid = 1f;
    public float damageCoeffElecticity = 1f;
    public float damageCoeffHealing = 1f;
    

    [Space(10)]
    public bool playDamageAnimation = false;
    /// <summary>
    /// Filled in FindElements only when playDamageAnimation is on; while hitAnimRunning is true, no
    /// new Hit trigger is sent.
    /// </summary>
    Animator hitAnimator;
    int hitAnimId;
    bool hitAnimRunning = false;

    private Transform healthBarPosition;

    /// <summary>
    /// Static, so one subscription covers every actor; raised from UpdateHealth for the locally
    /// controlled, non-demo player on damage, with the truncated damage amount as the shake force.
    /// </summary>
    public static event HitCameraShake OnHitCameraShake;
    public delegate void HitCameraShake(float shakeForce);

    /// <summary>
    /// Raised from TakeDamage only when the local player dealt the hit and the final damage is
    /// positive.
    /// </summary>
    public static event DamageRecievedEvent OnDamageReceived;
    public delegate void DamageRecievedEvent(float damage, float damageCoeff);

    public static event PlayerDestroyed OnPlayerDestroyed;
    public delegate void PlayerDestroyed();

    /// <summary>
    /// Raised from CharacterDeath of a Base actor with that base's TeamId.
    /// </summary>
    public static event BaseDestroyed OnBaseDestroyed;
    public delegate void BaseDestroyed(int baseId);

    /// <summary>
    /// Id of the latest hitter, handed to NetworkAgent.Destroy once health reaches zero.
    /// </summary>
    private int lastHitterId = 0;
    int damageTypeId;
    float damageCoeffResult;
    float damageCoeffArmor;

    /// <summary>
    /// Authored max health, captured in FindElements before any SetAlive scaling; used only to
    /// derive correctedMaxHealth.
    /// </summary>
    private float initialMaxHealth;
    private float correctedMaxHealth;
    
    float tempFloat;    
    float resultEffectPower;

    private GameObject go;
    private DeadBodyLifetime deadBodyHelper;

    private GameManager gameManager;
    private NetworkAgent networkAgent;

    PlayerController playerController;
    /// <summary>
    /// Encrypted text of currentHealth + maxHealth, keyed by SceneLoader.SessionId; it must be
    /// rewritten whenever either value changes for the local player, or the next UpdateHealth
    /// disconnects.
    /// </summary>
    string playerStateData;

    private bool demoMode = false;
    /// <summary>
    /// deathAnim makes TakeDamage ignore hits once dying has begun; SetAlive clears it again.
    /// </summary>
    private bool deathAnim, repaired, canTakeDamage, isPlayer, activateBulletEffect;
    Coroutine HitCooldownCor;
    bool baseAttackedWarningCorRunning = false;
    /// <summary>
    /// Set in UpdateHealth for a local non-demo player on a positive change, and returned by
    /// TakeHealth(float).
    /// </summary>
    bool healthBonusRecieved = false;

    bool dataMatching;

    private Bullet deathEffectBullet;
    MonsterCustomizer monsterCustomizer;

    private HealthSlider healthSlider;

    private Vector3 hitPointPosition, stopForceVector;

    // Components search
    private Transform transf;
    private Transform battlePlatform;
    private Transform weaponPlatform;
    private Transform deadWeaponPlatform;
    private Transform forceField;
    private Transform healthField;
    private Vector3 lastPos;
    private Quaternion lastRot;

    SpecialBulletEffectApplyer specialBulletEffectApplyer;

    private SearchableCharacter mySearchableCharacter;
    /// <summary>
    /// Shared by all instances: SetSearhableCharacter adds to it, OnDisable removes from it, and
    /// OnApplicationQuit empties it.
    /// </summary>
    public static List<SearchableCharacter> searhableCharacters = new List<SearchableCharacter>();

    public HealthSlider HealthSlider
    {
        get
        {
            return healthSlider;
        }
    }

    public float CorrectedMaxHealth
    {
        get
        {
            return correctedMaxHealth;
        }
    }

    void Awake()
    {
        FindElements();
    }

    void Start()
    {
        // Without a NetworkAgent the actor counts as locally controlled; CheckLocalControl can
        // refresh this later.
        if (networkAgent != null)
        {
            localControl = networkAgent.LocalControl;
        }
        else
        {
            localControl = true;
        }
        
        demoMode = ObjectFinder.GetDemoMode();
        

        if (deathEffectPrefab != null)
        {
            deathEffectBullet = deathEffectPrefab.GetComponent<Bullet>();
        }
    }

    void OnEnable()
    {
        // One pooled instance of each prefab is prepared before CharacterDeath spawns from the
        // pools.
        if (deadBodyPrefab != null)
        {
            deadBodyPrefab.CreatePool(1);
        }
        if (deathEffectPrefab != null)
        {
            deathEffectPrefab.CreatePool(1);
        }

        // The spawn effect waits two frames and is then parented to the actor, so it follows it.
        StartCoroutine(showSpownEffect());
        if (regenRate > 0f)
        {
            StartCoroutine(RegenCor());
        }
    }

    public int GetRewardScore()
    {
        // Zero power yields no reward; a player yields 2000; otherwise 100 plus 50 per power above
        // 1, so power 3 gives 200.
        if (power == 0)
        {
            return 0;
        }
        else
        {
            if (isPlayer)
            {
                return 2000;
            }
            else
            {
                return 100 + (power - 1)*50;
            }
        }
    }

    public void SetSearhableCharacter()
    {
        // Opredelyaet tip personazha

        if (playerController != null && playerController.enabled)
        {
            searchableCharacterType = SearchableCharacter.SearchableCharacterType.Player;
        }

        // The first call creates the SearchableCharacter component and registers it in the shared
        // list; later calls only refresh its team and player ids.
        if (mySearchableCharacter == null)
        {
            if (networkAgent == null)
            {
                networkAgent = transform.GetComponent<NetworkAgent>();
            }
            mySearchableCharacter = gameObject.AddComponent<SearchableCharacter>();
            mySearchableCharacter.SetSearchableCharacter(transform, visCheckTransform, aimAtTransform,
                power, networkAgent.TeamId, networkAgent.PlayerId, networkAgent.photonView.viewID, targetPriority, 
                searchableCharacterType, this);
            searhableCharacters.Add(mySearchableCharacter);
        }
        else
        {
            mySearchableCharacter.scTeamId = networkAgent.TeamId;
            mySearchableCharacter.scPlayerId = networkAgent.PlayerId;
        }
        // settedAlive makes the health scaling happen once, because SetAlive multiplies the
        // current maxHealth and would compound on repeated calls.
        if (!settedAlive)
        {
            if (networkAgent.TeamId == -777 && GetComponent<BaseSpawner>() == null)
            {
                int count = NetworkScoreManager.PlayersCount;
                float coef = 0.4f;
                if (searchableCharacterType == SearchableCharacter.SearchableCharacterType.Boss)
                {
                    coef = 0.33f;
                }
                // With 3 players the factor is 1 + 2 * 0.4 = 1.8, or 1 + 2 * 0.33 = 1.66 for a
                // Boss; a single player keeps 1.
                float coeff = 1 + (count-1) * coef;
                SetAlive(coeff);
            }
            else
            {
                SetAlive(1f);
            }
            settedAlive = true;
        }
        GetHealthSlider();
    }

    /// <summary>
    /// Types 1 and 2 give a lasting 0.75 resistance to fire or frost; any other value leaves the
    /// coefficients unchanged.
    /// </summary>
    public void SetDamageType(int _damageType)
    {
        if (monsterCustomizer != null)
        {
            monsterCustomizer.SetMonsterType(_damageType);
        }
        switch (_damageType)
        {
            case 1: damageCoeffFire = 0.75f; break;
            case 2: damageCoeffFrost = 0.75f; break;
        }
    }
    
    /// <summary>
    /// Any previous slider is destroyed first, so calling this again replaces the slider instead of
    /// stacking one.
    /// </summary>
    public void GetHealthSlider()
    {
        if (healthSlider != null)
        {
            healthSlider.DestroyHealthSlider();
            healthSlider = null;
        }
        // A base uses a shared scene slider (ally or enemy by team); the local player uses the HUD
        // slider; any other actor gets its own prefab instance, except in demo mode.
        if (searchableCharacterType == SearchableCharacter.SearchableCharacterType.Base)
        {
            bool friendly = networkAgent.TeamId == PlayerSpawner.TeamId;
            healthSlider = friendly ? ObjectFinder.GetAllyHealthSlidery() : ObjectFinder.GetEnemyBaseHealthSlider();
            healthSlider.gameObject.Initialise();
            if (PlayerSpawner.MyGameMode == PlayerSpawner.GameMode.Defence)
                healthSlider.SetSliderDirection(true);
        }
        else if (isPlayer && networkAgent.LocalControl && playerController.isActiveAndEnabled)
        {
            healthSlider = ObjectFinder.GetHealthSlider();
        }
        else if (healthBarPrefab != null && !demoMode)
        {
            string playerName = isPlayer ? networkAgent.PlayerName() : null;
            bool friendly = networkAgent.TeamId == PlayerSpawner.TeamId;
            bool mine = networkAgent.PlayerId == PlayerSpawner.PlayerId;
            GameObject go = Instantiate(healthBarPrefab);
            healthSlider = go.GetComponent<HealthSlider>();
            healthSlider.Initialize(healthBarPosition, playerName, isPlayer, friendly, mine);
        }
        // The slider is refreshed with show set to false, so the initial values are filled in
        // without displaying it.
        UpdateHealthSliders(false);
    }

    public void ReInitializeHealthSlider()
    {
        if (healthSlider != null)
        {
            bool friendly = networkAgent.TeamId == PlayerSpawner.TeamId;
            bool mine = networkAgent.PlayerId == PlayerSpawner.PlayerId;
            healthSlider.UpdateProps(isPlayer, friendly, mine);
        }
    }

    public SearchableCharacter MySearchableCharacter
    {
        get
        {
            return mySearchableCharacter;
        }
    }

    IEnumerator showSpownEffect()
    {
        yield return null;
        yield return null;
        if (spownEffect != null)
        {
            GameObject go = spownEffect.Spawn(transform.position, Quaternion.identity);
            go.transform.SetParent(transform);
        }
    }

    IEnumerator RegenCor()
    {
        float regenTime = 0;
        while (true)
        {
            // Time is added before the frame yield, so a tick fires on the first frame after more
            // than regenCooldown seconds have built up; UpdateHealth then truncates the amount, so
            // for example maxHealth 100 with regenRate 0.05 restores 5.
            regenTime += Time.deltaTime;
            yield return null;
            if (regenTime > regenCooldown)
            {
                regenTime = 0;
                UpdateHealth(maxHealth * regenRate);
            }
        }
    }
    
    bool activateDeath = false;
    bool localControl = true;

    /// <summary>
    /// Scales the raw damage by the caller's coefficient and this actor's resistance to the type,
    /// applies it through UpdateHealth, then may start a special effect and notify the local
    /// hitter.
    /// </summary>
    public void TakeDamage(Bullet.DamageType _damageType, float _damage, float _damageCoeffDr, Vector3 _hitPoint, Vector3 _stopForceVector, float _effectPowerCoeff = 0f, float _effectTime = 0f, int _playerId = -777)
    {
        if (deathAnim) return;

        activateBulletEffect = false;
        hitPointPosition = _hitPoint;
        stopForceVector = _stopForceVector;
        lastHitterId = _playerId;
        
        damageTypeId = (int)(_damageType);
        resultEffectPower = _effectPowerCoeff;
        
        if (damageTypeId == 0) //Ballistic
        {
            damageCoeffArmor = damageCoeffBallistic;
        }
        else if (damageTypeId == 1) //Fire
        {
            damageCoeffArmor = damageCoeffFire;
            activateBulletEffect = true;
            // Only fire derives effect power from the damage actually dealt; the other types pass
            // _effectPowerCoeff through unchanged.
            resultEffectPower = _damage * damageCoeffArmor * _effectPowerCoeff;
        }
        else if (damageTypeId == 2) //Ice
        {
            damageCoeffArmor = damageCoeffFrost;
            activateBulletEffect = true;
        }
        else if (damageTypeId == 3) //Armor Piercing
        {
            damageCoeffArmor = damageCoeffArmorPiercing;
        }
        else if (damageTypeId == 4) //Explosive
        {
            damageCoeffArmor = damageCoeffExplosive;
        }
        else if (damageTypeId == 5) //Acid
        {
            damageCoeffArmor = damageCoeffAcid;
        }
        else if (damageTypeId == 6) //Eletriciti
        {
            damageCoeffArmor = damageCoeffElecticity;
        }
        else if (damageTypeId == 7) //Healing
        {
            damageCoeffArmor = damageCoeffHealing;
            activateBulletEffect = true;
        }

        // Example: damage 20, _damageCoeffDr 1.5 and fire resistance 0.75 give 22.5, which
        // UpdateHealth truncates to a loss of 22.
        damageCoeffResult = _damageCoeffDr * damageCoeffArmor;

        _damage *= damageCoeffResult;
        UpdateHealth(-_damage);

        // The effect is skipped when the actor resists the type, so a 0.75 coefficient blocks
        // burning or freezing even though the damage still lands.
        if (activateBulletEffect && damageCoeffArmor >= 1f 
            && specialBulletEffectApplyer != null && resultEffectPower > 0f)
        {
            specialBulletEffectApplyer.ApplyEffect(_damageType, resultEffectPower, _effectTime, _playerId);
        }

        if (_playerId == PlayerSpawner.PlayerId && _damage > 0f)
        {
            if (OnDamageReceived != null)
            {
                OnDamageReceived(_damage, damageCoeffResult);
            }
        }
    }

    public void TakeHealth()
    {
        if (actorType == ActorType.Vehicle) return;
        // Heals one fifth of maxHealth; vehicles are excluded.
        UpdateHealth(maxHealth / 5);
        if (healthField != null)
        {
            // Toggling the field off and on re-enables the healing visual so it plays again.
            healthField.gameObject.SetActive(false);
            healthField.gameObject.SetActive(true);
        }
    }

    public bool TakeHealth(float health)
    {
        if (!localControl) return false;

        if (actorType == ActorType.Vehicle) return false;
        UpdateHealth(health);
        // True only when the local, non-demo player was below max before this heal.
        return healthBonusRecieved;
    }

    public void Repair()
    {
        // A full maxHealth heal, clamped in UpdateHealth, restores the actor to full health.
        UpdateHealth(maxHealth);
        if (healthField != null)
        {
            healthField.gameObject.SetActive(false);
            healthField.gameObject.SetActive(true);
        }
    }

    public float getHealth()
    {
        return currentHealth / maxHealth;
    }

    //Others

    public void TurnOnForceField()
    {
        // Recharges the ForceField found by ComponentFinder, if any; the blue bonus flash plays
        // either way.
        if (forceField != null)
        {
            forceField.GetComponent<ForceField>().RechargeForceField();
        }
        ScreenFlash.VisualiseFlash(ScreenFlash.ScreenFlashType.BonusBlue);
    }

    public void CharacterDeath()
    {
        deathAnim = true;

        transf = gameObject.transform;
        lastPos = transf.position;
        lastRot = transf.rotation;
        // With no recorded hit point, the effect spawns at the actor's own position.
        if (hitPointPosition == Vector3.zero) hitPointPosition = lastPos;

        // Set Spawn platform
        Vector3 placeSpawn = new Vector3(lastPos.x, hitPointPosition.y, lastPos.z);
        // The dead body takes the rotation of the weapon platform, falling back to the battle
        // platform.
        if (weaponPlatform != null)
        {
            lastRot = weaponPlatform.rotation;
        }
        else
        {
            lastRot = battlePlatform.rotation;
        }

        // Death effect
        if (deathEffectPrefab != null)
        {
            go = deathEffectPrefab.Spawn(placeSpawn);
            if (deathEffectBullet != null)
            {
                // The death effect is set up as a bullet owned by this actor's player and team, so
                // its hits are attributed to them.
                go.GetComponent<Bullet>().SetBullet(networkAgent.PlayerId, networkAgent.TeamId, 0, 0, 0, -1);
            }
        }

        // Dead body
        if (deadBodyPrefab != null)
        {
            go = deadBodyPrefab.Spawn(lastPos, lastRot);

            deadBodyHelper = go.GetComponent<DeadBodyLifetime>();
            if (deadBodyHelper != null)
            {
                // stopForceVector from the last hit is passed on so the body can react to it.
                deadBodyHelper.Initialize(stopForceVector);
            }

            if (monsterCustomizer != null)
            {
                MonsterCustomizer deadCustomizer = go.GetComponent<MonsterCustomizer>();
                if (deadCustomizer != null)
                {
                    deadCustomizer.SetDeadBody(monsterCustomizer.deadBodyMaterial,
                        monsterCustomizer.deadBodySize);
                }
            }

            // The dead body copies the living actor's materials, head or skin, so it looks like
            // the character that died.
            CharacterCustomizer ch = GetComponent<CharacterCustomizer>();
            if (ch != null)
            {
                CharacterCustomizer chd = go.GetComponent<CharacterCustomizer>();
                chd.ChangeMaterialsSimple(ch.DefaultMaterialMesh);
                chd.SetHead(ch.HeadId);
            }

            MonsterSkinCustomizer ms = GetComponent<MonsterSkinCustomizer>();
            if (ms != null)
            {
                MonsterSkinCustomizer msd = go.GetComponent<MonsterSkinCustomizer>();
                msd.ApplySkin(ms.meshId, ms.materialId);
            }
        }
        
        // Only the owning client shows the player death effect.
        if (isPlayer && networkAgent.LocalControl)
        {
            OnPlayerDestroyed();
            
            GameCamera.ShowDeathEffect(lastPos);
        }

        if (searchableCharacterType == SearchableCharacter.SearchableCharacterType.Base && OnBaseDestroyed != null)
        {
            OnBaseDestroyed(networkAgent.TeamId);
        }
    }

    /// <summary>
    /// A zero change only pulls current and max health from the NetworkAgent; a non-zero change is
    /// applied locally or mirrored from the NetworkAgent, and death is triggered at zero or below.
    /// </summary>
    public void UpdateHealth(float healthChange = 0f)
    {
        if (healthChange != 0f)
        {
            // Truncated toward zero, so -2.7 becomes -2.
            healthChange = (int)healthChange;
            if (networkAgent.LocalControl)
            {
                if (!demoMode && isPlayer)
                {
                    if (healthChange < 0f)
                    {
                        ScreenFlash.VisualiseFlash(ScreenFlash.ScreenFlashType.DamageForward);

                        if (OnHitCameraShake != null)
                        {
                            OnHitCameraShake(Mathf.Abs(healthChange));
                        }
                    }
                    else
                    {
                        healthBonusRecieved = false;
                        if (currentHealth < maxHealth)
                        {
                            ScreenFlash.VisualiseFlash(ScreenFlash.ScreenFlashType.Heal);
                            healthBonusRecieved = true;
                        }
                    }
                }
                
                if (isPlayer)
                {
                    // Before the change, the stored encrypted sum must equal currentHealth +
                    // maxHealth; editing either value outside the paths that re-encrypt it breaks
                    // this match.
                    tempFloat = float.Parse(B64X.Decrypt(playerStateData, SceneLoader.SessionId));
                    dataMatching = tempFloat == currentHealth + maxHealth;
                }

                currentHealth += healthChange;

                // Only the upper bound is clamped; health can go below zero.
                if (currentHealth > maxHealth)
                {
                    currentHealth = maxHealth;
                }

                if (networkAgent != null)
                {
                    networkAgent.CurrentHealth = currentHealth;
                    networkAgent.MaxHealth = maxHealth;
                }

                if (isPlayer)
                {
                    // On a match the new sum is stored again; on a mismatch the client leaves the
                    // Photon session.
                    if (dataMatching)
                        playerStateData = B64X.Encrypt((currentHealth + maxHealth).ToString(), SceneLoader.SessionId);
                    else
                        PhotonNetwork.Disconnect();
                }
            }
            else
            {
                // Remote copies take the owner's values and ignore healthChange beyond the
                // animation and warning checks below.
                currentHealth = networkAgent.CurrentHealth;
                maxHealth = networkAgent.MaxHealth;
            }

            if (healthChange <= 0 && hitAnimator != null && !hitAnimRunning)
            {
                HitCooldownCor = StartCoroutine(HitCooldownCoroutine());
            }

            // A base warning shows only for the viewer's own team and at most once every 7
            // seconds.
            if (searchableCharacterType == SearchableCharacter.SearchableCharacterType.Base
                && healthChange < 0 && !baseAttackedWarningCorRunning && networkAgent.TeamId == PlayerSpawner.TeamId)
            {
                StartCoroutine(BaseAttackedMessageCdCor());
            }
        }
        else
        {
            currentHealth = networkAgent.CurrentHealth;
            maxHealth = networkAgent.MaxHealth;
        }
        UpdateHealthSliders(true);
        // NetworkAgent.Destroy receives lastHitterId so the kill is credited; deathAnim blocks
        // further hits.
        if (currentHealth <= 0)
        {
            deathAnim = true;
            if (networkAgent != null)
            {
                networkAgent.Destroy(lastHitterId);
            }
            return;
        }
    }

    IEnumerator HitCooldownCoroutine()
    {
        hitAnimRunning = true;
        float cdTime = 0;
        // Fires the Hit trigger once, then keeps further triggers blocked for 2 seconds.
        hitAnimator.SetTrigger(hitAnimId);

        while (cdTime < 2f)
        {
            cdTime += Time.deltaTime;
            yield return null;
        }
        hitAnimRunning = false;
    }

    IEnumerator BaseAttackedMessageCdCor()
    {
        baseAttackedWarningCorRunning = true;
        NotificationsManager.ShowNotification(NotificationsManager.NotificationType.BaseIsUnderAttack);
        float cdTime = 0;
        float maxCdTime = 7f;
        while (cdTime < maxCdTime)
        {
            cdTime += Time.deltaTime;
            yield return null;
        }
        baseAttackedWarningCorRunning = false;
    }
    
    public void SaveHealthState()
    {
        PlayerPrefs.SetFloat("TempPlayerHealth", currentHealth);
        PlayerPrefs.Save();
    }

    public void LoadHealthState()
    {
        // With no saved value the default 0 is loaded, and the UpdateHealth(0) that follows treats
        // the actor as dead.
        currentHealth = PlayerPrefs.GetFloat("TempPlayerHealth", 0);
        networkAgent.CurrentHealth = currentHealth;
        if (isPlayer && networkAgent.LocalControl)
            playerStateData = B64X.Encrypt((currentHealth + maxHealth).ToString(), SceneLoader.SessionId);
        UpdateHealth(0);
    }

    private void UpdateHealthSliders(bool show)
    {
        if (healthSlider != null)
        {
            healthSlider.SetValue(show, currentHealth, maxHealth);
        }
    }


    public GameObject getDeadBodyPrefab()
    {
        return deadBodyPrefab;
    }


    bool settedAlive = false;
    public void SetAlive(float coeff)
    {
        // Example: initialMaxHealth 100 with a factor of 1.8 gives 180; both results are rounded
        // up to whole numbers.
        correctedMaxHealth = (int)Mathf.Ceil(initialMaxHealth * coeff);
        maxHealth = (int)Mathf.Ceil(maxHealth * coeff);
        currentHealth = maxHealth;
        if (networkAgent != null)
        {
            if (localControl)
            {
                networkAgent.CurrentHealth = currentHealth;
                networkAgent.MaxHealth = maxHealth;
            }
            else
            {
                // A remote copy that joins while the owner is alive keeps the owner's current
                // health instead of full health.
                if (networkAgent.CurrentHealth > 0f)
                {
                    currentHealth = networkAgent.CurrentHealth;
                }
            }
        }

        UpdateHealthSliders(false);


        deathAnim = false;

        // Seeds the encrypted sum that UpdateHealth checks for the local player.
        if (isPlayer && networkAgent.LocalControl)
        {
            playerStateData = B64X.Encrypt((currentHealth + maxHealth).ToString(), SceneLoader.SessionId);
        }
    }

    void OnDisable()
    {
        try
        {
            // Errors such as a missing slider are swallowed, so the cleanup below still runs.
            searhableCharacters.Remove(mySearchableCharacter); Destroy(mySearchableCharacter);
            healthSlider.DestroyHealthSlider();
        }
        catch { }
        
        if (HitCooldownCor != null)
        {
            StopCoroutine(HitCooldownCor);
        }
        StopAllCoroutines();
    }

    public void CheckLocalControl()
    {
        localControl = networkAgent.LocalControl;
    }

    void OnApplicationQuit()
    {
        searhableCharacters.Clear();
    }

    private void FindElements()
    {
        // Captured before anything scales maxHealth, so it remains the authored value.
        initialMaxHealth = maxHealth;
        // Characters search

        playerController = GetComponent<PlayerController>();
        isPlayer = playerController == null ? false : true;

        // A ComponentFinder on the same object is required; the lookups below use it without a
        // null check.
        ComponentFinder cf = GetComponent<ComponentFinder>();

        weaponPlatform = cf.WeaponPlatformHorizontal();
        battlePlatform = cf.BattlePlatform();

        healthField = cf.HealthField();
        forceField = cf.ForceField();
        healthBarPosition = cf.HealthBarPosition();
        
        networkAgent = transform.GetComponent<NetworkAgent>();

        specialBulletEffectApplyer = GetComponent<SpecialBulletEffectApplyer>();

        if (playDamageAnimation)
        {
            hitAnimator = cf.bodyAnimator;
            if (hitAnimator != null)
            {
                hitAnimId = Animator.StringToHash("Hit");
            }
        }

        // Actors start at full authored health; SetAlive rescales this later.
        currentHealth = maxHealth;

        monsterCustomizer = GetComponent<MonsterCustomizer>();
    }
}
