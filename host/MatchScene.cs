// Host's stand-in for the Unity scene "MatchScene" (the main menu): builds in code what the scene
// file would hold, with serialized fields and persistent listeners set as the editor would. No game
// rule lives here; objects are created in the order their Start must run (SaveManager before
// MainMenu, MainMenu before the grid and shop).
using System;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// Build is the only public member; every helper below builds one piece, wires its fields and
/// listeners, and returns the component that Build then hands to another object's field.
/// </summary>
public static class MatchScene
{
    // Cells of each formation grid: the level formations (data/Formations) hold 15.
    public const int SlotCount = 15;
    // The one menu tutorial: the level list and the grid insert their steps into it.
    public const int TutorialId = 1;
    // The walkthrough's opening tutorial (PLAY), list index 0, which MainMenu.StartTutorial starts.
    public const int WelcomeTutorialId = 3;

    /// <summary>
    /// Build makes everything new on each call and never looks for objects that already exist, so a
    /// second call would create a second canvas, SaveManager, Shop and GridUI alongside the first.
    /// </summary>
    public static void Build()
    {
        // The three assets are loaded once and shared. The same setup goes to SaveManager,
        // MainMenu and the debug panel, and the same mpSettings goes to the lobby, the
        // PhotonManager prefab and the right-hand match panel.
        GameSetup setup = Resources.Load<GameSetup>("GameSetup");
        GameDatabase database = Resources.Load<GameDatabase>("GameDatabase");
        MultiplayerSettings mpSettings = Resources.Load<MultiplayerSettings>("MultiplayerSettings");

        // The canvas has no parent, so it sits at the scene root; every panel, the top bar and the
        // popups are created under it.
        Transform canvas = Ui("Canvas", null).transform;
        canvas.gameObject.AddComponent<Canvas>();

        // Tutorial overlay: awake before MainMenu, which finds it and hides it.
        GameObject tutorialGo = Ui("Tutorial", canvas);
        // The overlay gets a CanvasGroup as well as the TutorialManager.
        tutorialGo.AddComponent<CanvasGroup>();
        TutorialManager tutorial = tutorialGo.AddComponent<TutorialManager>();
        // The highlight target is a child of the overlay with an Image, so the
        // GetComponentInChildren call just below finds this TutorialTarget.
        Ui<TutorialTarget>("Target", tutorialGo.transform).gameObject.AddComponent<Image>();
        // The highlight slides onto a target in a quarter second.
        Set(tutorialGo.GetComponentInChildren<TutorialTarget>(), "_speed", 4f);
        // The description label and the foreground image are children of the overlay, so they show
        // and hide with it.
        Set(tutorial, "_description", Label("Description", tutorialGo.transform));
        Set(tutorial, "_foreground", Img("Foreground", tutorialGo.transform));

        // Save data: its Start (the load) runs first.
        GameObject saveGo = Node("SaveManager");
        // SaveManager sits at the scene root, apart from the canvas, and gets the shared
        // GameSetup.
        SaveManager save = saveGo.AddComponent<SaveManager>();
        Set(save, "_gameSetup", setup);
        // The SfxTest child carries its own AudioSource beside RandomSfx; SaveManager keeps a
        // reference to it as _sfxTest.
        GameObject sfxTest = Node("SfxTest", saveGo.transform);
        sfxTest.AddComponent<AudioSource>();
        // With a single entry in _effects, any pick RandomSfx makes is the Click clip.
        RandomSfx sfx = sfxTest.AddComponent<RandomSfx>();
        Set(sfx, "_effects", new[] { Clip("Click") });
        Set(save, "_sfxTest", sfx);

        // This is the campaign tutorial. Its id TutorialId (1) is also its position in the
        // _tutorials array set further down, after the welcome tutorial at 0.
        var tutorialData = new TutorialManager.Tutorial();
        Set(tutorialData, "_name", "Campaign");
        Set(tutorialData, "_id", TutorialId);
        // Its own step is a grid cell (added below); LevelsUI inserts the first level at 0 and GridUI
        // the first unit at 1.
        var campaignSteps = new System.Collections.Generic.List<TutorialManager.Tutorial.TargetType>();
        // The list is passed now but filled later: the grid cell it points at does not exist until
        // the formation panel is built. Because the same list instance is stored, the later Add
        // reaches this tutorial.
        Set(tutorialData, "_targets", campaignSteps);
        Set(tutorialData, "_onStart", new TutorialManager.Tutorial.TutorialEvent());
        Set(tutorialData, "_onContinue", new TutorialManager.Tutorial.TutorialEvent());
        var onFinish = new TutorialManager.Tutorial.TutorialEvent();
        // Finishing the campaign tutorial records it in the save, the same way the welcome
        // tutorial is recorded below.
        onFinish.AddPersistentListener(save.AddFinishedTutorial);
        Set(tutorialData, "_onFinish", onFinish);

        // Main menu and its panels.
        GameObject menuGo = Ui("MainMenu", canvas);
        // The main menu object gets an AudioSource next to MainMenu; the click, slot and purchase
        // clips are assigned to MainMenu below.
        menuGo.AddComponent<AudioSource>();
        MainMenu menu = menuGo.AddComponent<MainMenu>();
        // Only the main panel is created open. The other six start inactive, and PanelButtons and
        // MainMenu switch between them.
        UIPanel mainPanel = Panel("MainPanel", menuGo.transform, true);
        UIPanel levelsPanel = Panel("LevelsPanel", menuGo.transform);
        UIPanel formationPanel = Panel("FormationPanel", menuGo.transform);
        UIPanel customPanel = Panel("CustomPanel", menuGo.transform);
        UIPanel shopPanel = Panel("ShopPanel", menuGo.transform);
        UIPanel settingsPanel = Panel("SettingsPanel", menuGo.transform);
        UIPanel multiPanel = Panel("MultiplayerPanel", menuGo.transform);
        // The main panel is stored as MainMenu's _gameTitle.
        Set(menu, "_gameTitle", mainPanel);
        Set(menu, "_levelsModePanel", levelsPanel);
        Set(menu, "_customMatchPanel", customPanel);
        Set(menu, "_levelFormationPanel", formationPanel);
        Set(menu, "_database", database);
        Set(menu, "_setup", setup);
        // Three solid sprites made from hex colours mark unlocked, next and locked levels.
        Set(menu, "_unlockedLevelIcon", Sprite("LevelUnlocked", "4CAF50"));
        Set(menu, "_nextLevelIcon", Sprite("LevelNext", "FFC107"));
        Set(menu, "_lockedLevelIcon", Sprite("LevelLocked", "757575"));
        Set(menu, "_UISound", Clip("Click"));
        Set(menu, "_unitSlotSound", Clip("Slot"));
        Set(menu, "_purchaseSound", Clip("Purchase"));
        // DebugPanel is passed as a lambda that captures setup; when it runs is left to
        // Resources.MakeAsset.
        Set(menu, "_debugMenu", Resources.MakeAsset(() => DebugPanel(setup)));

        // Main panel: the menu's doors.
        Transform main = mainPanel.transform;
        // PLAY uses PanelBtn's default function, OpenPanel, targeting the levels panel.
        PanelBtn("PlayButton", main, "PLAY", levelsPanel);
        // The custom button is kept because GridUI.SetupCustom is added to its click later, after
        // the PanelButton's Press.
        Button custom = PanelBtn("CustomButton", main, "CUSTOM BATTLE", customPanel);
        PanelBtn("MultiplayerButton", main, "MULTIPLAYER", multiPanel);
        PanelBtn("ShopButton", main, "SHOP", shopPanel);
        PanelBtn("SettingsButton", main, "SETTINGS", settingsPanel);
        // Achievements is a plain Btn, not a PanelButton: its click calls
        // AchievementsButton.ShowAchievements and opens no panel.
        Button achievements = Btn("AchievementsButton", main, "ACHIEVEMENTS");
        On(achievements.onClick, achievements.gameObject.AddComponent<AchievementsButton>(), "ShowAchievements");
        // BuildHelp needs main for its "?" button and canvas for the popup itself.
        BuildHelp(main, canvas);

        // The walkthrough opens with PLAY; once it is tapped, the campaign tutorial goes on in the
        // levels panel.
        var welcome = new TutorialManager.Tutorial();
        Set(welcome, "_name", "Welcome");
        Set(welcome, "_id", WelcomeTutorialId);
        // main.Find("PlayButton") only works because PanelBtn created a child of main with exactly
        // that name a few lines up; if the name changes, Find returns null and the step has no
        // target.
        Set(welcome, "_targets", new System.Collections.Generic.List<TutorialManager.Tutorial.TargetType> { Step(main.Find("PlayButton"), "Welcome, commander! Tap PLAY to choose a battle.") });
        Set(welcome, "_onStart", new TutorialManager.Tutorial.TutorialEvent());
        Set(welcome, "_onContinue", new TutorialManager.Tutorial.TutorialEvent());
        var welcomeFinish = new TutorialManager.Tutorial.TutorialEvent();
        welcomeFinish.AddPersistentListener(save.AddFinishedTutorial);
        // The 1 passed to StartTutorial is the campaign tutorial's place in the _tutorials array,
        // and it equals TutorialId. Keep the two in step if the array is reordered. SaveManager
        // records the welcome tutorial before this call, because listeners run in the order they
        // were added.
        On(welcomeFinish, menu, "StartTutorial", 1);
        Set(welcome, "_onFinish", welcomeFinish);
        // The array order is fixed: welcome at index 0 (WelcomeTutorialId 3) and campaign at index
        // 1 (TutorialId 1).
        Set(tutorial, "_tutorials", new[] { welcome, tutorialData });

        // Levels panel.
        Transform levels = levelsPanel.transform;
        // LevelsUI sits on the levels panel itself, so it is active only while that panel is open.
        LevelsUI levelsUI = levelsPanel.gameObject.AddComponent<LevelsUI>();
        Transform pages = Ui("Pages", levels).transform;
        // The page and the level button are templates that LevelsUI receives. The cast assumes Ui
        // makes a RectTransform; any other transform would throw.
        RectTransform pageTemplate = (RectTransform)Ui("Page", pages).transform;
        GameObject levelGo = Btn("LevelButton", pageTemplate, null).gameObject;
        LevelButton levelButton = levelGo.AddComponent<LevelButton>();
        Set(levelButton, "_numberText", Label("Number", levelGo.transform));
        Set(levelButton, "_beatenIndicator", Img("Beaten", levelGo.transform).gameObject);
        Set(levelButton, "_lockIcon", Img("Lock", levelGo.transform).gameObject);
        // The level button also carries a PanelButton pointing at the formation panel, so the same
        // tap selects the level and opens the formation panel.
        PanelButton levelOpens = levelGo.AddComponent<PanelButton>();
        Set(levelOpens, "_panelToOpen", formationPanel);
        // Persistent listeners run in the order they are added, so LevelButton.Press runs before
        // the PanelButton opens the formation panel.
        On(levelGo.GetComponent<Button>().onClick, levelButton, "Press");
        On(levelGo.GetComponent<Button>().onClick, levelOpens, "Press");
        GameObject navi = Ui("PageNavigator", levels);
        PageNavigator pageNavi = navi.AddComponent<PageNavigator>();
        Set(pageNavi, "_start", Img("PageStart", navi.transform).gameObject);
        Set(pageNavi, "_middle", Img("PageMiddle", navi.transform).gameObject);
        Set(pageNavi, "_end", Img("PageEnd", navi.transform).gameObject);
        Set(pageNavi, "_indicator", (RectTransform)Img("Indicator", navi.transform).transform);
        Set(levelsUI, "_levelButtonTemplate", levelButton);
        Set(levelsUI, "_pageTemplate", pageTemplate);
        // Eight level buttons go on each page.
        Set(levelsUI, "_levelsPerPage", 8);
        Set(levelsUI, "_pageNavi", pageNavi);
        // Both arrows call SwitchPage: false for the previous page, true for the next.
        Set(levelsUI, "_backButton", Btn("PreviousPageButton", levels, "<", levelsUI, "SwitchPage", false).gameObject);
        Set(levelsUI, "_nextButton", Btn("NextPageButton", levels, ">", levelsUI, "SwitchPage", true).gameObject);
        // LevelsUI adds its step to the tutorial with id TutorialId. The step is made with a null
        // target, which it gets from nothing here.
        Set(levelsUI, "_tutorialId", TutorialId);
        Set(levelsUI, "_tutorialStep", Step("Pick the first level"));
        BackHome(levels);
        Set(menu, "_levelsUI", levelsUI);

        // Formation panel (levels and multiplayer): the player grid, the unit list, the start.
        Transform formation = formationPanel.transform;
        // The level name text is passed as a one-element array.
        Text levelName = Label("LevelName", formation);
        Text enemyText = Label("EnemyNames", formation);
        TypedText enemyNames = enemyText.gameObject.AddComponent<TypedText>();
        // _delayPerWords is set to 0.02 on the typing effect for the enemy names.
        Set(enemyNames, "_delayPerWords", 0.02f);
        Set(menu, "_levelNameTexts", new[] { levelName });
        Set(menu, "_enemyNames", enemyNames);
        // The grid's Animator is handed to GridUI as _animator further down.
        GameObject grid = Ui("Grid", formation);
        grid.AddComponent<Animator>();
        // Player grid cells call GridSlotButton.Set; the opponent cells in the custom panel call
        // SetOpponent.
        GridSlotButton[] gridIcons = Slots(grid.transform, "Set");
        // gridIcons[2] is the third of the fifteen cells (indices 0 to 14). This is the campaign
        // tutorial's own step, added after the two inserted by LevelsUI and GridUI.
        campaignSteps.Add(Step(gridIcons[2].transform, "Tap a cell of the grid to place the unit there."));
        Slider cost = Sld("CostSlider", formation);
        Text costText = Label("CostText", formation);
        // The returned MatchMenuPanel gets GridUI assigned later, and the unit template goes to
        // GridUI as _unitButtonTemplate.
        MatchMenuPanel unitMenu = UnitMenu(formation, false, out GridUIUnitButton unitTemplate);
        GameObject specials = Ui("Specials", formation);
        // Passing "Equip" makes the grid's special a Button that calls Equip, with no buy button;
        // the shop copy passes null and gets one.
        SpecialShopButton specialTemplate = SpecialItem("SpecialButton", specials.transform, "Equip");
        // The single-player and multiplayer right-hand panels share the same spot. Single starts
        // active and multi starts inactive (false), and both are handed to MultiplayerMenu below.
        GameObject singleRight = Ui("SinglePlayerRight", formation);
        Text singleText = Label("SinglePlayerText", formation, "SINGLE PLAYER");
        Btn("StartButton", singleRight.transform, "START");
        // multiRight is filled in near the end of Build by BuildMultiplayerRight, once GridUI and
        // the unit menu exist.
        GameObject multiRight = Ui("MultiplayerRight", formation, false);
        BackHome(formation);

        // Custom battle panel: both teams' grids.
        Transform customT = customPanel.transform;
        // Each team grid gets its own Animator, which GridUI later receives as _teamAAnimator and
        // _teamBAnimator.
        GameObject gridA = Ui("GridA", customT);
        gridA.AddComponent<Animator>();
        GameObject gridB = Ui("GridB", customT);
        gridB.AddComponent<Animator>();
        GridSlotButton[] gridIconsA = Slots(gridA.transform, "Set");
        GridSlotButton[] gridIconsB = Slots(gridB.transform, "SetOpponent");
        Text teamACost = Label("TeamACost", customT);
        Text teamBCost = Label("TeamBCost", customT);
        Text sceneName = Label("SceneName", customT);
        // The custom unit menu is not kept here; it is found again later with
        // GetComponentsInChildren so GridUI can be assigned to it.
        UnitMenu(customT, true, out GridUIUnitButton customTemplate);
        BackHome(customT);

        // Shop panel: templates the Shop clones, the ad reward button.
        Transform shopT = shopPanel.transform;
        // These four shop cards are only templates: the Shop receives them as its _...Template
        // fields and clones them.
        ShopButton unitShop = ShopItem("UnitTemplate", Ui("Units", shopT).transform);
        ShopButton epicShop = ShopItem("EpicTemplate", Ui("Epics", shopT).transform);
        UpgradeShopButton upgradeShop = UpgradeItem(Ui("Upgrades", shopT).transform);
        SpecialShopButton specialShop = SpecialItem("SpecialTemplate", Ui("Specials", shopT).transform, null);
        // The gold-pack template fills icon, gold, bonus and price labels, and its click calls
        // IAPButton.Buy.
        GameObject iapGo = Btn("IAPTemplate", Ui("GoldPacks", shopT).transform, null).gameObject;
        IAPButton iap = iapGo.AddComponent<IAPButton>();
        Set(iap, "_icon", Img("Icon", iapGo.transform));
        Set(iap, "_gold", Label("Gold", iapGo.transform));
        Set(iap, "_bonus", Label("Bonus", iapGo.transform));
        Set(iap, "_price", Label("Price", iapGo.transform));
        On(iapGo.GetComponent<Button>().onClick, iap, "Buy");
        // The ad button gets a CanvasGroup as well as the AdsButton.
        Button adsBtn = Btn("AdsButton", shopT, null);
        adsBtn.gameObject.AddComponent<CanvasGroup>();
        AdsButton ads = adsBtn.gameObject.AddComponent<AdsButton>();
        // This reward of 100 matches the Shop's own _adsGoldReward set below.
        Set(ads, "_reward", 100);
        Set(ads, "_rewardText", Label("Reward", adsBtn.transform));
        On(adsBtn.onClick, ads, "ShowAd");
        // The loading label is passed to the Shop as _loadingPanel.
        GameObject shopLoading = Label("Loading", shopT, "LOADING STORE").gameObject;
        // The no-ads offer, priced by the store once it answers.
        Button noAdsBtn = Btn("NoAdsButton", shopT, "NO ADS");
        // The no-ads IAPButton sets only _price and calls BuyStringId instead of Buy; the Shop
        // receives it through _noAdsButtons.
        IAPButton noAds = noAdsBtn.gameObject.AddComponent<IAPButton>();
        Set(noAds, "_price", Label("Price", noAdsBtn.transform));
        On(noAdsBtn.onClick, noAds, "BuyStringId");
        // The store's restore button is for iOS only.
        Btn("RestoreButton", shopT, "RESTORE").gameObject.AddComponent<DestroyIfNotIOS>();
        // Every panel except the main one gets Back and Home buttons through BackHome.
        BackHome(shopT);

        // Settings panel: volumes and grid zoom, saved through SaveManager.
        Transform settingsT = settingsPanel.transform;
        // Each control's change goes straight to SaveManager: SetMusic, SetSfx and SetGridZoom.
        Slider music = Sld("MusicSlider", settingsT);
        music.onValueChanged.AddPersistentListener(save.SetMusic);
        Slider sfxSlider = Sld("SfxSlider", settingsT);
        sfxSlider.onValueChanged.AddPersistentListener(save.SetSfx);
        Toggle zoom = Tgl("ZoomGridToggle", settingsT, "ZOOM GRID");
        zoom.onValueChanged.AddPersistentListener(save.SetGridZoom);
        // SaveManager also holds the controls and their value labels, which its UpdateUI fills.
        Set(save, "_musicSlider", music);
        Set(save, "_musicText", Label("MusicValue", settingsT));
        Set(save, "_sfxSlider", sfxSlider);
        Set(save, "_sfxText", Label("SfxValue", settingsT));
        Set(save, "_zoomGrid", zoom);
        // Opening the options restores their controls from the save.
        On(main.Find("SettingsButton").GetComponent<Button>().onClick, save, "UpdateUI");
        BackHome(settingsT);

        // Multiplayer lobby.
        MultiplayerMenu multi = BuildMultiplayer(multiPanel, mpSettings, formationPanel);
        // The two right-hand panels are public fields, not serialized private ones, so they are
        // assigned directly.
        multi.multiplayerRightPanel = multiRight;
        multi.singlePlayerRightPanel = singleRight;
        Set(menu, "_multiplayerMenu", multi);

        // Top bar: gold, current flag (opens the picker), team colour.
        Transform top = Ui("TopBar", canvas).transform;
        Text gold = Label("GoldText", top);
        // DataDisplayer sits on the top bar and gets one Element that links SaveManager's Gold
        // data to the gold label.
        DataDisplayer goldDisplay = top.gameObject.AddComponent<DataDisplayer>();
        Set(goldDisplay, "_elements", Elements(gold));
        // The flag button is stored in MainMenu as _currentFlag; its click listeners are added
        // after the flag picker exists.
        Button currentFlag = Btn("CurrentFlag", top, null);
        Set(menu, "_currentFlag", currentFlag);
        Set(menu, "_currentTeamColor", Img("TeamColor", top));

        // Flag picker.
        GameObject flags = Ui("FlagsPanel", canvas, false);
        // The flag list scrolls through a ScrollRect and has AutoScroll on the same object.
        GameObject flagList = Ui("Flags", flags.transform);
        flagList.AddComponent<ScrollRect>();
        flagList.AddComponent<AutoScroll>();
        Button flagBtn = Btn("FlagTemplate", flagList.transform, null);
        FlagButton flagTemplate = flagBtn.gameObject.AddComponent<FlagButton>();
        // Picking a flag runs FlagButton.Press first, then hides the picker.
        On(flagBtn.onClick, flagTemplate, "Press");
        On(flagBtn.onClick, flags, "SetActive", false);
        Btn("CloseButton", flags.transform, "X", flags, "SetActive", false);
        // The current-flag button opens the picker first, then calls StartTutorial(false).
        On(currentFlag.onClick, flags, "SetActive", true);
        // MainMenu.Start clicks the flag on the first launch only: that starts the walkthrough.
        On(currentFlag.onClick, menu, "StartTutorial", false);
        Set(menu, "_flagsPanel", flags);
        Set(menu, "_flagTemplate", flagTemplate);
        // BuildTeamColors puts the colour blocks and the hue picker inside the flags panel, so
        // they hide with it.
        BuildTeamColors(flags.transform, menu);

        // Rent/buy popup for a shop unit.
        GameObject rentGo = Ui("RentPanel", canvas, false);
        RentPanel rent = rentGo.AddComponent<RentPanel>();
        Set(rent, "_name", Label("Name", rentGo.transform));
        Set(rent, "_description", Label("Description", rentGo.transform));
        Set(rent, "_icon", Img("Icon", rentGo.transform));
        // Each price label is a child of its own button: BuyIAP, RentGold or BuyGold on the
        // RentPanel.
        Set(rent, "_iapPrice", Label("IAPPrice", Btn("BuyIAPButton", rentGo.transform, null, rent, "BuyIAP").transform));
        Set(rent, "_rentPrice", Label("RentPrice", Btn("RentButton", rentGo.transform, null, rent, "RentGold").transform));
        Set(rent, "_goldPrice", Label("GoldPrice", Btn("BuyGoldButton", rentGo.transform, null, rent, "BuyGold").transform));
        // The close button only deactivates the popup.
        Btn("CloseButton", rentGo.transform, "X", rentGo, "SetActive", false);
        Set(menu, "_rentPanel", rent);

        // Stat help popup and the message box, saved hidden.
        GameObject statGo = Ui("StatInfo", canvas, false);
        // The stat popup is stored in MainMenu as _statInfoPopup.
        StatInfo statInfo = statGo.AddComponent<StatInfo>();
        Set(statInfo, "_title", Label("Title", statGo.transform));
        Set(statInfo, "_description", Label("Description", statGo.transform));
        Set(statInfo, "_icon", Img("Icon", statGo.transform));
        Set(menu, "_statInfoPopup", statInfo);
        // The message box is stored as a GameObject; its OK button only hides it again.
        GameObject messageGo = Ui("MessageBox", canvas, false);
        Set(menu, "_messageContainer", messageGo);
        Set(menu, "_messageText", Label("Message", messageGo.transform));
        Btn("OkButton", messageGo.transform, "OK", messageGo, "SetActive", false);

        // Formations kept into the battle, and the grid controller.
        GridFormation player = Formation("PlayerFormation", BattleGrid.teamside.Player);
        GridFormation enemy = Formation("EnemyFormation", BattleGrid.teamside.Enemy);
        // The two formations are made at the scene root, apart from the canvas, each with its team
        // side. GridUI is also a root object.
        GridUI gridUI = Node("GridUI").AddComponent<GridUI>();
        Set(gridUI, "_playerFormation", player);
        Set(gridUI, "_enemyFormation", enemy);
        Set(gridUI, "_emptySlot", Sprite("EmptySlot", "FFFFFF"));
        // GridUI gets the Animators created earlier with the grids, looked up by GetComponent.
        Set(gridUI, "_animator", grid.GetComponent<Animator>());
        Set(gridUI, "_gridIcons", gridIcons);
        Set(gridUI, "_unitButtonTemplate", unitTemplate);
        Set(gridUI, "_specialButtonTemplate", specialTemplate);
        Set(gridUI, "_costSlider", cost);
        Set(gridUI, "_costText", costText);
        Set(gridUI, "_teamAAnimator", gridA.GetComponent<Animator>());
        Set(gridUI, "_teamBAnimator", gridB.GetComponent<Animator>());
        Set(gridUI, "_gridIconsA", gridIconsA);
        Set(gridUI, "_gridIconsB", gridIconsB);
        Set(gridUI, "_customUnitButtonTemplate", customTemplate);
        Set(gridUI, "_teamACostText", teamACost);
        Set(gridUI, "_teamBCostText", teamBCost);
        Set(gridUI, "_customSceneText", sceneName);
        // Step number 1 is where GridUI inserts its step into tutorial TutorialId, after
        // LevelsUI's at 0.
        Set(gridUI, "_tutorialId", TutorialId);
        Set(gridUI, "_stepNumber", 1);
        Set(gridUI, "_tutorialStep", Step("Tap a unit to pick it for your army."));
        // The formation panel's unit menu is linked to GridUI directly, since it was returned
        // earlier.
        unitMenu.gridUI = gridUI;
        // true includes inactive objects. The custom panel starts inactive, so without it the
        // search would find no MatchMenuPanel.
        foreach (MatchMenuPanel m in customT.GetComponentsInChildren<MatchMenuPanel>(true)) { m.gridUI = gridUI; }
        // Find("StartButton") relies on the name given when the single-player START button was
        // made.
        On(singleRight.transform.Find("StartButton").GetComponent<Button>().onClick, gridUI, "StartBattle");
        // The custom battle button already opens the custom panel through its PanelButton;
        // SetupCustom(true) runs after that.
        On(custom.onClick, gridUI, "SetupCustom", true);
        // "Random" is passed to SetSceneCustom just like a map name.
        Btn("RandomSceneButton", customT, "RANDOM MAP", gridUI, "SetSceneCustom", "Random");
        Btn("StartButton", customT, "START", gridUI, "StartCustomBattle");
        // Custom panel: the team cost bars, one button a map, the map shown before any pick
        // (GridUI's own first map), and the warning an empty side triggers.
        Set(gridUI, "_teamACostSlider", Sld("TeamACostSlider", customT));
        // The cost bars are created here, after the custom panel's other children.
        Set(gridUI, "_teamBCostSlider", Sld("TeamBCostSlider", customT));
        Transform maps = Ui("Maps", customT).transform;
        // Each name in LevelBananaData.sceneNames gives one button named "Map" plus the name,
        // labelled in upper case, that calls SetSceneCustom with the name as written. Adding a
        // value to the enum adds a button with no other change here.
        foreach (string map in Enum.GetNames(typeof(LevelBananaData.sceneNames))) { Btn("Map" + map, maps, map.ToUpper(), gridUI, "SetSceneCustom", map); }
        // The label is set by hand to the map GridUI starts on, so it matches before any pick.
        sceneName.text = "Desert";
        // The warning animator sits on its own object under the canvas, outside the custom panel.
        Set(gridUI, "_gridWarning", Ui("GridWarning", canvas).AddComponent<Animator>());
        // The right-hand panel is built last because it needs the unit menu and the grid object
        // made above.
        BuildMultiplayerRight(multiRight, mpSettings, formationPanel, unitMenu, grid, singleText.gameObject);

        // The shop (its templates sit in the shop panel) and the services kept across scenes.
        Shop shop = Node("Shop").AddComponent<Shop>();
        // The Shop is a root object that clones the templates built in the shop panel.
        Set(shop, "_buyUnitTemplate", unitShop);
        Set(shop, "_buyEpicUnitTemplate", epicShop);
        Set(shop, "_upgradeTemplate", upgradeShop);
        Set(shop, "_specialTemplate", specialShop);
        Set(shop, "_iapButtonTemplate", iap);
        Set(shop, "_adsGoldReward", 100);
        Set(shop, "_loadingPanel", shopLoading);
        Set(menu, "_shop", shop);
        // The shop's own ad button.
        Btn("ShopAdButton", shopT, "WATCH AD", shop, "ShowAd");
        // _noAdsButtons is an array, though only one button is listed.
        Set(shop, "_noAdsButtons", new[] { noAds });
        // Find("RestoreButton") works only while the button exists: DestroyIfNotIOS may remove it,
        // which is a case this Find does not check.
        On(shopT.Find("RestoreButton").GetComponent<Button>().onClick, shop, "RestorePurchases");
        // SocialManager gets the same GameDatabase as MainMenu; PlayFabManager gets no fields
        // here.
        Set(Node("SocialManager").AddComponent<SocialManager>(), "_database", database);
        Node("PlayFabManager").AddComponent<PlayFabManager>();
    }

