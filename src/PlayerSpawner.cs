/*
 * Spawns the local player's character over Photon, gives it this client's ids with a buffered RPC,
 * applies its customisation and points the camera at it. Start does the first spawn. While the
 * spawner is enabled, CharacterStats.OnPlayerDestroyed starts a coroutine that spawns again after
 * respawnTime.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Spawns the local player's character at "PlayerSpawnPosPVE", and again respawnTime after it is
/// destroyed, and keeps the local player's ids.
/// </summary>
public class PlayerSpawner : MonoBehaviour
{
    public enum GameMode
    {
        Empty,
        Defence
    }

    public GameObject playerPrefab;
    public float respawnTime = 5f;

    public static GameObject myActivePlayer;
    /// <summary>
    /// Read from the Photon player when the type loads, and set again on each spawn.
    /// </summary>
    public static int PlayerId { get; private set; } = PhotonNetwork.player.ID;
    public static int TeamId { get; private set; } = PhotonNetwork.player.ID;
    public static GameMode MyGameMode { get; set; }

    private void OnEnable()
    {
        CharacterStats.OnPlayerDestroyed += PlayerDestroyed;
    }

    private void OnDisable()
    {
        // Unsubscribing means a disabled spawner does not respawn.
        CharacterStats.OnPlayerDestroyed -= PlayerDestroyed;
    }

    private void Start()
    {
        SpawnPlayer();
    }

    public void SpawnPlayer()
    {
        PlayerId = PhotonNetwork.player.ID;
        // Each player is its own team, so the team id equals the player id.
        TeamId = PlayerId;

        // Requires an object named PlayerSpawnPosPVE in the scene.
        Transform spawnPos = GameObject.Find("PlayerSpawnPosPVE").transform;
        // PUN instantiates by resource name, so the prefab must be loadable under its own name.
        myActivePlayer = PhotonNetwork.Instantiate(playerPrefab.name, spawnPos.position, spawnPos.rotation, 0);
        myActivePlayer.GetComponent<NetworkAgent>().SetCharacter(PlayerId, TeamId, 0);

        CharacterCustomizer customizer = myActivePlayer.GetComponent<CharacterCustomizer>();
        if (customizer != null)
        {
            customizer.SetCharacterMods();
        }

        GameCamera.SetFollowTarget(myActivePlayer.transform, PlayerId);
    }

    void PlayerDestroyed()
    {
        StartCoroutine(RespawnCor());
    }

    IEnumerator RespawnCor()
    {
        yield return new WaitForSeconds(respawnTime);
        SpawnPlayer();
    }
}
