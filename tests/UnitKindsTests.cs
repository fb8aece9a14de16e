using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

public class UnitKindsTests
{
    private readonly ITestOutputHelper _out;
    public UnitKindsTests(ITestOutputHelper o) { _out = o; }

    // The two armies as the menu leaves them (a formation per team kept across the load), then the battle scene.
    private static void Battle(string scene, string left, string right)
    {
        TestGame.Launch();
        GameDatabase.Match = new GameDatabase.MatchSetup { Level = -1, Scene = scene, CostLimit = 100000 };
        Formation(BattleGrid.teamside.Player, left);
        Formation(BattleGrid.teamside.Enemy, right);
        SceneManager.LoadScene(scene);
        EngineLoop.Run(0.5f);
    }

    // "0 Wolf, 5 Knight": unit names by slot.
    private static void Formation(BattleGrid.teamside team, string units)
    {
        var go = new GameObject(team + "Formation");
        GridFormation f = go.AddComponent<GridFormation>();
        f.Team = team;
        f.Slots = new GridSlot[15];
        foreach (string entry in units.Split(','))
        {
            string[] w = entry.Trim().Split(' ');
            f.Slots[int.Parse(w[0])] = Resources.Load<GridSlot>("Units/" + w[1]);
        }
        UnityEngine.Object.DontDestroyOnLoad(go);
    }

    [Theory]
    [InlineData("Crossbowman")]
    [InlineData("Flamer")]
    [InlineData("Bomber")]
    [InlineData("Mage")]
    [InlineData("Ninja")]
    [InlineData("Wizard")]
    [InlineData("Wolf")]
    [InlineData("Lancer")]
    [InlineData("Boar")]
    [InlineData("Helicopter")]
    [InlineData("Mole")]
    [InlineData("Shieldbearer")]
    public void Scratch(string unit)
    {
        Run("Desert", "1 " + unit + ", 2 " + unit + ", 3 " + unit, "2 Swordsman, 3 Archer");
    }

    [Theory]
    [InlineData("Desert", "0 Horse, 5 Knight", "0 Swordsman, 1 Swordsman")]
    [InlineData("Volcano", "2 Swordsman", "2 Swordsman, 3 Swordsman")]
    [InlineData("Desert", "2 Wizard", "2 Helicopter")]
    [InlineData("Desert", "2 Boar", "2 Swordsman, 3 Archer")]
    public void Scratch2(string scene, string left, string right)
    {
        Run(scene, left, right);
    }

    private void Run(string scene, string left, string right)
    {
        Battle(scene, left, right);
        for (int i = 0; i < 120; i++)
        {
            EngineLoop.Run(1f);
            _out.WriteLine(i + ": allies " + string.Join(" ", Manager.Instance.Allies.Select(c => c.name + "=" + c.lives + "@" + c.transform.position)) + " | enemies " + string.Join(" ", Manager.Instance.Enemies.Select(c => c.name + "=" + c.lives+ "@" + c.transform.position)));
            if (Manager.Instance.GameSet) break;
            foreach (var p in UnityEngine.Object.FindObjectsOfType<Projectile>()) _out.WriteLine("  shot " + p.name + "@" + p.transform.position + " fwd " + p.transform.forward);
            _out.WriteLine("  sm " + (ShooterManager.instance != null));
        }
        _out.WriteLine("set " + Manager.Instance.GameSet);
    }
}
