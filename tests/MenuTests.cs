/*
 * Checks the main menu on first and later launches. A fresh launch must show the flag picker and
 * write default settings to the save. A relaunch on that save must restore the chosen flag and
 * team colour. The back and home buttons must walk the panel history. Saved values are read back
 * through TestGame.Saved using the folder that Launch returns.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void FirstLaunchOpensTheFlagPickerAndWritesTheSave()
    {
        string save = TestGame.Launch();

        Assert.NotNull(SceneKit.Find("FlagsPanel"));
        Assert.Equal("0", TestGame.Text("GoldText"));
        Assert.Equal("true", TestGame.Saved(save, "FirstTime"));
        Assert.Equal("0.8", TestGame.Saved(save, "Music"));
        Assert.Equal("0.8", TestGame.Saved(save, "Sfx"));
        // Units is a list of 22 ownership flags with only the first two true at the start.
        Assert.Equal("[true,true," + string.Join(",", Enumerable.Repeat("false", 20)) + "]", TestGame.Saved(save, "Units"));
        foreach (string tag in new[] { "Gold", "Level", "Upgrades", "Specials", "Flag", "TeamColor", "Tutorials" })
        {
            Assert.NotNull(TestGame.Saved(save, tag));
        }
    }

    [Fact]
    public void SecondLaunchRestoresTheChosenFlagAndTeamColour()
    {
        string save = TestGame.Launch();
        // Picks the third flag template, which the save then records as Flag 2.
        PointerInput.Click(SceneKit.FindAll("FlagTemplate(Clone)")[2]);
        EngineLoop.Run(0.5f);
        Color chosen = SceneKit.Find("TeamColor").GetComponent<Image>().color;

        TestGame.Launch(save);

        Assert.Null(SceneKit.Find("FlagsPanel"));
        Assert.Equal("2", TestGame.Saved(save, "Flag"));
        Assert.Equal("FlagGreen", SceneKit.Find("CurrentFlag").GetComponent<Image>().sprite.name);
        Assert.Equal(chosen, SceneKit.Find("TeamColor").GetComponent<Image>().color);
        // The picked colour must differ from blue, so the equality above does not hold by chance.
        Assert.NotEqual(Color.blue, chosen);
    }

    [Fact]
    public void BackAndHomeReturnThroughTheHistory()
    {
        TestGame.Launch();
        TestGame.Click("MainPanel/PlayButton");
        Assert.Null(SceneKit.Find("MainPanel"));
        Assert.NotNull(SceneKit.Find("LevelsPanel"));

        TestGame.Click("LevelButton(Clone)");
        Assert.NotNull(SceneKit.Find("FormationPanel"));
        // Back returns one step to the levels panel, while Home below closes both deeper panels
        // and returns to the main panel.
        TestGame.Click("FormationPanel/BackButton");
        Assert.NotNull(SceneKit.Find("LevelsPanel"));

        TestGame.Click("LevelButton(Clone)");
        TestGame.Click("FormationPanel/HomeButton");
        Assert.NotNull(SceneKit.Find("MainPanel"));
        Assert.Null(SceneKit.Find("LevelsPanel"));
        Assert.Null(SceneKit.Find("FormationPanel"));
    }
}
