using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class AchievementsTests
{
    private static PlayGamesPlatform PlayGames { get { return PlayGamesPlatform.Instance; } }

    // From the shop: the buy button of the unit named name, with just its price in gold.
    private static void Buy(string name)
    {
        ShopButton unit = Object.FindObjectsOfType<ShopButton>().First(b => b.Unit != null && b.Unit.Name == name);
        SaveManager.Instance.Data.Gold = unit.Unit.Gold;
        TestGame.Click(SceneKit.PathOf(unit.transform) + "/BuyButton");
    }

    [Fact]
    public void WinningALevelAndBuyingAUnitReportTheirAchievements()
    {
        TestGame.Launch();
        TestGame.Click("FlagsPanel/CloseButton");
        TestGame.Click("MainPanel/PlayButton");
        PointerInput.Click(SceneKit.FindAll("LevelButton(Clone)")[0]);
        EngineLoop.Run(0.5f);
        foreach (var (slot, unit) in new[] { (0, 0), (1, 0), (2, 0), (5, 1) })
        {
            PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)")[unit]);
            TestGame.Click("Grid/Slot" + slot, 0.1f);
        }
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);
        for (float t = 0; t < 180f && SceneKit.Find("Victory panel") == null; t += EngineLoop.FrameTime)
        {
            EngineLoop.Step();
        }
        EngineLoop.Run(1f);
        Assert.Equal(100, PlayGames.Progress["achievement_level_1"]);

        TestGame.Click("Victory panel/Levels", 3f);
        TestGame.Click("LevelsPanel/HomeButton");
        Assert.Single(Object.FindObjectsOfType<SocialManager>());
        TestGame.Click("MainPanel/ShopButton");
        Buy("Spearman");
        TestGame.Click("ShopPanel/HomeButton");
        TestGame.Click("MainPanel/AchievementsButton");
        Assert.Equal(new[] { "achievement_level_1: 100%", "ACHIEVEMENT_ID_UNLOCK_ONE_UNIT: 100%", "ACHIEVEMENT_ID_UNLOCK_10_UNITS: 10%", "ACHIEVEMENT_ID_UNLOCK_ALL_UNITS: 37.5%" }, PlayGames.ShownAchievements);
    }

    // Two units are unlocked at start and eight exist; the units past the first three are owned beforehand.
    [Theory]
    [InlineData(0, 10, 37.5)]
    [InlineData(5, 60, 100)]
    public void UnitProgressLeavesOutTheStartingUnits(int ownedBefore, double tenUnits, double allUnits)
    {
        TestGame.Launch();
        TestGame.Click("FlagsPanel/CloseButton");
        for (int i = 0; i < ownedBefore; i++)
        {
            SaveManager.Instance.Data.Units[3 + i] = true;
        }
        TestGame.Click("MainPanel/ShopButton");
        Buy("Spearman");
        Assert.Equal(100, PlayGames.Progress["ACHIEVEMENT_ID_UNLOCK_ONE_UNIT"]);
        Assert.Equal(tenUnits, PlayGames.Progress["ACHIEVEMENT_ID_UNLOCK_10_UNITS"], 3);
        Assert.Equal(allUnits, PlayGames.Progress["ACHIEVEMENT_ID_UNLOCK_ALL_UNITS"], 3);
    }

    // A later start on the same save whose sign-in fails: the button signs in first, then opens the screen.
    [Fact]
    public void AchievementsButtonSignsInBeforeOpeningTheScreen()
    {
        TestGame.Launch();
        EngineLoop.Reset();
        PlayGamesPlatform.Reset();
        PlayGames.SignInFails = true;
        Program.Boot();
        Assert.False(Social.localUser.authenticated);

        PlayGames.SignInFails = false;
        TestGame.Click("MainPanel/AchievementsButton");
        Assert.True(Social.localUser.authenticated);
        Assert.Null(PlayGames.ShownAchievements);
        TestGame.Click("MainPanel/AchievementsButton");
        Assert.NotNull(PlayGames.ShownAchievements);
    }
}
