/*
 * Holds a player's id, name and score; the score starts at 0 until assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreCharacter {
    public ulong scPlayerId;
    public string scPlayerName;
    public int scPlayerScore;

    public ScoreCharacter(ulong newPlayerId, string newPlayerName) {
        scPlayerId = newPlayerId;
        scPlayerName = newPlayerName;
    }
}
