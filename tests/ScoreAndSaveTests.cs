/*
 * Checks the score singleton: added amounts accumulate, the total shows as text on an object named
 * MainScoreText, and resetting zeroes both. A ScoreManager is also created from a registered
 * prefab when the scene holds none.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScoreAndSaveTests : SceneTest
{
    [Fact]
    public void ScoreIsKeptEncodedAndShownInTheMainScoreText()
    {
        var text = Make("MainScoreText", typeof(Text)).GetComponent<Text>();
        Make("Score", typeof(ScoreManager));

        ScoreManager.Initialise();
        ScoreManager.ChangeScore(5);
        ScoreManager.ChangeScore(7);

        Assert.Equal(12, ScoreManager.GetScore());
        Assert.Equal("12", text.text);
        ScoreManager.instance.InstanceResetScore();
        Assert.Equal(0, ScoreManager.GetScore());
        Assert.Equal("0", text.text);
    }

    [Fact]
    public void ScoreManagerIsLoadedFromItsResourceWhenTheSceneHasNone()
    {
        // Only a prefab is registered here, so the first use of instance creates the named
        // singleton object.
        Engine.Prefab("ScoreManager").AddComponent<ScoreManager>();
        ScoreManager.instance.InstanceResetScore();
        ScoreManager.ChangeScore(3);

        Assert.Equal(3, ScoreManager.GetScore());
        Assert.NotNull(GameObject.Find("(singleton) ScoreManager"));
    }
}
