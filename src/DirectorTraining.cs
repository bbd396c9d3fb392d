/*
 * Runs a timed training mission in which neutral targets keep spawning and the player scores
 * against a points goal. FindElements reads the goal and turns every tagged "Respawn" point to
 * face the player spawn, and DirectorStart turns on the timer and score widgets and starts
 * TargetsSpawnCor. That coroutine runs every frame until time runs out, and it shares the respawn
 * array, the current position index and the score fields with SpawnTarget and the UI. When time is
 * up it sends the game-over result and clears the actors, and SetLevelRating turns any score above
 * the goal into a 0 to 5 rating.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class DirectorTraining : Director
{
    public GameObject targetPrefab;

    private GameObject[] respawnPositions;
    private int myLevNum;
    private int pointsToWin;
    private int spawnPosCount;
    private float spawnCooldown;
    private float timeLeft;
    private int currentSpawnPosNum;
    /// <summary>
    /// Cap on live neutral targets, counted each spawn tick with CountSearchableCharacters rather
    /// than from this class's own spawn history, so targets that are destroyed free a slot.
    /// </summary>
    public int maxTargetsCount = 4;
    private int spawnedTargetsCount;
    private int currentScore;
    private int lastScore;

    private Text timerText;
    private Text trainingScoreText;
    private Slider trainingScoreSlider;

    private float timerCoolDown;
    private float minutesLeft;
    private float secondsLeft;

    public override void DirectorStart()
    {
        base.DirectorStart();

        timeLeft = missionData.maxGameTime;

        GameManager gameManager = ObjectFinder.GetGameManager();
        GameObject timerControllerPanel = gameManager.timerPanel;
        timerControllerPanel.SetActive(true);

        NetworkScoreManager scoreManager = gameManager.GetComponent<NetworkScoreManager>();
        trainingScoreSlider = scoreManager.trainingScoreSlider;
        trainingScoreText = scoreManager.trainingScoreText;

        GameObject trainingScorePanel = trainingScoreSlider.gameObject;
        trainingScorePanel.SetActive(true);
        trainingScoreSlider.value = 0;
        // pointsToWin comes from FindElements, so it has to be read before this runs or the
        // slider's maximum and the "x/y" text show 0.
        trainingScoreSlider.maxValue = pointsToWin;

        trainingScoreText.text = currentScore.ToString() + "/" + pointsToWin.ToString();

        timerText = timerControllerPanel.GetComponentInChildren<Text>();

        StartCoroutine(TargetsSpawnCor());
    }

    public override void SetLevelRating(bool _win)
    {
        // Each fifth of pointsToWin above the goal is worth one point. For example, with a goal of
        // 100 and a score of 160, (160 - 100) / 20 gives 3. The divisor is a float, so the
        // division isn't done in integers.
        levelRating = (int)Mathf.Floor((ScoreManager.GetScore() - pointsToWin) / (pointsToWin / 5f));
        // A score below the goal gives a negative value, which clamps to 0, and a score of twice
        // the goal or more clamps to 5.
        levelRating = Mathf.Clamp(levelRating, 0, 5);
        base.SetLevelRating(_win);
    }

    IEnumerator TargetsSpawnCor()
    {
        while (timeLeft > 0)
        {
            // Spawn checks run roughly every half second of game time, not every frame.
            if (spawnCooldown > 0.5f)
            {
                spawnedTargetsCount = SearchableCharacter.CountSearchableCharacters(TEAM.NONE, true);
                if (spawnedTargetsCount < maxTargetsCount)
                {
                    SpawnTarget(respawnPositions[currentSpawnPosNum].transform.position);

                    // The spawn points are used in turn and wrap back to the first, so targets
                    // spread over all of them in order.
                    currentSpawnPosNum++;
                    if (currentSpawnPosNum >= spawnPosCount)
                    {
                        currentSpawnPosNum = 0;
                    }
                }

                spawnCooldown = 0f;
            }

            if (timerCoolDown > 0.5f)
            {
                timerCoolDown = 0f;

                minutesLeft = Mathf.Floor(timeLeft / 60);
                secondsLeft = timeLeft % 60;

                // The format rounds the seconds, so 59.7 would print as "60". Clamping to 59
                // avoids a "01:60" display.
                if (secondsLeft > 59)
                {
                    secondsLeft = 59;
                }

                // Once timeLeft drops below zero, Floor gives -1 minutes, so the display is pinned
                // at 00:00.
                if (minutesLeft < 0)
                {
                    minutesLeft = 0;
                    secondsLeft = 0;
                }

                timerText.text = string.Format("{00:00}:{01:00}", minutesLeft, secondsLeft);
            }

            timerCoolDown += Time.deltaTime;
            timeLeft -= Time.deltaTime;
            spawnCooldown += Time.deltaTime;

            currentScore = ScoreManager.score;
            // The slider and text are rewritten only when the score changes.
            if (currentScore != lastScore)
            {
                trainingScoreSlider.value = currentScore;
                trainingScoreText.text = currentScore.ToString() + "/" + pointsToWin.ToString();
                lastScore = currentScore;
            }

            yield return null;
        }

        // The player wins only with a score strictly above pointsToWin. A score equal to the goal
        // counts as a loss.
        SendGameOverPRC(ScoreManager.GetScore() > pointsToWin, 0);
        StartCoroutine(DestroyAllActorsCor());
    }

    public void SpawnTarget(Vector3 spawnPos)
    {
        // Only the master client creates targets, as scene objects, so each target exists once
        // across the network, and other clients return without spawning.
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        spawnedEnemy = PhotonNetwork.InstantiateSceneObject(targetPrefab.name, spawnPos, Quaternion.identity, 0, null);
        networkAgent = spawnedEnemy.GetComponent<NetworkAgent>();

        if (networkAgent != null)
        {
            networkAgent.SetCharacter(TEAM.NONE, TEAM.NONE, 0);
        }
    }

    protected override void FindElements()
    {
        base.FindElements();

        pointsToWin = missionData.pointsToWin;
        respawnPositions = GameObject.FindGameObjectsWithTag("Respawn");
        spawnPosCount = respawnPositions.Length;

        if (respawnPositions != null)
        {
            Vector3 centerPos = GameObject.Find("PlayerSpawnPosPVE").transform.position;
            for (int i = 0; i < respawnPositions.Length; i++)
            {
                Vector3 diff = centerPos - respawnPositions[i].transform.position;
                // Flattening the direction makes each spawn point only yaw toward
                // PlayerSpawnPosPVE, with no tilt up or down.
                diff.y = 0;
                Quaternion rotation = Quaternion.LookRotation(diff);
                respawnPositions[i].transform.rotation = rotation;
            }
        }
    }
}
