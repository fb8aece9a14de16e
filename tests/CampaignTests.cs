using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class CampaignTests
{
    // Opens level N (from 0), puts unit U of the list into each slot, and starts the battle.
    private static void PickLevelAndPlace(int level, params (int slot, int unit)[] placements)
    {
        TestGame.Click("MainPanel/PlayButton");
        PointerInput.Click(SceneKit.FindAll("LevelButton(Clone)")[level]);
        EngineLoop.Run(0.5f);
        foreach (var (slot, unit) in placements)
        {
            PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)")[unit]);
            TestGame.Click("Grid/Slot" + slot, 0.1f);
        }
    }

    // Starts the battle, taps through the loading screen once it is ready, and fights to a result.

    private static void RunUntil(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += EngineLoop.FrameTime)
        {
            EngineLoop.Step();
        }
        Assert.True(done(), "no result in time");
    }

    [Fact]
    public void WinningLevelOnePaysItsRewardAndNextLevelOpensLevelTwo()
    {
        string save = TestGame.Launch();
        SaveManager.Instance.Data.Upgrades[0] = 1;
        SaveManager.Instance.Save();
        PickLevelAndPlace(0, (0, 0), (1, 0), (2, 0), (5, 1));
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);

        Character swordsman = Manager.Instance.Allies.First(c => c.name.StartsWith("Swordsman"));
        Assert.Equal(110f, swordsman.lives);
        RunUntil(() => SceneKit.Find("Victory panel") != null, 180f);
        EngineLoop.Run(1f);

        Assert.Equal("100", TestGame.Saved(save, "Gold"));
        Assert.Equal("1", TestGame.Saved(save, "Level"));
        Assert.Equal(50, SaveManager.Instance.Data.PlayerExp);
        Assert.Equal("100", TestGame.Text("Victory panel/GoldGain"));

        TestGame.Click("Victory panel/NextLevel", 3f);
        Assert.Equal("Level 2", TestGame.Text("FormationPanel/LevelName"));
        Assert.Equal("3 Swordsmen, 1 Archer", TestGame.Text("FormationPanel/EnemyNames"));
    }
}
