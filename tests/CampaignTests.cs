/*
 * Plays levels end to end through the formation screen to check rewards, saved progress, rematches
 * and formation limits. The helpers share one flow: PickLevelAndPlace opens a level from the main
 * menu and fills slots, Fight starts the battle and taps through to a result, and RunUntil steps
 * frames until a panel appears or fails the test. Results are read from the save path
 * TestGame.Launch returns, from panel texts and from SaveManager's live data.
 */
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
        // The time budget counts FrameTime steps of game time, not wall time; the final assert
        // fails the test if the condition never came true.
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
        // Upgrade 0 is saved at level 1 before the battle, and the swordsman is then expected to
        // have 110 lives.
        SaveManager.Instance.Data.Upgrades[0] = 1;
        SaveManager.Instance.Save();
        PickLevelAndPlace(0, (0, 0), (1, 0), (2, 0), (5, 1));
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);

        Character swordsman = Manager.Instance.Allies.First(c => c.name.StartsWith("Swordsman"));
        Assert.Equal(110f, swordsman.lives);
        RunUntil(() => SceneKit.Find("Victory panel") != null, 180f);
        EngineLoop.Run(1f);

        // Winning level 0 pays 100 gold, raises the saved level to 1 and gives 50 experience.
        Assert.Equal("100", TestGame.Saved(save, "Gold"));
        Assert.Equal("1", TestGame.Saved(save, "Level"));
        Assert.Equal(50, SaveManager.Instance.Data.PlayerExp);
        Assert.Equal("100", TestGame.Text("Victory panel/GoldGain"));
        // Expects an Arrow pool to exist once the archer has fired.
        Assert.True(PathologicalGames.PoolManager.Pools.ContainsKey("Arrow"), "shots come from the pool");

        TestGame.Click("Victory panel/NextLevel", 3f);
        Assert.Equal("Level 2", TestGame.Text("FormationPanel/LevelName"));
        // The next level's name counts from 1, and its enemy list is pluralised.
        Assert.Equal("3 Swordsmen, 1 Archer", TestGame.Text("FormationPanel/EnemyNames"));
    }

    private static void Fight()
    {
        // Fails through RunUntil if neither panel appears within 180 seconds, then runs one more
        // second before returning.
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);
        RunUntil(() => SceneKit.Find("Victory panel") != null || SceneKit.Find("Game over panel") != null, 180f);
        EngineLoop.Run(1f);
    }

    private static string SlotIcon(string slot)
    {
        return SceneKit.Find(slot).GetComponent<UnityEngine.UI.Image>().sprite.name;
    }

    [Fact]
    public void LossPaysTheLoseRewardAndABeatenLevelPaysTheReplayReward()
    {
        string save = TestGame.Launch();
        // A lone unit from list index 1 in slot 7 loses: it pays 25 gold and makes no level
        // progress.
        PickLevelAndPlace(0, (7, 1));
        Fight();
        Assert.NotNull(SceneKit.Find("Game over panel"));
        Assert.Equal("25", TestGame.Saved(save, "Gold"));
        Assert.Equal("0", TestGame.Saved(save, "Level"));

        TestGame.Click("Game over panel/Rematch", 3f);
        // A rematch keeps the previous formation.
        Assert.Equal("UnitArcher", SlotIcon("Grid/Slot7"));
        PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)")[0]);
        foreach (int slot in new[] { 0, 1, 2, 3 })
        {
            TestGame.Click("Grid/Slot" + slot, 0.1f);
        }
        Fight();
        // Adding unit 0 to slots 0 to 3 wins: 25 + 100 = 125 gold, and the saved level becomes 1.
        Assert.Equal("125", TestGame.Saved(save, "Gold"));
        Assert.Equal("1", TestGame.Saved(save, "Level"));

        TestGame.Click("Victory panel/Rematch", 3f);
        Fight();
        // Replaying a beaten level pays 50 instead of 100: 125 + 50 = 175, and the level stays at
        // 1.
        Assert.Equal("50", TestGame.Text("Victory panel/GoldGain"));
        Assert.Equal("175", TestGame.Saved(save, "Gold"));
        Assert.Equal("1", TestGame.Saved(save, "Level"));
    }

    // Both armies falling at once is a loss: its reward alone, and no progress.
    [Fact]
    public void BothArmiesFallingTogetherPaysTheLossAlone()
    {
        string save = TestGame.Launch();
        PickLevelAndPlace(0, (0, 0));
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 0.1f);
        // The copy keeps the loop off the live lists while every character takes lethal damage in
        // the same frame.
        foreach (Character c in Manager.Instance.Allies.Concat(Manager.Instance.Enemies).ToArray())
        {
            c.Damage(10000f, c.Position, 0f, 0f, 0f);
        }
        EngineLoop.Run(3f);
        // Only the loss reward of 25 is paid.
        Assert.Equal("25", TestGame.Saved(save, "Gold"));
        Assert.Equal("0", TestGame.Saved(save, "Level"));
        Assert.Null(SceneKit.Find("Victory panel"));
    }

    [Fact]
    public void FormationRefusesAnEmptyGridAndUnitsPastItsLimits()
    {
        TestGame.Launch();
        PickLevelAndPlace(0);
        // With an empty grid, Start leaves the formation panel open.
        TestGame.Click("StartButton", 1f);
        Assert.NotNull(SceneKit.Find("FormationPanel"));

        PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)")[1]);
        foreach (int slot in new[] { 0, 1, 2, 3 })
        {
            TestGame.Click("Grid/Slot" + slot, 0.1f);
        }
        // Three of unit 1 use the full cost of 6, so each costs 2 here and the fourth slot stays
        // empty. Clicking a filled slot again removes its unit: 6 − 2 = 4.
        Assert.Equal("6/6", TestGame.Text("FormationPanel/CostText"));
        Assert.Equal("EmptySlot", SlotIcon("Grid/Slot3"));
        TestGame.Click("Grid/Slot0", 0.1f);
        Assert.Equal("4/6", TestGame.Text("FormationPanel/CostText"));

        TestGame.Click("FormationPanel/HomeButton");
        TestGame.Click("MainPanel/CustomButton");
        TestGame.Click("CustomPanel/Categories/CategoryModern");
        // First throws if no button in the Modern category reads Grenadier.
        PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)").First(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text == "Grenadier"));
        foreach (int slot in new[] { 0, 1, 2, 3 })
        {
            TestGame.Click("GridA/Slot" + slot, 0.1f);
        }
        // Only the first three slots take the Grenadier.
        Assert.Equal("UnitGrenadier", SlotIcon("GridA/Slot2"));
        Assert.Equal("EmptySlot", SlotIcon("GridA/Slot3"));
    }

    [Fact]
    public void EnemyNamesArePluralised()
    {
        TestGame.Launch();
        PickLevelAndPlace(0);
        // Counts are expected in the dictionary's order, with irregular plurals such as Swordsmen,
        // and a count of 1 stays singular.
        MainMenu.Instance.SetEnemyNames(new System.Collections.Generic.Dictionary<string, int> { { "Swordsman", 2 }, { "Archer", 3 }, { "Spearman", 1 } });
        EngineLoop.Run(5f);
        Assert.Equal("2 Swordsmen, 3 Archers, 1 Spearman", TestGame.Text("FormationPanel/EnemyNames"));
    }
}
