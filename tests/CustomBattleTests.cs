/*
 * Drives custom-battle mode through the menus the way a player would. Each test launches the game
 * and opens the custom panel. It fills one or both team grids with Place, picks or randomises a
 * map, and starts with StartBattle. It then reads the result panel through Winner. Time only
 * passes when EngineLoop steps, so each click carries its own wait and the clicks must come in the
 * order a player would make them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CustomBattleTests
{
    // Picks the custom list's unit by name and puts it into the given slots of one team's grid.
    private static void Place(string grid, string unit, params int[] slots)
    {
        // First stops at the first matching button and throws when no unit button shows that name,
        // so a misspelt unit fails here rather than placing nothing.
        PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)").First(b => b.GetComponentInChildren<Text>().text == unit));
        foreach (int slot in slots)
        {
            // The picked unit stays selected across clicks, so one pick fills every listed slot;
            // the 0.1 s wait lets each placement land before the next click.
            TestGame.Click(grid + "/Slot" + slot, 0.1f);
        }
    }

    private static void StartBattle()
    {
        // Six seconds covers the scene load after Start; the TapToPlay click then begins play.
        TestGame.Click("CustomPanel/StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);
    }

    private static string Winner()
    {
        // Steps one frame at a time for at most 180 seconds of game time, adding the frame time
        // each step, and stops as soon as the result panel appears.
        for (float t = 0; t < 180f && SceneKit.Find("CustomModePanel") == null; t += EngineLoop.FrameTime)
        {
            EngineLoop.Step();
        }
        Assert.True(SceneKit.Find("CustomModePanel") != null, "no result in time");
        return TestGame.Text("CustomModePanel/CustomWinner");
    }

    private static string SlotIcon(string slot)
    {
        // The Image's sprite name tells slots apart: EmptySlot for none, Unit plus the unit's name
        // for a filled one.
        return SceneKit.Find(slot).GetComponent<Image>().sprite.name;
    }

    [Theory]
    [InlineData("GridA", "GridB", "LEFT WON!")]
    [InlineData("GridB", "GridA", "RIGHT WON!")]
    public void StrongerSideWinsNothingIsSavedAndRematchKeepsBothArmiesAndTheMap(string strong, string weak, string winner)
    {
        string save = TestGame.Launch();
        TestGame.Click("MainPanel/CustomButton");
        // Two Cavalry against one Swordsman make the strong side; running the theory for each grid
        // checks both winner labels.
        Place(strong, "Cavalry", 0, 1);
        Place(weak, "Swordsman", 0);
        TestGame.Click("Maps/MapRiver");
        StartBattle();
        Assert.Equal("River", SceneManager.GetActiveScene().name);
        Assert.Equal(winner, Winner());
        // A custom battle awards nothing: Gold and Level in the save stay at zero.
        Assert.Equal("0", TestGame.Saved(save, "Gold"));
        Assert.Equal("0", TestGame.Saved(save, "Level"));

        // Rematch returns to the custom panel with the previous grids and map; the weak grid's
        // empty Slot1 shows nothing extra was placed.
        TestGame.Click("CustomModePanel/Rematch", 3f);
        Assert.Equal("UnitCavalry", SlotIcon(strong + "/Slot1"));
        Assert.Equal("UnitSwordsman", SlotIcon(weak + "/Slot0"));
        Assert.Equal("EmptySlot", SlotIcon(weak + "/Slot1"));
        Assert.Equal("River", TestGame.Text("CustomPanel/SceneName"));
        StartBattle();
        Assert.Equal("River", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("GridA")]
    [InlineData("GridB")]
    public void OneEmptySideDoesNotStart(string filled)
    {
        TestGame.Launch();
        TestGame.Click("MainPanel/CustomButton");
        // With only one grid filled, Start must refuse, keeping MatchScene loaded and setting the
        // grid warning's Show flag.
        Place(filled, "Swordsman", 0);
        TestGame.Click("CustomPanel/StartButton", 3f);
        Assert.Equal("MatchScene", SceneManager.GetActiveScene().name);
        Assert.True(SceneKit.Find("GridWarning").GetComponent<Animator>().GetBool("Show"));
    }

    // Both armies falling within the half-second check is a draw; later, the first to fall lost.
    [Theory]
    [InlineData(0f, "DRAW!")]
    [InlineData(0.3f, "DRAW!")]
    [InlineData(1f, "RIGHT WON!")]
    public void ArmiesFallingWithinHalfASecondDraw(float gap, string winner)
    {
        TestGame.Launch();
        TestGame.Click("MainPanel/CustomButton");
        Place("GridA", "Swordsman", 0);
        Place("GridB", "Swordsman", 0);
        StartBattle();
        // ToList takes a snapshot, so the loop does not walk a list that Damage could change.
        foreach (Character c in Manager.Instance.Allies.ToList())
        {
            c.Damage(1000f, c.transform.position, 0, 0, 0);
        }
        // gap separates the two falls: 0 and 0.3 s lie inside the half-second window and draw,
        // while at 1 s the left army fell first, so the right wins.
        EngineLoop.Run(gap);
        foreach (Character c in Manager.Instance.Enemies.ToList())
        {
            c.Damage(1000f, c.transform.position, 0, 0, 0);
        }
        Assert.Equal(winner, Winner());
    }

    [Fact]
    public void RandomMapIsAnyButNeverABannedOne()
    {
        TestGame.Launch();
        TestGame.Click("MainPanel/CustomButton");
        var seen = new SortedSet<string>();
        // 200 presses give every allowed map many chances to appear, so the set should equal the
        // allowed list, not a part of it.
        for (int i = 0; i < 200; i++)
        {
            PointerInput.Click(SceneKit.Find("RandomSceneButton"));
            seen.Add(TestGame.Text("CustomPanel/SceneName"));
        }
        // Every scene name except Beach; comparing sorted sets checks both that Beach never came
        // up and that every other map did.
        var allowed = new SortedSet<string>(Enum.GetNames(typeof(LevelBananaData.sceneNames)).Where(n => n != "Beach"));
        Assert.Equal(allowed, seen);
    }
}
