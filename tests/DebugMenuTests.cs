/*
 * Tests the in-game debug menu and area mode. LaunchWith sets a switch on the loaded GameSetup
 * asset and reloads MatchScene so startup reads it. FightLevelOne then plays the first campaign
 * level with units in the given slots. The debug-panel tests work through the panel's drag handle,
 * sliders and toggles, then check the effects in battle. The last tests build a cell grid by hand
 * and query FieldManager.GetAdjacent directly.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class DebugMenuTests
{
    // The setup's switches as a build with them set would hold them; the menu is reloaded to read them.
    private static void LaunchWith(string field)
    {
        TestGame.Launch();
        // Closes the first-launch flag picker so later clicks reach the main panel.
        TestGame.Click("CloseButton");
        SceneKit.Set(Resources.Load<GameSetup>("GameSetup"), field, true);
        SceneManager.LoadScene("MatchScene");
        EngineLoop.Run(0.5f);
    }

    private static void FightLevelOne(params int[] slots)
    {
        TestGame.Click("MainPanel/PlayButton");
        TestGame.Click("LevelButton(Clone)");
        foreach (int slot in slots) { TestGame.Click("Grid/Slot" + slot, 0.1f); }
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);
    }

    /// <summary>
    /// A battle has ended once either result panel exists.
    /// </summary>
    private static bool Ended() { return SceneKit.Find("Victory panel") != null || SceneKit.Find("Game over panel") != null; }

    [Fact]
    public void DebugPanelOpensByDragAndItsOptionsReachTheBattle()
    {
        LaunchWith("_enableIngameDebugMenu");
        // Exactly one menu after the reload, so reloading did not duplicate it.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<DebugMenu>());
        RectTransform container = (RectTransform)SceneKit.Find("DebugMenu(Clone)/Container").transform;
        // Drags the handle 40 units in 4 steps; after a second the container must rest at anchored
        // x 0.
        PointerInput.Drag(SceneKit.Find("Container/Handle"), Vector2.zero, new Vector2(40, 0), 4);
        EngineLoop.Run(1f);
        Assert.Equal(0f, container.anchoredPosition.x);

        // Values are set on the controls directly; the 1.5 s run lets the menu apply them and
        // refresh the FPS readout.
        SceneKit.Find("Container/CloneAmount").GetComponent<Slider>().value = 2;
        SceneKit.Find("Container/ShowFPS").GetComponent<Toggle>().isOn = true;
        SceneKit.Find("Container/FrameRate").GetComponent<Slider>().value = 50;
        EngineLoop.Run(1.5f);
        Assert.Equal("2", TestGame.Text("CloneAmount/Value"));
        // The FPS text must read as milliseconds with one decimal, then a whole fps count in
        // brackets.
        Assert.Matches(@"^\d+\.\d ms \(\d+ fps\)$", TestGame.Text("DebugMenu(Clone)/FPS"));
        Assert.Equal(50, Application.targetFrameRate);

        FightLevelOne(0, 1);
        // Two filled slots with a clone amount of 2 must give four allies.
        Assert.Equal(4, Manager.Instance.Allies.Count);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<DebugMenu>());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheShadowsOptionRemovesEachUnitsShadow(bool disable)
    {
        LaunchWith("_enableIngameDebugMenu");
        SceneKit.Find("Container/DisableShadows").GetComponent<Toggle>().isOn = disable;
        FightLevelOne(0, 1);
        // Every unit on both sides has a SwiftShadow child exactly when the option was off.
        Assert.All(Manager.Instance.Allies.Concat(Manager.Instance.Enemies), c => Assert.Equal(!disable, c.GetComponentInChildren<LostPolygon.SwiftShadows.SwiftShadow>() != null));
    }

    [Fact]
    public void AreaModeRegistersUnitsInTheirCellsAndTheBattleEnds()
    {
        LaunchWith("_useAreaMode");
        FightLevelOne(0, 1, 2, 5);
        Character ally = Manager.Instance.Allies[0];
        // The first ally must point to a cell and be listed among that cell's allies, so
        // registration holds both ways.
        Assert.NotNull(ally.Area);
        Assert.Contains(ally, ally.Area.Allies);
        // Runs one second at a time for at most 180 seconds until a result panel shows.
        for (float t = 0; t < 180f && !Ended(); t += 1f) { EngineLoop.Run(1f); }
        Assert.True(Ended(), "no result in time");
    }

    // A 4 x 3 grid of cells, built inactive as a scene would hold it before it wakes.
    private static FieldManager Grid()
    {
        // Reset clears engine state so each case builds its grid fresh.
        EngineLoop.Reset();
        FieldManager field = SceneKit.Node("Field", null, false).AddComponent<FieldManager>();
        field.AreaGrid = Enumerable.Range(0, 4).Select(x => new FieldManager.GridPair
        {
            Pairs = Enumerable.Range(0, 3).Select(y =>
            {
                FieldArea a = SceneKit.Node("A" + x + y, field.transform).AddComponent<FieldArea>();
                // Id holds the cell's x and y, which the name A plus x plus y also carries, so
                // results can be compared by name.
                a.Id = new Vector2(x, y);
                a.FieldManager = field;
                return a;
            }).ToArray()
        }).ToArray();
        return field;
    }

    [Theory]
    [InlineData(0, 0, 1, false, "A00 A01 A10 A11")]
    [InlineData(0, 0, 1, true, "A01 A10 A11")]
    [InlineData(3, 2, 1, true, "A21 A22 A31")]
    [InlineData(0, 1, 2, true, "A20 A21 A22")]
    [InlineData(0, 0, 0, true, "A00")]
    public void AdjacentRingsStopAtTheGridsEdge(int x, int y, int level, bool strict, string cells)
    {
        // Non-strict gives the whole block within level, strict only its outer ring, clipped at
        // the edges: from (3,2) at level 1 the block shrinks to x 2–3, y 1–2, and dropping the
        // centre leaves A21 A22 A31.
        FieldArea[] found = Grid().GetAdjacent(x, y, level, strict);
        Assert.Equal(cells, string.Join(" ", found.Select(a => a.name).OrderBy(n => n)));
    }
}
