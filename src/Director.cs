/*
 * Ends a mission and stores its rating. GameManager.Start calls StartDirector, which finds the
 * game manager before the subclass hook DirectorStart runs. A subclass finishes through
 * SendGameOverPRC, which saves the rating and then reports the result to GameManager.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class MissionData
{
    public float maxGameTime = 60f;
    public int pointsToWin = 1000;
}

/// <summary>
/// Runs a mission: GameManager starts it, and it ends the game with the result and the rating.
/// </summary>
public class Director : MonoBehaviour
{
    public MissionData missionData = new MissionData();

    /// <summary>
    /// Starts at 0, and nothing here raises it, so a rating is saved only if a subclass sets it
    /// first.
    /// </summary>
    protected int levelRating;
    protected NetworkAgent networkAgent;
    protected GameObject spawnedEnemy;
    protected GameManager gameManager;

    public void StartDirector()
    {
        FindElements();
        DirectorStart();
    }

    protected virtual void FindElements()
    {
        gameManager = ObjectFinder.GetGameManager();
    }

    public virtual void DirectorStart()
    {
    }

    /// <summary>
    /// Keeps the best rating reached.
    /// </summary>
    public virtual void SetLevelRating(bool _win)
    {
        // Only a higher rating overwrites the stored one: with 3 stored, a rating of 4 is saved
        // and 2 is ignored.
        if (levelRating > PlayerPrefs.GetInt("LevelRating", 0))
        {
            PlayerPrefs.SetInt("LevelRating", levelRating);
            PlayerPrefs.Save();
        }
    }

    protected void SendGameOverPRC(bool win, int value)
    {
        SetLevelRating(win);
        gameManager.GameOver(win, levelRating);
    }

    protected IEnumerator DestroyAllActorsCor()
    {
        // ToArray copies the list first, so changes to it during the loop do not disturb the
        // iteration; one actor is destroyed per frame.
        foreach (SearchableCharacter sc in CharacterStats.searhableCharacters.ToArray())
        {
            if (sc != null)
            {
                PhotonNetwork.Destroy(sc.scTransform.gameObject);
            }
            yield return null;
        }
    }
}
