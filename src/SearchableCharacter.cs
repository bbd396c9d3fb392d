/*
 * Holds what searches read about a target: its transforms, power, team, player, priority, type,
 * stats and collider bounds. SetSearchableCharacter fills all of these at once.
 * CountSearchableCharacters walks CharacterStats.searhableCharacters to count one team's entries.
 */
using UnityEngine;

/// <summary>
/// An actor's entry in CharacterStats.searhableCharacters, the list that AI, missiles and
/// dispensers search.
/// </summary>
public class SearchableCharacter : MonoBehaviour
{
    public enum SearchableCharacterType
    {
        Player,
        Boss,
        Base,
        Building
    }

    public Transform scTransform;
    public Transform visCheckTransform;
    public Transform aimAtTransform;
    public int scPower;
    public int scTeamId;
    public int scPlayerId;
    public int characterId;
    public float targetPriority;
    public SearchableCharacterType searchableCharacterType;
    public CharacterStats csCharacterStats;
    public Bounds scBounds;

    public bool scIsPlayer
    {
        // Checked on each call with GetComponent, so it looks only at this object.
        get { return GetComponent<PlayerController>() != null; }
    }

    public bool scIsBase
    {
        get { return searchableCharacterType == SearchableCharacterType.Base; }
    }

    public bool IsInvisible { get; set; }

    public void SetSearchableCharacter(Transform _transform, Transform _visCheckTransform, Transform _aimAtTransform, int _power, int _teamId, int _playerId, int _characterId, float _targetPriority, SearchableCharacterType _type, CharacterStats _characterStats)
    {
        scTransform = _transform;
        // Missing visibility or aim points fall back to the main transform.
        visCheckTransform = _visCheckTransform != null ? _visCheckTransform : _transform;
        aimAtTransform = _aimAtTransform != null ? _aimAtTransform : _transform;
        scPower = _power;
        scTeamId = _teamId;
        scPlayerId = _playerId;
        characterId = _characterId;
        targetPriority = _targetPriority;
        searchableCharacterType = _type;
        csCharacterStats = _characterStats;

        Collider col = _transform.GetComponentInChildren<Collider>();
        // The bounds are taken once, from the first collider found under the transform, so they do
        // not follow later movement. With no collider they are a zero-size box at the transform's
        // position.
        scBounds = col != null ? col.bounds : new Bounds(_transform.position, Vector3.zero);
    }

    /// <summary>
    /// With aliveOnly, actors at zero health that have not left yet are not counted.
    /// </summary>
    public static int CountSearchableCharacters(int teamId, bool aliveOnly)
    {
        int count = 0;
        foreach (SearchableCharacter sc in CharacterStats.searhableCharacters)
        {
            // Null entries are skipped.
            if (sc == null || sc.scTeamId != teamId) continue;
            // With aliveOnly, every counted entry must have csCharacterStats set.
            if (aliveOnly && sc.csCharacterStats.currentHealth <= 0) continue;
            count++;
        }
        return count;
    }
}
