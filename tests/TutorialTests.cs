/*
 * Tests the tutorial flow by driving the game through TestGame, SceneKit, PointerInput and
 * EngineLoop, then asserting on the shown texts, the camera mode, the time scale and the saved
 * "Tutorials" value. TestGame.Launch returns a save handle. TestGame.Saved reads that handle back,
 * and Launch(save) relaunches from it. The helpers cover shared actions: entering a battle,
 * tapping an ally, and reading a tutorial's private step list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
    private static bool Shown()
    {
        // Both conditions must hold: an activated tutorial whose Description Text is disabled
        // counts as not shown.
        return TutorialManager.Instance.Activated && SceneKit.Find("Description").GetComponent<Text>().enabled;
    }

    // A tap on the screen over the first ally, as the console's "tap X Y" makes it.
    private static void TapFirstAlly()
    {
        Vector3 at = Camera.main.WorldToScreenPoint(Manager.Instance.Allies[0].transform.position);
        // The press lasts a single Step before the release.
        Input.SetMouse(at, true);
        EngineLoop.Step();
        Input.SetMouse(at, false);
        EngineLoop.Run(2f);
    }

    private static void Battle(int slot)
    {
        TestGame.Click("MainPanel/PlayButton");
        TestGame.Click("LevelButton(Clone)");
        // The slot argument picks the grid cell for the unit: Slot0 in one test and Slot2 in
        // another.
        TestGame.Click("Grid/Slot" + slot, 0.1f);
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);
    }

    private static List<TutorialManager.Tutorial.TargetType> Steps(TutorialManager.Tutorial tutorial)
    {
        // The step list is private, so it is read by reflection. If the field is renamed, GetField
        // returns null and GetValue throws, failing every test that uses this.
        return (List<TutorialManager.Tutorial.TargetType>)typeof(TutorialManager.Tutorial).GetField("_targets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tutorial);
    }

    [Fact]
    public void FirstPlayWalksFromPlayIntoTheBattleAndIsSavedOnceFinished()
    {
        string save = TestGame.Launch();
        Assert.Equal("Welcome, commander! Tap PLAY to choose a battle.", TestGame.Text("Canvas/Description"));
        TestGame.Click("FlagsPanel/CloseButton");
        // Each tap on the tutorial target must move the description on to the next text in this
        // order.
        foreach (string text in new[] { "Pick the first level", "Tap a unit to pick it for your army.", "Tap a cell of the grid to place the unit there." })
        {
            TestGame.Click("Tutorial/Target");
            Assert.Equal(text, TestGame.Text("Canvas/Description"));
        }
        // The fourth tap places the unit, so Slot2 must show the swordsman sprite and the tutorial
        // must be hidden.
        TestGame.Click("Tutorial/Target");
        Assert.Equal("UnitSwordsman", SceneKit.Find("Grid/Slot2").GetComponent<Image>().sprite.name);
        Assert.False(Shown());
        // Two archers behind keep the battle going past the camera's flight into the unit's view.
        PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)")[1]);
        TestGame.Click("Grid/Slot12", 0.1f);
        TestGame.Click("Grid/Slot13", 0.1f);

        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);
        Assert.Equal("Your army fights on its own: it seeks out the enemy and attacks.", TestGame.Text("HUD/Description"));
        TapFirstAlly();
        // While the tutorial waits on its text, tapping an ally leaves the camera in Sky mode.
        // Compare this with the end of the last test, where the same tap switches to Fps.
        Assert.Equal(Manager.cameraMode.Sky, Manager.Instance.CameraMode);

        TestGame.Click("HUD/Tutorial");
        Assert.Equal("Tap one of your units to watch the battle through its eyes.", TestGame.Text("HUD/Description"));
        TestGame.Click("Tutorial/Target", 0.1f);
        // Steps at most 20 seconds of frames, ending early once timeScale reaches 0, so a pause
        // that never comes fails the asserts below instead of hanging.
        for (float t = 0; t < 20 && Time.timeScale > 0; t += EngineLoop.FrameTime) { EngineLoop.Step(); }
        Assert.Equal(Manager.cameraMode.Fps, Manager.Instance.CameraMode);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(Manager.Instance.BattleEnded);
        Assert.Equal("You are looking through your unit's eyes; the battle waits. Tap to go on.", TestGame.Text("HUD/Description"));
        TestGame.Click("HUD/Tutorial");
        Assert.Equal("Tap EXIT to go back to the sky view.", TestGame.Text("HUD/Description"));
        TestGame.Click("Tutorial/Target", 2f);

        Assert.Equal(Manager.cameraMode.Sky, Manager.Instance.CameraMode);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shown());
        // The finished ids are stored in this order: 3, 1, 2.
        Assert.Equal("[3,1,2]", TestGame.Saved(save, "Tutorials"));
    }

    // Each scene inserts its own steps into the running tutorial at their positions ("" for a step
    // without a target): LevelsUI at 0 and GridUI at 1 before the grid cell; in battle Manager's tap
    // at 1 once both armies stand, and the exit button's TutorialStep at 3 once it first shows.
    [Theory]
    [InlineData(false, "LevelButton(Clone)", "UnitButton(Clone)", "Slot2")]
    [InlineData(true, "", "Swordsman(Clone)", "", "ExitFPS")]
    public void ScenesInsertTheirStepsAtTheirPositions(bool battle, params string[] targets)
    {
        TestGame.Launch();
        if (battle)
        {
            Battle(0);
            TestGame.Click("HUD/Tutorial");
            TestGame.Click("Tutorial/Target", 2f);
        }
        // The battle tutorial is index 0 and the menu tutorial is index 1.
        var tutorial = TutorialManager.Instance.GetTutorialByIndex(battle ? 0 : 1);
        // A step with a null Target maps to "", matching the empty entries in the data.
        Assert.Equal(targets, Steps(tutorial).Select(s => s.Target ? s.Target.name : "").ToArray());
    }

    // A step added as the next one comes right after the current step, or first before the start.
    [Fact]
    public void ANextStepGoesRightAfterTheCurrentOne()
    {
        TestGame.Launch();
        var running = TutorialManager.Instance.CurrentTutorial;
        var waiting = TutorialManager.Instance.GetTutorialByIndex(1);
        // A CurrentStep of -1 means not started, so a next step must land at index 0.
        Assert.Equal(-1, waiting.CurrentStep);
        var step = new TutorialManager.Tutorial.TargetType(null, 1f, "Next", default, false);
        running.AddNextStep(step);
        waiting.AddNextStep(step);
        Assert.Same(step, Steps(running)[running.CurrentStep + 1]);
        Assert.Same(step, Steps(waiting)[0]);
    }

    [Fact]
    public void AFinishedTutorialIsNotStartedAgain()
    {
        string save = TestGame.Launch();
        SaveManager.Instance.AddFinishedTutorial(TutorialManager.Instance.GetTutorialByIndex(0));
        SaveManager.Instance.AddFinishedTutorial(TutorialManager.Instance.GetTutorialByIndex(1));
        // The battle tutorial is marked by its id directly in the save data, then persisted with
        // Save.
        SaveManager.Instance.Data.FinishedTutorials.Add(BattleScene.TutorialId);
        SaveManager.Instance.Save();

        TestGame.Launch(save);
        Assert.False(Shown());
        TestGame.Click("CurrentFlag");
        // With tutorial 1 finished, this starts nothing, and no scene inserts steps, so only its
        // single step remains.
        MainMenu.Instance.StartTutorial(1);
        Assert.Null(TutorialManager.Instance.CurrentTutorial);
        Assert.Single(Steps(TutorialManager.Instance.GetTutorialByIndex(1)));

        Battle(2);
        Assert.Null(TutorialManager.Instance.CurrentTutorial);
        Assert.False(Shown());
        TapFirstAlly();
        Assert.Equal(Manager.cameraMode.Fps, Manager.Instance.CameraMode);
        // Adding an already finished tutorial again must not change the saved list.
        SaveManager.Instance.AddFinishedTutorial(TutorialManager.Instance.GetTutorialByIndex(0));
        Assert.Equal("[3,1,2]", TestGame.Saved(save, "Tutorials"));
    }
}