    // How to play: a paged popup whose buttons play the click sound; its coin is a UI piece loaded
    // from Resources.
    private static void BuildHelp(Transform main, Transform canvas)
    {
        // The popup starts inactive; only the "?" button on the main panel opens it.
        GameObject help = Ui("HelpPanel", canvas, false);
        Pager pager = help.AddComponent<Pager>();
        string[] texts = { "Place your units on the grid.", "Each unit costs coins; win battles to earn more.", "Tap a unit in battle to see through its eyes." };
        var pages = new GameObject[texts.Length];
        // The pages are named Page1 to Page3, with i + 1 so the names count from one while the
        // array counts from zero.
        for (int i = 0; i < texts.Length; i++) { pages[i] = Label("Page" + (i + 1), help.transform, texts[i]).gameObject; }
        // pages[1] is the second page, the one about coins, so that is where the coin loader goes.
        Set(Ui<ResourceLoader>("CoinLoader", pages[1].transform), "_resource", "UI/Coin.prefab");
        Set(pager, "_pages", pages);
        // Sounding adds the click sound to each button; its listener is added after the pager's
        // own call.
        Set(pager, "_previousButton", Sounding(Btn("Previous", help.transform, "<", pager, "Previous")).gameObject);
        Set(pager, "_nextButton", Sounding(Btn("Next", help.transform, ">", pager, "Next")).gameObject);
        Set(pager, "_closeButton", Sounding(Btn("Close", help.transform, "CLOSE", help, "SetActive", false)).gameObject);
        // The "?" button goes under the main panel, not under the popup, so it can be reached
        // while the popup is closed.
        Sounding(Btn("HelpButton", main, "?", help, "SetActive", true));
    }

