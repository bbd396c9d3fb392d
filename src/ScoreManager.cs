/*
 * Keeps one running score, held in the static score field and as an encoded "scr:N" string, and
 * shows it on the scene object named MainScoreText. A change reads the current value back from the
 * encoded string, adds to it and re-encodes the result, so GetScore reads the string, not the
 * static field. Static wrappers go through a lazily found or created instance, and Initialise must
 * be called to bind the text and reset the score.
 */
using Assets.Scripts.Common;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour
{
    public static int score;

    private string scoreStringEncrypted;
    private string scoreStringDecrypted;

    private Text scoreText;

    void FindElements()
    {
        scoreText = GameObject.Find("MainScoreText").GetComponent<Text>();
        InstanceResetScore();
    }

    public void InstanceResetScore()
    {
        score = 0;
        scoreStringEncrypted = B64X.Encode("scr:0");

        VisualiseScore(0);
    }
    public void InstanceChangeScore(int plusScore)
    {
        score = GetScore() + plusScore;

        scoreStringDecrypted = "scr:" + score;
        scoreStringEncrypted = B64X.Encode(scoreStringDecrypted);

        VisualiseScore(score);
    }
    public int InstanceGetScore()
    {
        scoreStringDecrypted = B64X.Decode(scoreStringEncrypted);
        // The first run of digits is parsed, so "scr:120" gives 120; text with no digits gives 0.
        Match m = Regex.Match(scoreStringDecrypted, @"(\d+)");
        if (m.Success)
        {
            return int.Parse(m.Groups[1].Value);
        }

        return 0;
    }

    void VisualiseScore(int _score)
    {
        // Until Initialise has bound the text, the score still changes but nothing is shown.
        if (scoreText != null)
        {
            scoreText.text = "" + _score;
        }
    }

    private static ScoreManager _instance;
    public static ScoreManager instance
    {
        get
        {
            if (_instance == null)
            {
                // Uses a scene ScoreManager if one exists, else instantiates the ScoreManager
                // resource prefab; this one is not kept across scene loads.
                _instance = FindObjectOfType(typeof(ScoreManager)) as ScoreManager;

                if (_instance == null)
                {
                    var singleton = (GameObject)Instantiate(Resources.Load("ScoreManager"));
                    _instance = singleton.GetComponent<ScoreManager>();

                    singleton.name = "(singleton) " + typeof(ScoreManager);
                }
            }

            return _instance;
        }
    }

    int ReadString(string stringVal)
    {
        Match m = Regex.Match(stringVal, @"(\d+)");
        if (m.Success)
        {
            return int.Parse(m.Groups[1].Value);
        }

        return 0;
    }
    string MakeString(int count)
    {
        return "CrystalsCount:" + count;
    }

    public static void Initialise()
    {
        instance.FindElements();
    }
    public static void ChangeScore(int count)
    {
        instance.InstanceChangeScore(count);
    }
    public static int GetScore()
    {
        return instance.InstanceGetScore();
    }
}
