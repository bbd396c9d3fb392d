using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the scene's mission and score when the game starts and shows the result when it ends.
/// </summary>
public class GameManager : MonoBehaviour
{
    public GameObject timerPanel;
    public GameObject gameOverPanel;
    public Text gameOverText;

    private bool gameOver;

    public bool IsGameOver
    {
        get { return gameOver; }
    }

    private void Start()
    {
        ScoreManager.Initialise();
        Director director = GetComponent<Director>();
        if (director != null)
        {
            director.StartDirector();
        }
    }

    public void GameOver(bool win, int levelRating)
    {
        gameOver = true;
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(true);
        }
        if (gameOverText != null)
        {
            gameOverText.text = (win ? "Victory" : "Defeat") + ", rating " + levelRating + "/5";
        }
    }
}
