// Every kind of unit in battle, through the game's own Character and archer in a battle scene.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UnitKindsTests
{
    // The armies as the custom menu leaves them (a formation per team kept across the load), then
    // the battle scene's first frames; "2 Horse, 7 Knight" names units by slot.
    private static void Battle(string left, string right, string scene = "Desert")
    {
        TestGame.Launch();
        GameDatabase.Match = new GameDatabase.MatchSetup { Level = -1, Scene = scene, CostLimit = 100000 };
        Formation(BattleGrid.teamside.Player, left);
        Formation(BattleGrid.teamside.Enemy, right);
        SceneManager.LoadScene(scene);
        EngineLoop.Run(0.1f);
    }

    private static void Formation(BattleGrid.teamside team, string units)
    {
        GridFormation formation = new GameObject(team + "Formation").AddComponent<GridFormation>();
        formation.Team = team;
        formation.Slots = new GridSlot[15];
        foreach (string[] entry in units.Split(", ").Select(u => u.Split(' ')))
        {
            formation.Slots[int.Parse(entry[0])] = Resources.Load<GridSlot>("Units/" + entry[1]);
        }
        UnityEngine.Object.DontDestroyOnLoad(formation.gameObject);
    }

    private static Character Ally(string name) => Manager.Instance.Allies.First(c => c.name.StartsWith(name));

    // Units that stand and do no harm.
    private static void Still(params Character[] units)
    {
        foreach (Character c in units)
        {
            c.Agent.speed = 0;
            c.damage = 0;
        }
    }

    private static void RunUntil(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += EngineLoop.FrameTime)
        {
            EngineLoop.Step();
        }
        Assert.True(done(), "not in time");
    }

    [Theory]
    [InlineData("Medieval", "Crossbowman", null)]
    [InlineData("Modern", "Flamer", null)]
    [InlineData("Modern", "Bomber", null)]
    [InlineData("Medieval", "Mage", null)]
    [InlineData("Medieval", "Ninja", null)]
    [InlineData("Medieval", "Wizard", null)]
    [InlineData("Creatures", "Wolf", null)]
    [InlineData("Medieval", "Lancer", null)]
    [InlineData("Creatures", "Boar", null)]
    [InlineData("Modern", "Helicopter", null)]
    [InlineData("Medieval", "Knight", "Horse")]
    [InlineData("Creatures", "Mole", null)]
    [InlineData("Medieval", "Shieldbearer", null)]
    [InlineData("Creatures", "Dragon", null)]
    public void EachKindWearsDownAPlainArmyInACustomBattle(string category, string unit, string mount)
    {
        TestGame.Launch();
        TestGame.Click("MainPanel/CustomButton");
        if (mount != null)
        {
            Place("Creatures", mount, "GridA", 1, 2, 3);
        }
        Place(category, unit, "GridA", 6, 7, 8);
        Place("Medieval", "Swordsman", "GridB", 1, 2);
        TestGame.Click("CustomPanel/StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);
        RunUntil(() => SceneKit.Find("CustomModePanel") != null, 180f);
        Assert.True(Manager.Instance.Enemies.Count < 2);
    }

    private static void Place(string category, string unit, string grid, params int[] slots)
    {
        TestGame.Click("Categories/Category" + category, 0.1f);
        PointerInput.Click(SceneKit.FindAll("UnitButton(Clone)").First(b => b.GetComponentInChildren<Text>().text == unit));
        foreach (int slot in slots)
        {
            TestGame.Click(grid + "/Slot" + slot, 0.1f);
        }
    }

    // The attacker walks at two enemies standing one behind the other; at its first hit: was the
    // one behind hit too, did the attacker leap there, did it spend itself (blown into a ragdoll)? Nothing
    // else hurts it.
    [Theory]
    [InlineData("Swordsman", false, false, false)] // Instant: the first body on the ray
    [InlineData("Archer", false, false, false)] // Projectile, ray collision
    [InlineData("Helicopter", false, false, false)] // Projectile, thick collision, from the air
    [InlineData("Mole", false, false, false)] // Projectile with gravity, thrown level
    [InlineData("Crossbowman", false, false, false)] // Rigidbody: the bolt sticks in the first
    [InlineData("Flamer", false, false, false)] // DamageArea: the zone of its range
    [InlineData("Mage", true, false, false)] // InstantArea: everything in the circle
    [InlineData("Wizard", true, false, false)] // Beam: everything along the line
    [InlineData("Ninja", false, true, false)] // Teleport
    [InlineData("Bomber", true, false, true)] // Bomber
    public void EachShootModeHitsByItsRule(string unit, bool backHit, bool leaps, bool spent)
    {
        Battle("7 " + unit, "7 Swordsman, 12 Swordsman");
        Character attacker = Manager.Instance.Allies[0], front = Manager.Instance.Enemies[0], back = Manager.Instance.Enemies[1];
        Still(front, back);
        attacker.Archer.AccuracyMarginError = 0;
        float full = attacker.lives, leap = 0;
        Vector3 last = attacker.transform.position;
        RunUntil(() =>
        {
            leap = Mathf.Max(leap, (attacker.transform.position - last).magnitude);
            last = attacker.transform.position;
            return front.lives < 100 || back.lives < 100;
        }, 30f);
        Assert.True(front.lives < 100);
        Assert.Equal(backHit, back.lives < 100);
        Assert.Equal(leaps, leap > 1f);
        Assert.Equal(spent, attacker.lives < full);
        Assert.Equal(spent, attacker.Dead && attacker.GetComponent<Rigidbody>() != null);
    }

    // Once in reach of a standing enemy: StopMovement stays, CircleAround goes round it within
    // reach, PassThrough and Tackle run on past it.
    [Theory]
    [InlineData("Swordsman", "stays")]
    [InlineData("Wolf", "circles")]
    [InlineData("Lancer", "passes")]
    [InlineData("Boar", "passes")]
    public void EachAttackModeMovesByItsRule(string unit, string rule)
    {
        Battle("7 " + unit, "7 Swordsman");
        Character attacker = Manager.Instance.Allies[0], target = Manager.Instance.Enemies[0];
        Still(target);
        target.lives = 100000;
        RunUntil(() => attacker.Shooting, 20f);
        Vector3 start = attacker.transform.position;
        EngineLoop.Run(1.5f);
        Vector3 now = attacker.transform.position;
        Assert.Equal(rule == "stays", (now - start).magnitude < 0.1f);
        Assert.Equal(rule == "circles", (now - start).magnitude > 1f && (now - target.transform.position).magnitude < 3f);
        Assert.Equal(rule == "passes", now.z > target.transform.position.z + 3f);
    }

    // A ground enemy in front and a helicopter behind it, listed in that order.
    [Theory]
    [InlineData(Character.targetType.Ground, "Swordsman")]
    [InlineData(Character.targetType.Air, "Helicopter")]
    [InlineData(Character.targetType.GroundAndAir, "Swordsman")]
    [InlineData(Character.targetType.AirThenGround, "Helicopter")]
    public void TargetTypeChoosesBetweenGroundAndAir(Character.targetType type, string expected)
    {
        Battle("7 Swordsman", "7 Swordsman, 12 Helicopter");
        Character seeker = Manager.Instance.Allies[0];
        SceneKit.Set(seeker, "_targetType", type);
        Still(Manager.Instance.Allies.Concat(Manager.Instance.Enemies).ToArray());
        EngineLoop.Run(1.5f);
        Assert.StartsWith(expected, seeker.CurrentTarget.name);
    }

    // A push of 6 from behind slides the unit by what is left over its mass: (6 - mass)² / 20, and
    // a part of a frame's step.
    [Theory]
    [InlineData("Archer", 1.9f)] // mass 0
    [InlineData("Spearman", 0.87f)] // mass 2
    [InlineData("Cavalry", 0.23f)] // mass 4
    [InlineData("Horse", 0f)] // mass 20
    public void KnockbackFallsOffWithMass(string unit, float slide)
    {
        Battle("2 Swordsman", "2 " + unit);
        Character target = Manager.Instance.Enemies[0];
        Still(Manager.Instance.Allies[0], target);
        Vector3 start = target.transform.position;
        target.Damage(0f, start - Vector3.forward, 6f, 0f, 0f);
        EngineLoop.Run(1.5f);
        Assert.InRange((target.transform.position - start).magnitude, slide - 0.1f, slide + 0.1f);
    }

    // The attacker's share of the damage it deals comes back as health, up to its maximum.
    [Theory]
    [InlineData("Wolf", 50f, 65f)]
    [InlineData("Wolf", 100f, 110f)]
    [InlineData("Swordsman", 50f, 50f)]
    public void LifeStealHealsTheAttackerUpToItsMaximum(string unit, float before, float after)
    {
        Battle("2 " + unit, "2 Spearman");
        Character attacker = Manager.Instance.Allies[0], victim = Manager.Instance.Enemies[0];
        attacker.lives = before;
        victim.Damage(30f, victim.transform.position, 0f, 0f, 0f, attacker);
        Assert.Equal(after, attacker.lives);
    }

    // A unit able to ride that walks into a free horse takes its seat and the horse carries it on;
    // another walks through.
    [Theory]
    [InlineData("Knight", true)]
    [InlineData("Swordsman", false)]
    public void ARiderWalkingIntoAMountRidesIt(string unit, bool rides)
    {
        Battle("2 Horse, 7 " + unit, "2 Swordsman");
        Rideable horse = Ally("Horse").GetComponent<Rideable>();
        Still(Manager.Instance.Enemies[0]);
        Vector3 stable = horse.transform.position;
        EngineLoop.Run(3f);
        Assert.Equal(rides, Ally(unit).transform.parent == horse.Seat);
        Assert.Equal(rides, (horse.transform.position - stable).magnitude > 1f);
    }

    // An archer shoots at a unit walking slowly up to it: underground, the mover is out of reach;
    // the shield blocks the arrows and sends them back; a plain unit is hit.
    [Theory]
    [InlineData("Mole", false, false)]
    [InlineData("Shieldbearer", false, true)]
    [InlineData("Swordsman", true, false)]
    public void AbilitiesKeepArrowsOff(string unit, bool holderHurt, bool archerHurt)
    {
        Battle("2 " + unit, "2 Archer");
        Character holder = Manager.Instance.Allies[0], archer = Manager.Instance.Enemies[0];
        float full = holder.lives;
        Still(archer);
        archer.damage = 8;
        archer.Archer.AccuracyMarginError = 0;
        holder.Agent.speed = 1f;
        RunUntil(() => holder.Shooting || holder.lives < full, 30f);
        Assert.Equal(holderHurt, holder.lives < full);
        Assert.Equal(archerHurt, archer.lives < 60);
    }

    // A controlled Ninja with only an air enemy has no target and runs without an error; one facing an
    // enemy while its target stands to the side leaps to the one it faces.
    [Fact]
    public void AControlledTeleporterLeapsToTheEnemyItFaces()
    {
        Battle("7 Ninja", "7 Helicopter");
        Character ninja = Manager.Instance.Allies[0];
        Still(Manager.Instance.Enemies[0]);
        ninja.Controlled = true;
        var log = new System.IO.StringWriter();
        System.IO.TextWriter errors = Console.Error;
        Console.SetError(log);
        try { EngineLoop.Run(1f); } finally { Console.SetError(errors); }
        Assert.Null(ninja.CurrentTarget);
        Assert.DoesNotContain("NullReferenceException", log.ToString());

        Battle("7 Ninja", "7 Swordsman, 12 Swordsman");
        ninja = Manager.Instance.Allies[0];
        Character side = Manager.Instance.Enemies[0], faced = Manager.Instance.Enemies[1];
        Still(ninja, side, faced);
        ninja.Controlled = true;
        side.transform.position = ninja.transform.position + ninja.transform.right * 6f;
        faced.transform.position = ninja.transform.position + ninja.transform.forward * 9f;
        RunUntil(() => ninja.CurrentTarget == side, 3f);
        Input.SetButton("Fire1", true);
        EngineLoop.Run(0.3f);
        Input.SetButton("Fire1", false);
        Assert.InRange((faced.transform.position - ninja.transform.position).magnitude, 0f, 3f);
    }

    // Volcano's turrets fire pooled cannonballs across the field that hit the right-hand army only.
    [Fact]
    public void VolcanoTurretsShootTheRightHandArmy()
    {
        Battle("2 Swordsman", "0 Swordsman, 1 Swordsman, 2 Swordsman, 3 Swordsman, 4 Swordsman", "Volcano");
        Still(Manager.Instance.Allies.Concat(Manager.Instance.Enemies).ToArray());
        RunUntil(() => Manager.Instance.Enemies.Any(c => c.lives < 100f), 60f);
        Assert.Equal(100f, Manager.Instance.Allies[0].lives);
        Assert.True(PathologicalGames.PoolManager.Pools.ContainsKey("Cannonball"));
    }
}