    // Under the flags: the team colour blocks, one a step of each opaque gradient, each sending
    // its colour to MainMenu.SetTeamColor; and the colour picker's hue strip, whose colour the
    // example receiver shows as hex (it needs the main camera).
    private static void BuildTeamColors(Transform flags, MainMenu menu)
    {
        // The builder takes one template block and the colour groups; how it lays them out is left
        // to ColorBlocksBuilder.
        GameObject blocks = Ui("Colors", flags);
        ColorBlocksBuilder builder = blocks.AddComponent<ColorBlocksBuilder>();
        ColorBlock block = Img("ColorBlock", blocks.transform).gameObject.AddComponent<ColorBlock>();
        var selected = new ColorBlock.ColorEvent();
        // Every block's selection event passes its colour to MainMenu.SetTeamColor.
        selected.AddPersistentListener(menu.SetTeamColor);
        Set(block, "_OnSelected", selected);
        Set(builder, "_template", block);
        // Red is at both ends so the hue gradient closes its loop. These seven keys stay within
        // Unity's limit of eight colour keys per Gradient.
        Color[] hues = { Color.red, new Color(1, 1, 0), Color.green, Color.cyan, Color.blue, Color.magenta, Color.red };
        // The hue gradient gets 6 blocks and the black-to-white gradient gets 4.
        Set(builder, "_colors", new[] { ColorGroup(hues, 6), ColorGroup(new[] { new Color(0, 0, 0), Color.white }, 4) });

        // The Hue strip has a Draggable and a ColorHuePicker. Find("Hue") on the next line relies
        // on that name, and the strip is sized 100 by 20.
        GameObject picker = Ui("HuePicker", flags);
        Ui<Draggable>("Hue", picker.transform).gameObject.AddComponent<ColorHuePicker>();
        ((RectTransform)picker.transform.Find("Hue")).sizeDelta = new Vector2(100, 20);
        Set(picker.AddComponent<ColorPicker>(), "_receiver", Ui<ExampleColorReceiver>("Hex", picker.transform).gameObject);
        // The "MainCamera" tag is what lets Camera.main find this camera.
        GameObject cam = Node("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
    }

    // A gradient through the colours at even steps, opaque throughout.
    private static ColorBlocksBuilder.ColorGroup ColorGroup(Color[] colors, int blocks)
    {
        // ColorGroup needs at least two colours, so the last key lands at time 1; both calls pass
        // two or more.
        var keys = new GradientColorKey[colors.Length];
        // Keys are spaced evenly. With the seven hues, key i sits at i/6: yellow at about 0.167,
        // blue at about 0.667, and red again at 1.
        for (int i = 0; i < colors.Length; i++) { keys[i] = new GradientColorKey(colors[i], i / (colors.Length - 1f)); }
        var range = new Gradient();
        // A single alpha key of 1 at time 0 keeps the whole gradient opaque.
        range.SetKeys(keys, new[] { new GradientAlphaKey(1, 0) });
        var group = new ColorBlocksBuilder.ColorGroup();
        Set(group, "_colorsRange", range);
        Set(group, "_blocks", blocks);
        return group;
    }

    private static Button Sounding(Button b)
    {
        // Sounding returns the same button, so it can wrap a Btn call inline.
        UIEvent e = b.gameObject.AddComponent<UIEvent>();
        Set(e, "_audio", Clip("Click"));
        On(b.onClick, e, "PlayAudio");
        return b;
    }

    // The in-game options prefab: a panel slid in from the left edge by dragging its handle.
    private static DebugMenu DebugPanel(GameSetup setup)
    {
        // The debug menu has its own Canvas and no parent, separate from the scene canvas.
        GameObject go = Ui("DebugMenu", null);
        go.AddComponent<Canvas>();
        DebugMenu d = go.AddComponent<DebugMenu>();
        RectTransform c = (RectTransform)Ui("Container", go.transform).transform;
        // The container starts at -400, which equals _maxLeft, so the panel starts slid out to the
        // left; _maxRight 0 is fully open.
        c.anchoredPosition = new Vector2(-400, 0);
        Img("Handle", c).gameObject.AddComponent<DebugMenuDragger>();
        Set(d, "_container", c);
        // The drag limits must match the start position above: moving one without the other leaves
        // the panel starting partly open.
        Set(d, "_maxLeft", -400f);
        Set(d, "_maxRight", 0f);
        Set(d, "_autoOpenDelta", 5f);
        Set(d, "_autoOpenSpeed", 60f);
        Set(d, "_minOpenSpeed", 20f);
        Set(d, "_setup", setup);
        // Each toggle forwards its value to a DebugMenu method and is also stored in a field.
        // AraMode is the method name as it stands.
        Set(d, "_unitControlling", DebugToggle("UnitControl", c, d.UnitControl));
        Set(d, "_areaMode", DebugToggle("AreaMode", c, d.AraMode));
        Set(d, "_shadows", DebugToggle("DisableShadows", c, d.Shadows));
        Set(d, "_animators", DebugToggle("DisableAnimators", c, d.Animators));
        Set(d, "_targetKill", DebugToggle("TargetKill", c, d.TargetKill));
        // The FPS toggle is wired but not stored in any field.
        DebugToggle("ShowFPS", c, d.DisplayFPS);
        // With wholeNumbers set as max > 2: CloneAmount (0 to 10) and FrameRate (10 to 60) snap to
        // integers, while TargetFrequency (0.1 to 2) and Resolution (0.25 to 1) stay fractional.
        Set(d, "_cloneAmount", DebugSlider("CloneAmount", c, 0, 10, d.CloneAmount));
        Set(d, "_targetFrequency", DebugSlider("TargetFrequency", c, 0.1f, 2, d.TargetFrequency));
        Set(d, "_framerate", DebugSlider("FrameRate", c, 10, 60, d.FrameRate));
        Set(d, "_resolution", DebugSlider("Resolution", c, 0.25f, 1, d.SetResolution));
        Btn("ReloadButton", c, "RELOAD", d, "ReloadScene");
        Btn("UnloadButton", c, "UNLOAD", d, "UnloadAssets");
        Text fpsText = Label("FPS", go.transform);
        FPSCounter fps = fpsText.gameObject.AddComponent<FPSCounter>();
        // The counter's colours run from red at 0 to green at 1, fully opaque.
        var colors = new Gradient();
        colors.SetKeys(new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.green, 1) }, new[] { new GradientAlphaKey(1, 0) });
        Set(fps, "_text", fpsText);
        Set(fps, "_colors", colors);
        Set(d, "_fps", fpsText.gameObject);
        return d;
    }

    private static Toggle DebugToggle(string name, Transform parent, UnityEngine.Events.UnityAction<bool> wrapper)
    {
        // The label is the name in upper case, so "UnitControl" shows as "UNITCONTROL".
        Toggle t = Tgl(name, parent, name.ToUpper());
        t.onValueChanged.AddPersistentListener(wrapper);
        return t;
    }

    // A slider with its value label following it.
    private static Slider DebugSlider(string name, Transform parent, float min, float max, UnityEngine.Events.UnityAction<float> wrapper)
    {
        // The bounds are set before the listener is added.
        Slider s = Sld(name, parent);
        s.minValue = min;
        s.maxValue = max;
        // A maximum of exactly 2 still counts as fractional.
        s.wholeNumbers = max > 2;
        s.onValueChanged.AddPersistentListener(wrapper);
        Label("Value", s.transform).gameObject.AddComponent<SliderText>();
        return s;
    }

    private static UIPanel Panel(string name, Transform parent, bool openByDefault = false)
    {
        // Panels other than the first are saved inactive; MainMenu opens them.
        UIPanel p = Ui<UIPanel>(name, parent, openByDefault);
        // The same flag sets both the starting active state and UIPanel's _openByDefault, so the
        // two always agree.
        Set(p, "_openByDefault", openByDefault);
        return p;
    }

    private static Button PanelBtn(string name, Transform parent, string label, UIPanel open, PanelButton.buttonFuntion fn = PanelButton.buttonFuntion.OpenPanel)
    {
        // The PanelButton's Press is the first listener on the button; callers add any others
        // after it.
        Button b = Btn(name, parent, label);
        PanelButton pb = b.gameObject.AddComponent<PanelButton>();
        Set(pb, "_panelToOpen", open);
        Set(pb, "_buttonFunction", fn);
        On(b.onClick, pb, "Press");
        return b;
    }

    private static void BackHome(Transform panel)
    {
        // Back and Home pass a null panel, since BackPanel and HomePanel work without a target.
        PanelBtn("BackButton", panel, "BACK", null, PanelButton.buttonFuntion.BackPanel);
        PanelBtn("HomeButton", panel, "HOME", null, PanelButton.buttonFuntion.HomePanel);
    }

    private static TutorialManager.Tutorial.TargetType Step(string text)
    {
        // Both Step overloads pass the same 1f, Bottom and true; only the target differs, which is
        // null here.
        return new TutorialManager.Tutorial.TargetType(null, 1f, text, TutorialManager.Tutorial.TargetType.descriptionPosition.Bottom, true);
    }

    private static TutorialManager.Tutorial.TargetType Step(Transform target, string text)
    {
        return new TutorialManager.Tutorial.TargetType(target, 1f, text, TutorialManager.Tutorial.TargetType.descriptionPosition.Bottom, true);
    }

    // SlotCount cells "Slot0".."Slot14", each a Button calling GridSlotButton.<method>.
    private static GridSlotButton[] Slots(Transform grid, string method)
    {
        // The array is sized by SlotCount, so it always lines up with the slots of a Formation.
        var slots = new GridSlotButton[SlotCount];
        for (int i = 0; i < SlotCount; i++)
        {
            Button b = Btn("Slot" + i, grid, null);
            slots[i] = b.gameObject.AddComponent<GridSlotButton>();
            // The slot's icon is the button's own Image, not a separate child.
            Set(slots[i], "_icon", b.image);
            On(b.onClick, slots[i], method);
        }
        return slots;
    }

    private static GridFormation Formation(string name, BattleGrid.teamside team)
    {
        // A fresh array of SlotCount slots is set, one for each grid cell.
        GridFormation f = Node(name).AddComponent<GridFormation>();
        f.Team = team;
        f.Slots = new GridSlot[SlotCount];
        return f;
    }

    // Category toggles (MatchMenuPanel) and the unit list with its toggle template.
    private static MatchMenuPanel UnitMenu(Transform panel, bool custom, out GridUIUnitButton template)
    {
        // All category toggles share one ToggleGroup, so only one category is on at a time.
        GameObject cats = Ui("Categories", panel);
        ToggleGroup catGroup = cats.AddComponent<ToggleGroup>();
        MatchMenuPanel menu = cats.AddComponent<MatchMenuPanel>();
        menu.toggleGroup = catGroup;
        menu.isCustom = custom;
        // Enum.GetValues gives one toggle per GridSlot.category, named "Category" plus the value
        // and labelled with it in upper case.
        foreach (GridSlot.category c in Enum.GetValues(typeof(GridSlot.category)))
        {
            Toggle t = Tgl("Category" + c, cats.transform, c.ToString().ToUpper(), catGroup);
            CategorySwitch cs = t.gameObject.AddComponent<CategorySwitch>();
            cs.category = c;
            t.onValueChanged.AddPersistentListener(cs.OnToggleChange);
            // The null check means only the first category's toggle is stored in menu.toggle.
            if (menu.toggle == null) { menu.toggle = t; }
        }
        GameObject units = Ui("Units", panel);
        // The unit template gets its own ToggleGroup on the Units list, separate from the
        // categories.
        Toggle ut = Tgl("UnitButton", units.transform, null, units.AddComponent<ToggleGroup>());
        template = ut.gameObject.AddComponent<GridUIUnitButton>();
        template.toggle = ut;
        Set(template, "_stats", Stats(ut.gameObject));
        ut.onValueChanged.AddPersistentListener(template.OnToggleChanged);
        return menu;
    }

    // Stat panel on go: name, icon, cost and the main stats.
    private static StatsDisplayer Stats(GameObject go)
    {
        // The base stat panel holds name, icon, cost, damage, health and speed; ShopStats adds to
        // it.
        StatsDisplayer s = go.AddComponent<StatsDisplayer>();
        Set(s, "_name", Label("Name", go.transform));
        Set(s, "_icon", Img("Icon", go.transform));
        Set(s, "_cost", Label("Cost", go.transform));
        Set(s, "_damage", Label("Damage", go.transform));
        Set(s, "_health", Label("Health", go.transform));
        Set(s, "_speed", Label("Speed", go.transform));
        return s;
    }

    // A shop card's stat panel: every stat, each holding for its help (StatHelp, in the database's
    // Stats order). Knockback, area damage and life steal sit in rows that hide when zero.
    private static StatsDisplayer ShopStats(GameObject go)
    {
        // Stats runs first, so the paths Speed, Damage, Health and Cost exist for the StatHelp
        // loop.
        StatsDisplayer s = Stats(go);
        Set(s, "_rate", Label("Rate", go.transform));
        Set(s, "_range", Label("Range", go.transform));
        Set(s, "_accuracy", Label("Accuracy", go.transform));
        // These three labels sit inside their own Row objects so each whole row can be hidden.
        Set(s, "_knockback", Label("Knockback", Ui("KnockbackRow", go.transform).transform));
        Set(s, "_areaDamage", Label("AreaDamage", Ui("AreaDamageRow", go.transform).transform));
        Set(s, "_lifeSteal", Label("LifeSteal", Ui("LifeStealRow", go.transform).transform));
        Image epic = Img("Epic", go.transform);
        Label("Text", epic.transform, "EPIC");
        Set(s, "_epicIcon", epic);
        // Each path's position is the stat index given to StatHelp. For example "Cost" is at 8 and
        // "LifeStealRow/LifeSteal" is at 9, so this order must stay in step with the database's
        // Stats order.
        string[] helped = { "Speed", "Damage", "Rate", "Health", "Range", "Accuracy", "KnockbackRow/Knockback", "AreaDamageRow/AreaDamage", "Cost", "LifeStealRow/LifeSteal" };
        for (int i = 0; i < helped.Length; i++)
        {
            // Find takes a path. A path that names no child returns null, and .gameObject then
            // throws, so every entry must match a label created above.
            Set(go.transform.Find(helped[i]).gameObject.AddComponent<StatHelp>(), "_stat", i);
        }
        return s;
    }

    private static ShopButton ShopItem(string name, Transform parent)
    {
        // The card is a plain UI object; only its BuyButton and InfoButton are Buttons.
        GameObject go = Ui(name, parent);
        ShopButton s = go.AddComponent<ShopButton>();
        Set(s, "_icon", Img("Icon", go.transform));
        Set(s, "_name", Label("Name", go.transform));
        // The buy button calls ShopButton.Buy, and its price label sits inside it.
        Button buy = Btn("BuyButton", go.transform, null, s, "Buy");
        Set(s, "_price", Label("Price", buy.transform));
        Set(s, "_buyButton", buy);
        Set(s, "_stats", ShopStats(Ui("Stats", go.transform)));
        // The "?" button calls ShopButton.Options.
        Btn("InfoButton", go.transform, "?", s, "Options");
        return s;
    }

    private static UpgradeShopButton UpgradeItem(Transform parent)
    {
        // The upgrade card shares the shop card's icon, name and buy layout, but adds level and
        // amount texts and stars.
        GameObject go = Ui("UpgradeTemplate", parent);
        UpgradeShopButton u = go.AddComponent<UpgradeShopButton>();
        Set(u, "_icon", Img("Icon", go.transform));
        Set(u, "_name", Label("Name", go.transform));
        Set(u, "_upgradeLevelText", Label("Level", go.transform));
        Set(u, "_upgradeAmountText", Label("Amount", go.transform));
        // There are three stars, each made inactive and given a "*" label.
        var stars = new GameObject[3];
        for (int i = 0; i < stars.Length; i++) { stars[i] = Img("Star" + (i + 1), go.transform).gameObject; stars[i].SetActive(false); }
        foreach (GameObject star in stars) { Label("Text", star.transform, "*"); }
        Set(u, "_upgradeStars", stars);
        Button buy = Btn("BuyButton", go.transform, null, u, "Buy");
        Set(u, "_upgradePriceText", Label("Price", buy.transform));
        Set(u, "_buyButton", buy);
        // A full stat panel is built under the card but not passed to UpgradeShopButton.
        ShopStats(Ui("Stats", go.transform));
        return u;
    }

    // A special: in the shop with its buy button, in the grid as a Button calling method.
    private static SpecialShopButton SpecialItem(string name, Transform parent, string method)
    {
        // The special is itself a Button in both uses.
        Button b = Btn(name, parent, null);
        SpecialShopButton s = b.gameObject.AddComponent<SpecialShopButton>();
        Set(s, "_icon", Img("Icon", b.transform));
        Set(s, "_name", Label("Name", b.transform));
        Set(s, "_description", Label("Description", b.transform));
        // A non-null method means the grid variant: the click calls that method and the card
        // returns without a buy button or price.
        if (method != null)
        {
            On(b.onClick, s, method);
            return s;
        }
        // Only the shop variant (method null) gets a nested BuyButton calling Buy, with its price
        // label inside.
        Button buy = Btn("BuyButton", b.transform, null, s, "Buy");
        Set(s, "_price", Label("Price", buy.transform));
        Set(s, "_buyButton", buy);
        return s;
    }

    // DataDisplayer's private Element class, built as the serializer would.
    private static Array Elements(Text gold)
    {
        // The Element type is private, so it is found by name through reflection. If it were
        // renamed, GetNestedType would return null and CreateInstance would throw.
        Type type = typeof(DataDisplayer).GetNestedType("Element", System.Reflection.BindingFlags.NonPublic);
        // The true argument lets CreateInstance use a non-public parameterless constructor.
        object e = Activator.CreateInstance(type, true);
        Set(e, "_data", SaveManager.DataSet.Gold);
        Set(e, "_text", gold);
        // The array's element type is Element, not object, so it can be assigned to a field of
        // type Element[].
        Array a = Array.CreateInstance(type, 1);
        a.SetValue(e, 0);
        return a;
    }

    private static MultiplayerMenu BuildMultiplayer(UIPanel panel, MultiplayerSettings settings, UIPanel gridPanel)
    {
        // MultiplayerMenu uses public fields, assigned directly rather than through Set.
        Transform p = panel.transform;
        MultiplayerMenu m = panel.gameObject.AddComponent<MultiplayerMenu>();
        // PhotonPrefab returns the registered prefab, not a scene instance.
        m.photonPrefab = PhotonPrefab(settings);
        m.multiplayerSettings = settings;
        m.gridPanel = gridPanel;
        m.statusImage = Img("StatusImage", p);
        m.statusText = Label("Status", p);
        m.displayNameText = Label("DisplayName", p);
        m.pointsText = Label("Points", p);
        m.rankDescription = Label("Rank", p);
        m.rankImage = Img("RankImage", p);
        m.winLossText = Label("WinLoss", p);
        // RANKED, BET and CHANGE NAME call MultiplayerMenu methods by name.
        Btn("RankedButton", p, "RANKED", m, "OnRankedPressed");
        Btn("BetButton", p, "BET", m, "ShowBetting");
        Btn("ChangeNameButton", p, "CHANGE NAME", m, "ChangeNickname");
        // All three login buttons call TryConnect; they are kept separately as reconnect,
        // logInGoogle and logInIOS.
        m.reconnect = Btn("ReconnectButton", p, "RECONNECT", m, "TryConnect").gameObject;
        m.logInGoogle = Btn("LogInGoogleButton", p, "SIGN IN", m, "TryConnect").gameObject;
        m.logInIOS = Btn("LogInIOSButton", p, "SIGN IN", m, "TryConnect").gameObject;
        // The three region toggles share one ToggleGroup, so only one region is on at a time.
        ToggleGroup regions = Ui("Regions", p).AddComponent<ToggleGroup>();
        m.regionBest = Tgl("RegionBest", regions.transform, "BEST", regions);
        m.regionEU = Tgl("RegionEU", regions.transform, "EU", regions);
        m.regionUS = Tgl("RegionUS", regions.transform, "US", regions);
        m.regionBest.onValueChanged.AddPersistentListener(m.RegionBest);
        m.regionEU.onValueChanged.AddPersistentListener(m.RegionEU);
        m.regionUS.onValueChanged.AddPersistentListener(m.RegionUS);

        // Waiting for an opponent.
        m.loadingPanel = Ui("LoadingPanel", p);
        // The cancel button is stored as a GameObject and calls OnCancel.
        m.spinner = Img("Spinner", m.loadingPanel.transform);
        m.infoText = Label("Info", m.loadingPanel.transform);
        m.loadingCloseButton = Btn("CancelButton", m.loadingPanel.transform, "CANCEL", m, "OnCancel").gameObject;

        // Nickname entry.
        m.displayNamePanel = Ui("DisplayNamePanel", p, false);
        // The nickname box starts inactive; OK calls OnNicknameEntered.
        m.displayNameInputField = Field("NameInput", m.displayNamePanel.transform);
        m.displayNameErrorText = Label("Error", m.displayNamePanel.transform);
        m.displayNameOKButton = Btn("OkButton", m.displayNamePanel.transform, "OK", m, "OnNicknameEntered");

        // Wager.
        m.bettingWindow = Ui("BettingWindow", p);
        // The bet slider uses whole numbers and has a minimum of 1; its maximum is left to
        // whatever Sld or MultiplayerMenu sets.
        m.bettingSlider = Sld("BetSlider", m.bettingWindow.transform);
        m.bettingSlider.wholeNumbers = true;
        m.bettingSlider.minValue = 1;
        // The slider is wired with On, the string-named form, unlike the other sliders, which use
        // AddPersistentListener.
        On(m.bettingSlider.onValueChanged, m, "OnSliderChanged");
        m.bettingText = Label("BetAmount", m.bettingWindow.transform);
        Btn("PlaceBetButton", m.bettingWindow.transform, "BET", m, "OnBettingPressed");
        Btn("CloseButton", m.bettingWindow.transform, "X", m.bettingWindow, "SetActive", false);

        // Question box (invites, friend requests).
        GameObject box = Ui("YesNoBox", p);
        // The yes/no box's Question label is assigned to its public text field.
        m.yesNoBox = box.AddComponent<YesNoBox>();
        m.yesNoBox.text = Label("Question", box.transform);
        Btn("YesButton", box.transform, "YES", m.yesNoBox, "AnswerYes");
        Btn("NoButton", box.transform, "NO", m.yesNoBox, "AnswerNo");

        // Friends: list with its entry template, and the finder.
        GameObject friendsGo = Ui("Friends", p);
        // The friend list and the finder share one FriendListViewer, so the finder can reach the
        // list.
        FriendListViewer viewer = friendsGo.AddComponent<FriendListViewer>();
        viewer.contentPanel = (RectTransform)Ui("Content", friendsGo.transform).transform;
        viewer.loadingText = Label("Loading", friendsGo.transform, "LOADING").gameObject;
        // The entry template is a child of the content panel it will be cloned into.
        GameObject friendGo = Ui("FriendTemplate", viewer.contentPanel);
        FriendPanel friend = friendGo.AddComponent<FriendPanel>();
        // Each friend entry points back at the lobby; its invite button calls FriendPanel.Invite.
        friend.multiplayerMenu = m;
        friend.friendName = Label("Name", friendGo.transform);
        friend.inviteButton = Btn("InviteButton", friendGo.transform, "INVITE", friend, "Invite");
        friend.waitingImage = Img("Waiting", friendGo.transform);
        Label("Text", friend.waitingImage.transform, "WAITING");
        viewer.friendPrefab = friend;
        GameObject finderGo = Ui("FriendFinder", p, false);
        FriendFinder finder = finderGo.AddComponent<FriendFinder>();
        finder.inputField = Field("NameInput", finderGo.transform);
        finder.errorMessage = Label("Error", finderGo.transform);
        finder.okButton = Btn("OkButton", finderGo.transform, "ADD", finder, "OnNicknameEntered");
        finder.viewer = viewer;
        // The finder takes the list's place; a found friend brings the list back (FriendFinder), as does closing.
        Button addFriend = Btn("AddFriendButton", friendsGo.transform, "ADD FRIEND", finderGo, "SetActive", true);
        On(addFriend.onClick, friendsGo, "SetActive", false);
        Button closeFinder = Btn("CloseButton", finderGo.transform, "X", finderGo, "SetActive", false);
        On(closeFinder.onClick, friendsGo, "SetActive", true);
        Btn("CloseButton", friendsGo.transform, "X", friendsGo, "SetActive", false);
        m.friendListViewer = viewer;
        Btn("FriendsButton", p, "FRIENDS", friendsGo, "SetActive", true);

        // Leaderboard with its entry template.
        GameObject boardGo = Ui("Leaderboard", p);
        // The leaderboard panel is stored in MultiplayerMenu as leaderboard and opened by its own
        // button.
        LeaderboardUI board = boardGo.AddComponent<LeaderboardUI>();
        board.loading = Label("Loading", boardGo.transform, "LOADING").gameObject;
        ToggleGroup tabs = Ui("Tabs", boardGo.transform).AddComponent<ToggleGroup>();
        board.global = Tgl("GlobalToggle", tabs.transform, "GLOBAL", tabs);
        board.global.onValueChanged.AddPersistentListener(board.ShowGlobal);
        Tgl("AroundMeToggle", tabs.transform, "AROUND ME", tabs).onValueChanged.AddPersistentListener(board.ShowAroundPlayer);
        board.scrollRect = Ui<ScrollRect>("Scroll", boardGo.transform);
        // viewoport is the field name as it stands.
        board.viewoport = (RectTransform)Ui("Viewport", board.scrollRect.transform).transform;
        board.contentPanel = (RectTransform)Ui("Content", board.viewoport).transform;
        // Ten rows fit in the view, which the around-player scroll reckons with.
        board.viewoport.sizeDelta = new Vector2(600, 400);
        // The entry template lives in the content panel, like the friend template.
        GameObject entryGo = Ui("EntryTemplate", board.contentPanel);
        LeaderboardEntry entry = entryGo.AddComponent<LeaderboardEntry>();
        entry.nameText = Label("Name", entryGo.transform);
        entry.scoreText = Label("Score", entryGo.transform);
        entry.rectTransform = (RectTransform)entryGo.transform;
        // A 600 by 40 row and the 600 by 400 view give 400 / 40 = 10 rows, so the two heights must
        // change together.
        entry.rectTransform.sizeDelta = new Vector2(600, 40);
        board.entryPrefab = entry;
        Btn("CloseButton", boardGo.transform, "X", boardGo, "SetActive", false);
        m.leaderboard = boardGo;
        Btn("LeaderboardButton", p, "LEADERBOARD", boardGo, "SetActive", true);

        // The lobby gets Back and Home like the other panels.
        BackHome(p);
        return m;
    }

    // The ready/countdown panel shown in the formation panel during a multiplayer match.
    private static void BuildMultiplayerRight(GameObject go, MultiplayerSettings settings, UIPanel formation, MatchMenuPanel unitMenu, GameObject grid, GameObject singleText)
    {
        // The panel's public fields are assigned directly; matchPanel is the panel object itself.
        Transform t = go.transform;
        MultiplayerRightPanel r = go.AddComponent<MultiplayerRightPanel>();
        r.multiplayerSettings = settings;
        r.matchPanel = go;
        r.opponentName = Label("OpponentName", t);
        r.opponentRankDescription = Label("OpponentRank", t);
        r.opponentRankImage = Img("OpponentRankImage", t);
        r.countdownText = Label("Countdown", t);
        r.opponentReadyCheckmark = Img("OpponentReady", t);
        r.matchMenuPanel = unitMenu;
        // Only the ready button's Image is stored, so the panel can swap the default and pressed
        // sprites.
        Button ready = Btn("ReadyButton", t, "READY", r, "OnReadyPressed");
        r.readyButton = ready.image;
        // Two shades of sprite mark ready as not pressed and pressed.
        r.readyDefault = Sprite("Ready", "8BC34A");
        r.readyPressed = Sprite("ReadyPressed", "33691E");
        r.overlay = Img("Overlay", t).gameObject;
        r.singlePlayerText = singleText;
        // The side label is placed in the formation panel, not in this panel, and starts hidden.
        r.side = Label("Side", formation.transform);
        r.side.gameObject.SetActive(false);
        r.gridObject = grid;
        // Leave goes back through PanelButton's BackPanel first, then calls OnBackPressed; the
        // PanelButton is stored as closeButton.
        Button leave = PanelBtn("LeaveButton", t, "LEAVE", null, PanelButton.buttonFuntion.BackPanel);
        On(leave.onClick, r, "OnBackPressed");
        r.closeButton = leave.GetComponent<PanelButton>();
    }

    // The PhotonManager prefab the lobby instantiates on first login.
    private static PhotonManager PhotonPrefab(MultiplayerSettings settings)
    {
        // If a prefab is already registered under this path, it is reused and nothing new is made.
        PhotonManager prefab = Resources.Load<PhotonManager>("Prefabs/PhotonManager");
        if (prefab == null)
        {
            GameObject go = new GameObject("PhotonManager");
            go.AddComponent<PhotonManager>().multiplayerSettings = settings;
            // The new object is registered under the same path the load above used.
            Resources.Register("Prefabs/PhotonManager", go);
            // Loading again after Register means both branches return the prefab through
            // Resources.Load.
            prefab = Resources.Load<PhotonManager>("Prefabs/PhotonManager");
        }
        return prefab;
    }
}
