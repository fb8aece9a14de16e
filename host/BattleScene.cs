// Host's stand-in for the Unity battle scenes (Desert, Island, River, ... one per
// LevelBananaData.sceneNames name, all alike here): the ground, the main camera, the two spawn grids
// facing each other, the save holder, the Manager with its mesh bakers and audio, and the HUD canvas with the panels
// Manager finds by name and the buttons wired to UIManager, built as the scene file would hold them.
using System.Collections.Generic;
using BitBenderGames;
using DigitalOpus.MB.Core;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static class BattleScene
{
    // The battle's own tutorial (the menu's is MatchScene.TutorialId).
    public const int TutorialId = 2;
    // The ground is on the Default layer; Manager's taps raycast it.
    private const int GroundLayer = 0;
    // Formation slots: 3 rows of 5, row 0 in front. The front rows stand 20 apart.
    private const int Rows = 3, Columns = 5;
    private const float Spacing = 2.5f, FrontZ = 10f;

    public static void RegisterAll()
    {
        foreach (string name in System.Enum.GetNames(typeof(LevelBananaData.sceneNames)))
        {
            UnityEngine.SceneManagement.SceneManager.AddScene(name, Build);
        }
        UnityEngine.SceneManagement.SceneManager.AddScene("Volcano", () => { Build(); Turrets(); });
    }

    // The project's physics settings: a team's damage zones touch only the other team's units.
    private static void LayerCollisionMatrix(GameSetup setup)
    {
        for (int layer = 0; layer < 32; layer++)
        {
            Physics.IgnoreLayerCollision(setup.AllyDamageLayer.LayerIndex, layer, layer != setup.EnemyUnitLayer.LayerIndex);
            Physics.IgnoreLayerCollision(setup.EnemyDamageLayer.LayerIndex, layer, layer != setup.AllyUnitLayer.LayerIndex);
        }
    }

    // Area mode's grid of trigger cells over the field, with the rings the editor would have cached.
    private const int FieldCells = 8;
    private const float CellSize = 10f;

    private static void Field(Transform parent)
    {
        FieldManager field = Node("FieldManager", parent).AddComponent<FieldManager>();
        var grid = new FieldManager.GridPair[FieldCells];
        var areas = new List<FieldArea>();
        for (int x = 0; x < FieldCells; x++)
        {
            grid[x] = new FieldManager.GridPair { Pairs = new FieldArea[FieldCells] };
            for (int y = 0; y < FieldCells; y++)
            {
                GameObject cell = Node("Area" + x + "_" + y, field.transform);
                cell.transform.position = new Vector3((x + 0.5f - FieldCells / 2f) * CellSize, 0, (y + 0.5f - FieldCells / 2f) * CellSize);
                BoxCollider box = cell.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(CellSize, CellSize, CellSize);
                FieldArea area = cell.AddComponent<FieldArea>();
                area.Id = new Vector2(x, y);
                area.FieldManager = field;
                grid[x].Pairs[y] = area;
                areas.Add(area);
            }
        }
        field.AreaGrid = grid;
        field.Areas = areas.ToArray();
        foreach (FieldArea area in areas) { area.CacheLevels(); }
    }

    public static void Build()
    {
        GameSetup setup = Resources.Load<GameSetup>("GameSetup");
        GameDatabase database = Resources.Load<GameDatabase>("GameDatabase");
        LayerCollisionMatrix(setup);

        // The scene's own save holder (no settings controls here); it loads in Start, before
        // Manager's Start reads the upgrades and the team colour.
        Set(Node("SaveManager").AddComponent<SaveManager>(), "_gameSetup", setup);

        GameObject ground = Node("Ground");
        ground.tag = "Battle ground";
        ground.layer = GroundLayer;
        BoxCollider groundBox = ground.AddComponent<BoxCollider>();
        groundBox.size = new Vector3(200, 1, 200);
        groundBox.center = new Vector3(0, -0.5f, 0);

        // Sky view over the field, looking down at 45 degrees. The camera's components wake before
        // Manager, which clones the camera for the first-person view.
        GameObject cam = Node("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 28, -30);
        cam.transform.rotation = Quaternion.Euler(45, 0, 0);
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        cam.AddComponent<TouchInputController>();
        cam.AddComponent<MobileTouchCamera>();
        FlyCamera fly = cam.AddComponent<FlyCamera>();
        fly.JoystickPrefab = Resources.MakeAsset(() => Ui("FlyJoystick", null)).transform;
        // The sun keeps its angle to the view as the camera turns.
        GameObject sun = Node("Sun");
        sun.transform.position = new Vector3(0, 50, 0);
        sun.transform.rotation = Quaternion.Euler(50, -30, 0);
        TransformCopier sunFollow = sun.AddComponent<TransformCopier>();
        Set(sunFollow, "_target", cam.transform);
        Set(sunFollow, "_offset", true);
        ShakeCamera shake = cam.AddComponent<ShakeCamera>();
        Set(shake, "_cameraChild", Node("ShakePivot", cam.transform).transform);

        Grid("GridSpawnerPlayer", BattleGrid.teamside.Player, -FrontZ, 0);
        Grid("GridSpawnerEnemy", BattleGrid.teamside.Enemy, FrontZ, 180);

        // Manager wakes before UIManager, which reads its setup in Awake.
        GameObject managerGo = Node("Manager");
        Manager manager = managerGo.AddComponent<Manager>();
        Set(manager, "_gameSetup", setup);
        Set(manager, "_database", database);
        Set(manager, "_groundLayer", (LayerMask)(1 << GroundLayer));
        Set(manager, "_meshBakerPlayer", Baker("MeshBakerPlayer", managerGo.transform));
        Set(manager, "_meshBakerEnemy", Baker("MeshBakerEnemy", managerGo.transform));
        Set(manager, "_tapUnitStep", 1);
        Set(manager, "_tapOnUnit", new TutorialManager.Tutorial.TargetType(null, 2f, "Tap one of your units to watch the battle through its eyes.", TutorialManager.Tutorial.TargetType.descriptionPosition.Top, false));

        Field(managerGo.transform);

        GameObject audioGo = Node("ManagerAudio");
        audioGo.AddComponent<AudioSource>().loop = true;
        ManagerAudio audio = audioGo.AddComponent<ManagerAudio>();
        var channels = new AudioSource[4];
        for (int i = 0; i < channels.Length; i++) { channels[i] = Node("Channel" + i, audioGo.transform).AddComponent<AudioSource>(); }
        Set(audio, "_audios", channels);
        Set(audio, "_priorityChannel", Node("Priority", audioGo.transform).AddComponent<AudioSource>());
        Set(audio, "_songs", new[] { Clip("BattleMusic") });

        Transform canvas = Ui("HUD", null).transform;
        canvas.gameObject.AddComponent<Canvas>();
        UIManager ui = Node("UIManager").AddComponent<UIManager>();
        Set(ui, "_controllingJoystickPrefab", Resources.MakeAsset(() => Ui("UnitJoystick", null)));

        // In-game panel: Manager hides it in Start and shows it once both armies stand.
        Transform game = Ui("Game panel", canvas).transform;
        Set(manager, "_playerUnitsLabel", Label("Allies label", game, "ALLIES"));
        Set(manager, "_enemyUnitsLabel", Label("Enemies label", game, "ENEMIES"));
        Label("Player castle strength text", game);
        Label("Enemy castle strength text", game);
        Bar("Player castle strength bar", game, "3C78DC");
        Bar("Enemy castle strength bar", game, "DC3C3C");
        GameObject pausePanel = Ui("PausePanel", canvas, false);
        Button pause = Btn("Pause", game, "PAUSE", ui, "Pause", true);
        On(pause.onClick, pausePanel, "SetActive", true);
        Button special = Btn("SpecialA", game, null, ui, "PickSpecial", 1);
        Set(manager, "_specialAButton", special);
        Set(manager, "_exitFPSButton", Btn("ExitFPS", game, "EXIT", ui, "ExitFpsMode").gameObject);
        Set(manager, "_thirdPersonButton", Btn("ThirdPerson", game, "3RD PERSON", ui, "ThirdMode").gameObject);
        Set(ui, "_controlUnitButton", Btn("ControlUnit", game, "CONTROL", ui, "ControlUnit").gameObject);
        Set(ui, "_healthbar", Sld("Health", game));
        Set(ui, "_shootRate", Sld("ShootRate", game));
        Set(ui, "_crosshair", Img("Crosshair", game).gameObject);
        Set(ui, "_hitmark", Ui("Hitmark", game).AddComponent<Animator>());

        Btn("Resume", pausePanel.transform, "RESUME", ui, "Pause", false);
        On(pausePanel.transform.Find("Resume").GetComponent<Button>().onClick, pausePanel, "SetActive", false);
        Btn("Quit", pausePanel.transform, "LEVELS", ui, "LevelsMenu");
        // The free camera toggle, the restart and the quit of the game.
        Btn("Fly", game, "FLY", ui, "FlyMode");
        Button restart = Btn("Restart", pausePanel.transform, "RESTART", ui, "Pause", false);
        On(restart.onClick, ui, "RestartScene");
        Btn("ExitGame", pausePanel.transform, "QUIT GAME", manager, "endGame");

        // Result panels, found by name and hidden by Manager.Start.
        var gold = new List<Text>();
        Transform win = Ui("Victory panel", canvas).transform;
        Label("Title", win, "VICTORY!");
        gold.Add(Label("GoldGain", win));
        Set(manager, "_experienceGainText", Label("ExpGain", win));
        Set(manager, "_goldGainText", gold[0]);
        Btn("NextLevel", win, "NEXT LEVEL", ui, "NextLevelMenu");
        Btn("Rematch", win, "REPLAY", ui, "RematchLevel");
        Btn("Levels", win, "LEVELS", ui, "LevelsMenu");

        Transform lose = Ui("Game over panel", canvas).transform;
        Label("Title", lose, "DEFEAT");
        gold.Add(Label("GoldGain", lose));
        Btn("Rematch", lose, "RETRY", ui, "RematchLevel");
        Btn("Levels", lose, "LEVELS", ui, "LevelsMenu");
        Set(ui, "_gainedGoldTexts", gold.ToArray());

        Transform custom = Ui("CustomModePanel", canvas).transform;
        Label("CustomWinner", custom);
        Btn("Rematch", custom, "REMATCH", ui, "RematchCustom");
        Btn("Menu", custom, "MENU", ui, "OpenScene", "MatchScene");

        Transform multi = Ui("MultiplayerPanel", canvas).transform;
        Label("MultiplayerWinner", multi);
        Label("MultiplayerGoldAmount", multi);
        Btn("Continue", multi, "CONTINUE", ui, "MultiplayerMenu");
        Btn("Home", multi, "HOME", ui, "MultiplayerHome");

        GameObject rankGo = Ui("RankUpPanel", canvas);
        RankUpPanel rank = rankGo.AddComponent<RankUpPanel>();
        rank._multiplayerRankUpText = Label("RankUp", rankGo.transform, "RANK UP!").gameObject;
        rank._multiplayerRankDownText = Label("RankDown", rankGo.transform, "RANK DOWN").gameObject;
        rank.icon = Img("Icon", rankGo.transform);
        rank.rankName = Label("RankName", rankGo.transform);
        rank.pointsText = Label("Points", rankGo.transform);
        rank.unitLimit = Label("UnitLimit", rankGo.transform);
        rank.goldReward = Label("GoldReward", rankGo.transform);
        rank.weeklyReward = Label("WeeklyReward", rankGo.transform);
        Btn("Close", rankGo.transform, "OK", rankGo, "SetActive", false);

        Tutorial(canvas, ui);
    }

    // Volcano's field: turrets along its west edge fire pooled cannonballs across the field at the
    // right-hand army (the enemy grid's), through the scene's ShooterManager.
    private static void Turrets()
    {
        GameSetup setup = Resources.Load<GameSetup>("GameSetup");
        GameObject go = Node("ShooterManager");
        Shooter shooter = Node("Turrets", go.transform).AddComponent<Shooter>();
        var muzzles = new Transform[9];
        for (int i = 0; i < muzzles.Length; i++)
        {
            muzzles[i] = Node("Muzzle" + i, shooter.transform).transform;
            muzzles[i].position = new Vector3(-20, 1, (i - 4) * 2.5f);
            muzzles[i].rotation = Quaternion.Euler(0, 90, 0);
        }
        Set(shooter, "_projectile", Resources.Load<Projectile>("Prefabs/Cannonball"));
        Set(shooter, "_targetsLayer", setup.AllyTargetLayer);
        Set(shooter, "_damage", 10f);
        Set(shooter, "_projectileLifeTime", 3f);
        Set(shooter, "_knockbackForce", 2f);
        Set(shooter, "_points", muzzles);
        Set(shooter, "_rate", 0.5f);
        Set(shooter, "_accuracy", 0.98f);
        go.AddComponent<ShooterManager>().shooters = new[] { shooter };
    }

    // A spawn grid: slot i is row i / 5 (0 in front), column i % 5, laid out toward its own back.
    private static void Grid(string name, BattleGrid.teamside team, float z, float yaw)
    {
        GameObject go = Node(name);
        go.transform.position = new Vector3(0, 0, z);
        go.transform.rotation = Quaternion.Euler(0, yaw, 0);
        var points = new Transform[Rows * Columns];
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = Node("Spawn" + i, go.transform).transform;
            points[i].localPosition = new Vector3((i % Columns - (Columns - 1) / 2f) * Spacing, 0, -(i / Columns) * Spacing);
        }
        BattleGrid grid = go.AddComponent<BattleGrid>();
        Set(grid, "_team", team);
        Set(grid, "_spawnPoints", points);
    }

    private static MB3_MultiMeshBaker Baker(string name, Transform parent)
    {
        MB3_MultiMeshBaker baker = Node(name, parent).AddComponent<MB3_MultiMeshBaker>();
        baker.textureBakeResults = ScriptableObject.CreateInstance<MB2_TextureBakeResults>();
        baker.textureBakeResults.resultMaterial = new Material(new Shader());
        return baker;
    }

    private static void Bar(string name, Transform parent, string rgb)
    {
        Img(name, parent, Sprite("Bar", rgb)).fillAmount = 1f;
    }

    // The battle tutorial: a word on the battle, the tap-a-unit step Manager inserts at
    // _tapUnitStep, then the first-person view. Its events go to UIManager as the scene wires them.
    private static void Tutorial(Transform canvas, UIManager ui)
    {
        GameObject go = Ui("Tutorial", canvas);
        go.AddComponent<CanvasGroup>();
        TutorialManager manager = go.AddComponent<TutorialManager>();
        Ui<TutorialTarget>("Target", go.transform).gameObject.AddComponent<Image>();
        Set(go.GetComponentInChildren<TutorialTarget>(), "_speed", 4f);
        Set(manager, "_description", Label("Description", go.transform));
        Set(manager, "_foreground", Img("Foreground", go.transform));

        var tutorial = new TutorialManager.Tutorial();
        Set(tutorial, "_name", "Battle");
        Set(tutorial, "_id", TutorialId);
        Set(tutorial, "_targets", new List<TutorialManager.Tutorial.TargetType>
        {
            Step("Your army fights on its own: it seeks out the enemy and attacks."),
            Step("You are looking through your unit's eyes; the battle waits. Tap to go on."),
        });
        var onContinue = new TutorialManager.Tutorial.TutorialEvent();
        onContinue.AddPersistentListener(ui.TutorialListener);
        var onFinish = new TutorialManager.Tutorial.TutorialEvent();
        On(onFinish, ui, "Pause", false);
        onFinish.AddPersistentListener(ui.AddFinishedTutorial);
        // Taps on units wait for the tap-on-unit step (Manager.TutorialListener enables them).
        var onStart = new TutorialManager.Tutorial.TutorialEvent();
        On(onStart, ui, "EnableClicks", false);
        Set(tutorial, "_onStart", onStart);
        Set(tutorial, "_onContinue", onContinue);
        Set(tutorial, "_onFinish", onFinish);
        Set(manager, "_tutorials", new[] { tutorial });

        // The first-person view's exit button adds its own step after the view's, once it first
        // shows in a running tutorial.
        TutorialStep exitStep = canvas.Find("Game panel/ExitFPS").gameObject.AddComponent<TutorialStep>();
        Set(exitStep, "_onlyAfterStarted", true);
        Set(exitStep, "_stepNumber", 3);
        Set(exitStep, "_step", new TutorialManager.Tutorial.TargetType(exitStep.transform, 1f, "Tap EXIT to go back to the sky view.", TutorialManager.Tutorial.TargetType.descriptionPosition.Top, true));
    }

    private static TutorialManager.Tutorial.TargetType Step(string text)
    {
        return new TutorialManager.Tutorial.TargetType(null, 1f, text, TutorialManager.Tutorial.TargetType.descriptionPosition.Bottom, false);
    }
}
