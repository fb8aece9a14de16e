using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class BattleControlsTests
{
    // Level 1 with swordsmen in the front row (slots 0, 2 and 4, 5 apart) and an archer behind,
    // the given special equipped as the shop leaves it, past the loading screen.
    private static void StartBattle(Special special = null)
    {
        TestGame.Launch();
        // A player who has played before: the battle's tutorial is finished.
        SaveManager.Instance.Data.FinishedTutorials.Add(BattleScene.TutorialId);
        SaveManager.Instance.Save();
        TestGame.Click("CloseButton");
        GameDatabase.Match.SpecialA = special;
        TestGame.Click("MainPanel/PlayButton");
        PointerInput.Click(SceneKit.FindAll("LevelButton(Clone)")[0]);
        EngineLoop.Run(0.5f);
        foreach (var (slot, unit) in new[] { (0, 0), (2, 0), (4, 0), (7, 1) })
        {
            PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)")[unit]);
            TestGame.Click("Grid/Slot" + slot, 0.1f);
        }
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 0.5f);
    }

    // A press at a screen point, a move of `drag` pixels while held, and the release.
    private static void Tap(Vector3 at, float drag = 0f)
    {
        Input.SetMouse(at, true);
        EngineLoop.Step();
        at.x += drag;
        Input.SetMouse(at, true);
        EngineLoop.Step();
        Input.SetMouse(at, false);
        EngineLoop.Step();
    }

    private static Vector3 ScreenPoint(Vector3 world)
    {
        return Camera.main.WorldToScreenPoint(world);
    }

    private static bool Shown(string name)
    {
        return SceneKit.Find(name) != null;
    }

    [Fact]
    public void TapNearAnAllyGivesItsViewThirdPersonAndBackThenExitAndFlyCamera()
    {
        StartBattle();
        Manager manager = Manager.Instance;
        Tap(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        EngineLoop.Run(2f);
        Character unit = manager.CameraCharacter;
        Assert.Equal(Manager.cameraMode.Fps, manager.CameraMode);
        Assert.Equal(unit.FpsCameraPosition, manager.FirstPersonCamera.parent);
        Assert.True(Shown("Game panel/ExitFPS") && Shown("Game panel/ThirdPerson") && Shown("Game panel/Health") && Shown("Game panel/Crosshair"));

        TestGame.Click("Game panel/ThirdPerson", 1.5f);
        Assert.Equal(Manager.cameraMode.Tps, manager.CameraMode);
        Assert.Equal(unit.transform, manager.FirstPersonCamera.parent);
        TestGame.Click("Game panel/ThirdPerson", 1.5f);
        Assert.Equal(unit.FpsCameraPosition, manager.FirstPersonCamera.parent);

        TestGame.Click("Game panel/ExitFPS", 2f);
        Assert.Equal(Manager.cameraMode.Sky, manager.CameraMode);
        Assert.Null(manager.CameraCharacter);
        Assert.False(manager.FirstPersonCamera.gameObject.activeSelf);
        Assert.False(Shown("Game panel/ExitFPS") || Shown("Game panel/Health"));

        Vector3 sky = manager.CameraTransform.position;
        TestGame.Click("Game panel/Fly", 0f);
        Input.SetAxis("Vertical", 1f);
        EngineLoop.Run(0.5f);
        Input.SetAxis("Vertical", 0f);
        Assert.True((manager.CameraTransform.position - sky).magnitude > 3f, "the fly camera moves forward");
        TestGame.Click("Game panel/Fly");
        Assert.Equal(sky, manager.CameraTransform.position);

        // Looking up as it takes over, the fly camera keeps that pitch.
        manager.CameraTransform.rotation = Quaternion.Euler(-30, 0, 0);
        TestGame.Click("Game panel/Fly", 0.1f);
        Assert.InRange(manager.CameraTransform.eulerAngles.x, 329f, 331f);
    }

    // A tap counts only in sky view, unpaused, with clicks enabled, and when the pointer moved
    // 10 pixels at most while held.
    [Theory]
    [InlineData(10f, false, true, true)]
    [InlineData(11f, false, true, false)]
    [InlineData(0f, true, true, false)]
    [InlineData(0f, false, false, false)]
    public void OnlyATapInPlaceWhileUnpausedWithClicksOnPicksAnAlly(float drag, bool paused, bool clicks, bool picks)
    {
        StartBattle();
        UIManager.Instance.Pause(paused);
        UIManager.Instance.EnableClicks(clicks);
        Tap(new Vector3(Screen.width / 2f, Screen.height / 2f, 0), drag);
        UIManager.Instance.Pause(false);
        EngineLoop.Step();
        Assert.Equal(picks, Manager.Instance.CameraCharacter != null);
    }

    [Fact]
    public void PauseHoldsTheUnitsResumeMovesThemAndTheResultLocksPause()
    {
        StartBattle();
        Func<string> positions = () => string.Join(" ", Manager.Instance.Allies.Concat(Manager.Instance.Enemies).Select(c => c.Position));
        TestGame.Click("Game panel/Pause", 0f);
        string held = positions();
        EngineLoop.Run(2f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(held, positions());
        TestGame.Click("PausePanel/Resume");
        Assert.NotEqual(held, positions());

        for (float t = 0; t < 120f && !Shown("Victory panel") && !Shown("Game over panel"); t += 0.5f) { EngineLoop.Run(0.5f); }
        UIManager.Instance.Pause(true);
        Assert.Equal(1f, Time.timeScale);
        UIManager.Instance.Pause(false);
        Assert.True(Manager.Instance.Paused);
    }

    // A zone that damages what stands in it, as the areas of the shipped specials heal or speed.
    private static Special DamageZone()
    {
        return Resources.MakeAsset(() =>
        {
            var go = new GameObject("DamageZone");
            go.AddComponent<Special>();
            SphereCollider zone = go.AddComponent<SphereCollider>();
            zone.isTrigger = true;
            zone.radius = 5f;
            go.AddComponent<Rigidbody>().isKinematic = true;
            DamageArea area = go.AddComponent<DamageArea>();
            area.Damage = 10f;
            area.Rate = 0.5f;
            return go;
        }).GetComponent<Special>();
    }

    // Each special launched by a tap 4 units beside a unit: the units inside its area (or, for
    // GlobalDamage, the whole enemy team) are healed, sped up or hurt, a unit 9 units away is not.
    // Every unit is held still (Controlled, no input) so that only the special acts.
    [Theory]
    [InlineData("HealArea", false, "lives", 1, false)]
    [InlineData("SpeedArea", false, "speed", 1, false)]
    [InlineData("DamageArea", true, "lives", -1, false)]
    [InlineData("GlobalDamage", true, "lives", -1, true)]
    public void EachSpecialActsOnTheUnitsItReaches(string name, bool onEnemies, string stat, int sign, bool farToo)
    {
        GameDatabase database = Resources.Load<GameDatabase>("GameDatabase");
        StartBattle(name == "DamageArea" ? DamageZone() : database.Specials.First(s => s.Special.name == name).Special);
        Manager manager = Manager.Instance;
        Assert.Same(GameDatabase.Match.SpecialA.Icon, SceneKit.Find("Game panel/SpecialA").GetComponent<UnityEngine.UI.Image>().sprite);
        foreach (Character c in manager.Allies.Concat(manager.Enemies)) { c.Controlled = true; }
        var team = (onEnemies ? manager.Enemies : manager.Allies).OrderBy(c => c.Position.x).ToList();
        Character near = team.First(), far = team.Last();
        Func<Character, float> value = c => stat == "lives" ? c.lives : c.Agent.speed;
        if (name == "HealArea") { near.lives = far.lives = 10f; }
        float nearBefore = value(near), farBefore = value(far);

        TestGame.Click("Game panel/SpecialA", 0f);
        Tap(ScreenPoint(near.Position - new Vector3(4f, 0, 0)));
        EngineLoop.Run(2f);
        Assert.Equal(sign, Math.Sign(value(near) - nearBefore));
        Assert.Equal(farToo ? sign : 0, Math.Sign(value(far) - farBefore));
    }

    // A unit's second collider leaving the zone while its body stays in: the zone still hurts it.
    [Fact]
    public void AZoneHurtsAUnitWhileAnyOfItsCollidersIsIn()
    {
        StartBattle(DamageZone());
        foreach (Character c in Manager.Instance.Allies.Concat(Manager.Instance.Enemies)) { c.Controlled = true; }
        Character near = Manager.Instance.Enemies.OrderBy(c => c.Position.x).First();
        SphereCollider second = near.gameObject.AddComponent<SphereCollider>();
        TestGame.Click("Game panel/SpecialA", 0f);
        Tap(ScreenPoint(near.Position - new Vector3(4f, 0, 0)));
        EngineLoop.Run(1f);
        second.center = Vector3.up * 20f;
        EngineLoop.Run(0.2f);
        float lives = near.lives;
        EngineLoop.Run(1f);
        Assert.True(near.lives < lives);
    }

    [Fact]
    public void AControlledUnitMovesAndTurnsWithTheAxesAndGoesBackToItsAIOnExit()
    {
        StartBattle();
        Manager manager = Manager.Instance;
        Tap(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        EngineLoop.Run(2f);
        TestGame.Click("Game panel/ControlUnit", 0f);
        Character unit = manager.ControlledUnit;
        Assert.True(unit.Controlled);

        Vector3 start = unit.Position, forward = unit.transform.forward;
        Input.SetAxis("Vertical", 1f);
        EngineLoop.Run(0.5f);
        Input.SetAxis("Vertical", 0f);
        Assert.True(Vector3.Dot(unit.Position - start, forward) > 1f, "moved forward");
        // Typed as the console takes it: the axis's name has a space.
        Program.Type("axis Mouse X 0.25");
        Program.Type("axis Mouse X 0");
        Assert.InRange(Vector3.Angle(forward, unit.transform.forward), 80f, 100f);

        TestGame.Click("Game panel/ExitFPS", 0f);
        Assert.False(unit.Controlled);
        Assert.Null(manager.ControlledUnit);
        Assert.False(unit.Agent.isStopped);
    }
}
