/*
 * Exercises the HUD widgets in a scene. Each test builds the objects it needs with Make, then
 * drives them directly or by advancing the engine clock. It then reads back UI text, fill amounts,
 * enabled flags or stored PlayerPrefs. The frag-limit tests set the "FragLimit" key first, so no
 * earlier value leaks in.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HudTests : SceneTest
{
    [Fact]
    public void FragLimitFieldShowsTheStoredLimitClamped()
    {
        // A stored 80 is above the top of the range, so the field shows 50 and the clamped value
        // is written back to PlayerPrefs.
        PlayerPrefs.SetInt("FragLimit", 80);
        var go = Make("FragLimit", typeof(InputField), typeof(FragCountHandler));
        Assert.Equal("50", go.GetComponent<InputField>().text);
        Assert.Equal(50, PlayerPrefs.GetInt("FragLimit"));

        // Toggling the object off and on makes the handler read the key again; 0 is below the
        // range and shows as 1.
        go.SetActive(false);
        PlayerPrefs.SetInt("FragLimit", 0);
        go.SetActive(true);
        Assert.Equal("1", go.GetComponent<InputField>().text);
    }

    /// <summary>
    /// Typed text is clamped to 1..50, and text that is not a number, such as "abc", ends up as 1.
    /// </summary>
    [Theory]
    [InlineData("7", 7)]
    [InlineData("80", 50)]
    [InlineData("-3", 1)]
    [InlineData("abc", 1)]
    public void SetFragsCountStoresAndShowsTheClampedNumber(string typed, int limit)
    {
        PlayerPrefs.SetInt("FragLimit", 20);
        var handler = Make("FragLimit", typeof(InputField), typeof(FragCountHandler)).GetComponent<FragCountHandler>();
        handler.fragCountText = Make("Text", typeof(Text)).GetComponent<Text>();
        handler.fragCountText.text = typed;

        handler.SetFragsCount();

        Assert.Equal(limit.ToString(), handler.GetComponent<InputField>().text);
        Assert.Equal(limit, PlayerPrefs.GetInt("FragLimit"));
    }

    [Fact]
    public void ActionProgressBarFillsOverTheActionTimeAndHidesOnStop()
    {
        var bar = Make("Bar", typeof(Image)).GetComponent<Image>();
        var background = Make("Background", typeof(Image)).GetComponent<Image>();
        var go = Make("ActionProgress");
        go.SetActive(false);
        var indicator = go.AddComponent<ActionProgressIndicator>();
        indicator.indicatorBar = bar;
        indicator.indicatorBackground = background;
        go.SetActive(true);
        Assert.False(bar.enabled);

        // For a 1 s action, half a second of 0.05 s frames fills the bar to about 0.5; a further
        // second still leaves it just under 1.
        ActionProgressIndicator.StartProgressIndicator(1f);
        Engine.Run(0.5f, 0.05f);
        Assert.True(bar.enabled && background.enabled);
        Assert.Equal(0.5f, bar.fillAmount, 0.06f);
        Engine.Run(1f, 0.05f);
        Assert.True(bar.fillAmount > 0.9f && bar.fillAmount < 1f);

        ActionProgressIndicator.StopProgressIndicator();
        Assert.False(bar.enabled || background.enabled);
    }

    [Theory]
    [InlineData("Assault", "001")]
    [InlineData("singleAssault", "001")]
    [InlineData("PVP", "100")]
    [InlineData("Coop", "010")]
    public void GameModePanelTurnsOnTheLabelOfTheMode(string mode, string shown)
    {
        var panel = Make("GameModePanel", typeof(GameModePanelHelper)).GetComponent<GameModePanelHelper>();
        // Labels are ordered PVP, PVE, Assault, so each expected string gives their enabled flags
        // in that order; "Coop" turns on the PVE label.
        var labels = new[] { "PVP", "PVE", "Assault" }.Select(n => Make(n, typeof(Text)).GetComponent<Text>()).ToArray();
        foreach (var label in labels) label.enabled = false;
        panel.pvpText = labels[0];
        panel.pveText = labels[1];
        panel.assaultText = labels[2];

        panel.ChangeMode(mode);

        Assert.Equal(shown, string.Concat(labels.Select(l => l.enabled ? "1" : "0")));
    }

    [Fact]
    public void FpsReadoutShowsTheSmoothedFrameTime()
    {
        Make("FPS", typeof(FPS));
        // The first 20 ms frame reads 2.0 ms, a tenth of the frame time, and two seconds of such
        // frames bring it to 20.0 ms (50 fps).
        Engine.Frame(0.02f);
        Assert.Equal("2.0 ms (500 fps)", GUI.lastLabel);
        Engine.Run(2f, 0.02f);
        Assert.Equal("20.0 ms (50 fps)", GUI.lastLabel);
    }
}
