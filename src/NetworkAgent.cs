/*
 * Holds an actor's owner and team ids and mirrors its health, aim and shooting state, using Photon
 * RPCs so that every client applies the same changes. SetCharacter sends the ids as a buffered
 * RPC. The handler then stores them, passes the damage type to CharacterStats and registers the
 * actor as searchable. Actors placed in the scene register from Start instead. Destroy, reward,
 * customisation and shooting calls each travel as an RPC and are handled on the receiving side by
 * the matching component.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// An actor's link to the network: its owner and team ids, the mirrored health and aim state, and
/// the RPCs that keep the other clients in step.
/// </summary>
public class NetworkAgent : MonoBehaviour
{
    [SerializeField]
    private int playerId;
    [SerializeField]
    private int teamId;

    /// <summary>
    /// The team the unit fights for. It equals teamId unless a hack sets it through TeamIdAi.
    /// </summary>
    private int teamIdAi;
    private bool hacked;
    private bool started;
    private bool registered;
    private PhotonView view;
    private CharacterStats characterStats;

    public PhotonView photonView
    {
        get
        {
            // Looked up lazily and cached. A null result is looked up again on the next call.
            if (view == null) view = GetComponent<PhotonView>();
            return view;
        }
    }

    public bool LocalControl
    {
        // An actor without a PhotonView is treated as locally controlled.
        get { return photonView == null || photonView.isMine; }
    }

    public int PlayerId
    {
        get { return playerId; }
    }

    public int TeamId
    {
        get { return teamId; }
    }

    /// <summary>
    /// While hacked the unit fights for the hacker.
    /// </summary>
    public int PlayerIdAi
    {
        get { return hacked ? teamIdAi : playerId; }
    }

    public int TeamIdAi
    {
        get { return teamIdAi; }
        set { teamIdAi = value; }
    }

    /// <summary>
    /// The end of a hack gives the unit its own team back.
    /// </summary>
    public bool Hacked
    {
        get { return hacked; }
        set
        {
            hacked = value;
            if (!hacked) teamIdAi = teamId;
        }
    }

    public float CurrentHealth { get; set; }
    public float MaxHealth { get; set; }
    public int ActiveVeaponNum { get; set; }
    public bool Shooting { get; set; }
    /// <summary>
    /// -1 means no aim target. Shooter passes this value as the target id of each shot.
    /// </summary>
    public int LookAtTargetId { get; set; } = -1;
    public Vector3 LookAtTargetIdCompensationV3 { get; set; }
    public float WeaponPlatformHorizontallRotation { get; set; }
    public float WeaponPlatformVerticalRotation { get; set; }

    private void Awake()
    {
        // Until a hack or SetCharacterRPC changes it, the AI team matches the serialized team.
        teamIdAi = teamId;
        characterStats = GetComponent<CharacterStats>();
    }

    private void OnEnable()
    {
        // Registers again on each re-enable, but not on the first enable, which comes before Start
        // and leaves registration to it.
        if (started) RegisterCharacter();
    }

    /// <summary>
    /// A character placed in the scene is registered a frame after it starts, once its stats know
    /// the scene; a spawned one already was by SetCharacter.
    /// </summary>
    private IEnumerator Start()
    {
        yield return null;
        started = true;
        if (!registered) RegisterCharacter();
    }

    void RegisterCharacter()
    {
        // Set before registering so that Start does not register a second time after
        // SetCharacterRPC has run.
        registered = true;
        if (characterStats != null) characterStats.SetSearhableCharacter();
    }

    public string PlayerName()
    {
        return PhotonNetwork.playerName;
    }

    public GameObject ClientSpawn(string prefabName, bool sceneObject, Vector3 position, Quaternion rotation)
    {
        // Scene objects belong to the room instead of this client. Group 0 is used either way.
        GameObject go = sceneObject
            ? PhotonNetwork.InstantiateSceneObject(prefabName, position, rotation, 0, null)
            : PhotonNetwork.Instantiate(prefabName, position, rotation, 0);

        NetworkAgent agent = go.GetComponent<NetworkAgent>();
        if (agent != null)
        {
            // The spawned agent takes PlayerIdAi and TeamIdAi, so while this unit is hacked its
            // spawns take the hacked ids.
            agent.SetCharacter(PlayerIdAi, TeamIdAi, 0);
        }
        return go;
    }

    public void SetCharacter(int _playerId, int _teamId, int _damageType)
    {
        // AllBuffered also runs the RPC on this client and replays it to clients that join later,
        // so they learn the ids too.
        photonView.RPC("SetCharacterRPC", PhotonTargets.AllBuffered, _playerId, _teamId, _damageType);
    }

    [PunRPC]
    void SetCharacterRPC(int _playerId, int _teamId, int _damageType)
    {
        playerId = _playerId;
        teamId = _teamId;
        // Setting the AI team here drops any earlier hack team.
        teamIdAi = _teamId;

        if (characterStats != null)
        {
            characterStats.SetDamageType(_damageType);
        }
        RegisterCharacter();
    }

    public void Destroy(int lastHitterId)
    {
        // Sent to all, this client included, so every copy runs the death logic.
        photonView.RPC("DestroyRPC", PhotonTargets.All, lastHitterId);
    }

    /// <summary>
    /// The local player scores the kill; the owner removes the actor from the network.
    /// </summary>
    [PunRPC]
    void DestroyRPC(int lastHitterId)
    {
        // Each client compares against its own player id, so only the killer's client adds the
        // reward score.
        if (lastHitterId == PlayerSpawner.PlayerId)
        {
            ScoreManager.ChangeScore(characterStats.GetRewardScore());
        }

        characterStats.CharacterDeath();

        // Only the owner calls PhotonNetwork.Destroy, which removes the object on every client.
        if (LocalControl)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }

    public void SendRewardRPC(int reward)
    {
        photonView.RPC("RewardRPC", PhotonTargets.All, reward);
    }

    [PunRPC]
    void RewardRPC(int reward)
    {
        // Only the client whose local player owns this actor adds the reward.
        if (playerId == PlayerSpawner.PlayerId)
        {
            ScoreManager.ChangeScore(reward);
        }
    }

    public void SendSetCharacterDataRPC(int materialId, int headId)
    {
        // The sender is left out, and clients that join later still receive the mods from the
        // buffer.
        photonView.RPC("SetCharacterDataRPC", PhotonTargets.OthersBuffered, materialId, headId);
    }

    [PunRPC]
    void SetCharacterDataRPC(int materialId, int headId)
    {
        GetComponent<CharacterCustomizer>().SetCharacterModsRemote(materialId, headId);
    }

    public void SendShootRPC(bool specialWeapon, int weaponIndex, Quaternion rotation, Vector3 position, int targetId)
    {
        // Sent to the other clients only, where the remote copies replay the shot.
        photonView.RPC("ShootRPC", PhotonTargets.Others, specialWeapon, weaponIndex, rotation, position, targetId);
    }

    [PunRPC]
    void ShootRPC(bool specialWeapon, int weaponIndex, Quaternion rotation, Vector3 position, int targetId)
    {
        // Ordinary weapons go through WeaponManager. Special weapons are passed to every
        // AbilityActivator, inactive ones included, each with the same index.
        if (!specialWeapon)
        {
            GetComponent<WeaponManager>().ShootRemote(weaponIndex, rotation, position, targetId);
            return;
        }
        foreach (AbilityActivator ability in GetComponentsInChildren<AbilityActivator>(true))
        {
            ability.ShootRemote(weaponIndex, rotation, position);
        }
    }
}
