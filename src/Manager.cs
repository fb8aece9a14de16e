/*
 * Runs a single battle scene as a singleton. Start finds the scene UI by name and starts both
 * battle grids, either at once or, in a networked match, after a grid setup event. When both teams
 * have called SetupComplete, it bakes their meshes, unpauses, and opens the tutorial and setup
 * hooks. While unpaused, Update and FixedUpdate tick every registered character, archer and
 * projectile. Taps and buttons move a cloned camera between overhead, first-person and
 * third-person views through fpsTransition, and _cameraTransitioning blocks overlapping moves.
 * When a team list empties, DelayedFinishCr confirms the result, pays rewards once under
 * _rewarded, saves, and shows the matching result panel and ads.
 */
using AppAdvisory.Ads;
using BitBenderGames;
using DigitalOpus.MB.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Manager : MonoBehaviour
{
	/// <summary>
	/// Sky is the overhead view driven by the touch camera scripts, Fps puts the cloned camera at
	/// the character's FpsCameraPosition, and Tps places it behind the character.
	/// </summary>
	public enum cameraMode { Sky, Fps, Tps }
	/// <summary>
	/// Raised from IeFPSModeChar once the camera has reached the character and the character has
	/// taken the camera.
	/// </summary>
	public delegate void d_fpsMode();

	/// <summary>
	/// Raised at the end of SetupComplete, on the second call and any later one.
	/// </summary>
	public delegate void d_setupComplete();

	/// <summary>
	/// Number of interstitials that must have played since the last video before ShowAds prefers a
	/// video. With 1 and both kinds ready, ads alternate: the counter at 0 plays an interstitial
	/// and becomes 1, then a video plays and resets it to 0.
	/// </summary>
	private const int STATIC_ADS_PER_VIDEO = 1;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null outside the lifetime of the scene's
    /// manager.
    /// </summary>
    public static Manager Instance => _instance;
    public static int enemiesKilled;
    /// <summary>
    /// Static, so its value outlives the scene, which is why Start resets it. Update sets it when
    /// the ally list is empty, and DelayedFinishCr clears it if allies exist again after the delay.
    /// </summary>
    public static bool gameOver;
    /// <summary>
    /// Same lifecycle as gameOver, but driven by the enemy list.
    /// </summary>
    public static bool victory;
    public static GameObject StartMenu;
    [SerializeField]
    private Text _playerUnitsLabel;
    [SerializeField]
    private Text _enemyUnitsLabel;
    [SerializeField]
    [Header("Fps Mode")]
    private Transform _firstPersonCamera;
    [SerializeField]
    private GameObject _exitFPSButton;
    [SerializeField]
    private GameObject _thirdPersonButton;
    [SerializeField]
    [Header("Specials")]
    private Special _specialA;
    [SerializeField]
    private Button _specialAButton;
    [SerializeField]
    private Special _specialB;
    [SerializeField]
    private Button _specialBButton;
    [SerializeField]
    private LayerMask _groundLayer;
    [Header("Battle Summary")]
    [SerializeField]
    private Text _experienceGainText;
    [SerializeField]
    private Text _goldGainText;
    [Header("Baking")]
    [SerializeField]
    private MB3_MultiMeshBaker _meshBakerPlayer;
    [SerializeField]
    private MB3_MultiMeshBaker _meshBakerEnemy;
    [Header("Tutorial")]
    [SerializeField]
    [Tooltip("Tutorial step where the player is allowed to tap on unit")]
    private int _tapUnitStep;
    [SerializeField]
    private TutorialManager.Tutorial.TargetType _tapOnUnit;
    [Header("Database")]
    [SerializeField]
    private GameDatabase _database;
    /// <summary>
    /// A float, so UpdateUI divides in floating point. It starts at 1, which gives the fill ratio a
    /// non-zero divisor until SetupComplete replaces it with the number of tagged objects.
    /// </summary>
    private float AllPlayerUnits = 1f;
    private float AllEnemyUnits = 1f;

    /// <summary>
    /// Characters registered through the one-argument AddCharacter. Only these are ticked by Update
    /// and FixedUpdate, separately from the team lists that decide the result.
    /// </summary>
    private List<Character> _worldCharacters = new List<Character>();
    /// <summary>
    /// Archer components of registered characters. FixedUpdate ticks them in addition to their
    /// Character.
    /// </summary>
    private List<archer> _worldArchers = new List<archer>();
    /// <summary>
    /// Projectiles ticked by Update. Inactive entries are skipped rather than removed here.
    /// </summary>
    private List<Projectile> _worldProjectiles = new List<Projectile>();
    /// <summary>
    /// Living player units. When this list becomes empty, Update sets gameOver.
    /// </summary>
    private List<Character> _allies = new List<Character>();
    /// <summary>
    /// Living enemy units. When this list becomes empty, Update sets victory.
    /// </summary>
    private List<Character> _enemies = new List<Character>();
    /// <summary>
    /// Maps each root collider of a team-registered character to that character, so raycast hits
    /// resolve without GetComponent. RemoveCharacter does not touch this map, so entries remain
    /// after a unit leaves its team list.
    /// </summary>
    private Dictionary<Collider, Character> _characterCollision = new Dictionary<Collider, Character>();
    /// <summary>
    /// Lazily filled cache from projectile transform to component, used by GetProjectile.
    /// </summary>
    private Dictionary<Transform, Projectile> _projectileList = new Dictionary<Transform, Projectile>();
    private GameObject GameOverMenu;
    private GameObject VictoryMenu;
    private GameObject GamePanel;
    private GameObject _customModePanel;
    private Text _customModeWinnerText;
    private GameObject _multiplayerPanel;
    private Text _multiplayerWinnerText;
    private Text _multiplayerGoldText;
    private RankUpPanel _multiplayerRankUpPanel;
    private GameObject playerCastleStrengthText;
    private GameObject enemyCastleStrengthText;
    private GameObject playerCastleStrengthBar;
    private GameObject enemyCastleStrengthBar;
    private Image playerCastleStrengthBarImage;
    private Image enemyCastleStrengthBarImage;
    private Text _totalAlliesText;
    private Text _totalEnemiesText;
    private float playerCastleStrengthStart;
    private float enemyCastleStrengthStart;
    private float playerCastleStrength;
    private float enemyCastleStrength;

    private static Manager _instance;
    private ShakeCamera _shakeCamera;
    private Camera _camera;
    private Transform _cameraTransform;
    /// <summary>
    /// Shake duration from the last ShakeCamera call: amount times 0.2.
    /// </summary>
    private float _stopTime;
    /// <summary>
    /// Unpaused game time accumulated in Update. Start resets it to 0.
    /// </summary>
    private float time;
    private Character _cameraCharacter;
    private Special _selectedSpecial;
    /// <summary>
    /// Set once the battle result has been paid out. It stops Update ticking, makes Pause ignore
    /// requests, prevents a second payout, and is exposed as BattleEnded.
    /// </summary>
    private bool _rewarded;
    /// <summary>
    /// Starts true in Awake and is cleared by SetupComplete. Only Pause(bool) also changes
    /// Time.timeScale; SetupComplete and DelayedFinishCr write the field alone.
    /// </summary>
    private bool _paused;
    /// <summary>
    /// Incremented by each SetupComplete call. The world setup runs once the count exceeds 1.
    /// </summary>
    private int _teamsSetup;
    /// <summary>
    /// Gates the start of a tap in Update. The tutorial toggles it through EnableClicks.
    /// </summary>
    private bool _canRaycast = true;
    /// <summary>
    /// Overhead camera pose captured in Awake and restored by FlyMode(false).
    /// </summary>
    private Vector3 _defaultCameraPos;
    private Quaternion _defaultCameraRot;
    private cameraMode _cameraMode;
    /// <summary>
    /// True while fpsTransition runs. The view-changing methods return early while it is set, and
    /// their follow-up coroutines wait for it to clear.
    /// </summary>
    private bool _cameraTransitioning;
    private TouchInputController _TIC;
    private MobileTouchCamera _MTC;
    private FlyCamera _flyCamera;
    /// <summary>
    /// Pending tap. It is set on press in Sky mode and cancelled if the pointer moves more than 10
    /// pixels before release.
    /// </summary>
    private bool _clickDown;
    private Vector3 _clickPoint;
    /// <summary>
    /// Set by ControlUnit from the viewed character. It is cleared by ExitFpsMode or by Update once
    /// the unit is dead.
    /// </summary>
    private Character _controlledUnit;
    /// <summary>
    /// Keeps Update from starting DelayedFinishCr again every frame while an end state is being
    /// confirmed.
    /// </summary>
    private bool isGameConcluded;

    [HideInInspector]
    public float myLag;

    private BattleGrid playerGrid;
    private BattleGrid enemyGrid;
    /// <summary>
    /// Team colours from SetTeamColor, always stored with alpha 1.
    /// </summary>
    private Color _playerColor;
    private Color _enemyColor;

    public Transform CameraTransform => _cameraTransform;
    public Transform FirstPersonCamera => _firstPersonCamera;
    public GameSetup GameSetup  => _gameSetup;
    public List<Character> Allies => _allies;
    public List<Character> Enemies => _enemies;
    public bool Paused => _paused;
    public Character CameraCharacter => _cameraCharacter;

    public bool BattleEnded => _rewarded;

    /// <summary>
    /// Becomes true as soon as Update sets either flag, which can be up to half a second before
    /// DelayedFinishCr confirms or clears that flag.
    /// </summary>
    public bool GameSet
    {
        get
        {
            return victory || gameOver;
        }
    }

    public cameraMode CameraMode => _cameraMode;
    public Character ControlledUnit => _controlledUnit;
    public Color PlayerColor => _playerColor;
    public Color EnemyColor => _enemyColor;

    [SerializeField]
    private GameSetup _gameSetup;

    public d_setupComplete OnSetupComplete;
    public d_fpsMode OnFPSMode;

    private void Awake()
    {
        _instance = this;

        // Uses Camera.main, so a main camera must exist when the scene wakes. The fly camera
        // script starts disabled until FlyMode turns it on.
        _camera = Camera.main;
        _cameraTransform = _camera.transform;
        _shakeCamera = FindObjectOfType<ShakeCamera>();
        _TIC = _camera.GetComponent<TouchInputController>();
        _MTC = _camera.GetComponent<MobileTouchCamera>();
        _flyCamera = _camera.GetComponent<FlyCamera>();
        _flyCamera.enabled = false;

        // Pose saved before anything moves the camera; FlyMode(false) snaps back to it.
        _defaultCameraPos = _camera.transform.position;
        _defaultCameraRot = _camera.transform.rotation;

        // Instantiate copies the whole main camera object, so the clone starts with the same pose
        // and settings. The steps below strip what belongs only to the overhead camera; removing
        // the AudioListener keeps a single listener in the scene.
        Camera fpsCamera = Instantiate(_camera);
        fpsCamera.name = "fpsCamera";
        // A very small near plane keeps geometry close to the character's viewpoint from being
        // clipped.
        fpsCamera.nearClipPlane = 0.01f;

        Destroy(fpsCamera.GetComponent<AudioListener>());
        Destroy(fpsCamera.GetComponent<Collider>());
        fpsCamera.backgroundColor = _camera.backgroundColor;

        // The touch, pick and fly scripts are removed with DestroyImmediate rather than Destroy,
        // so the clone no longer has them when Awake returns.
        Component[] components = fpsCamera.GetComponents(typeof(Component));
        for (int i = 0; i < components.Length; i++)
        {
            var component = components[i];
            if (component is MobileTouchCamera || component is MobileTouchPickable || component is TouchInputController || component is FlyCamera)
            {
                DestroyImmediate(components[i]);
            }
        }

        for (int i = 0; i < components.Length; i++)
        {
            var component = components[i];
            if (component is MobileTouchCamera || component is MobileTouchPickable || component is TouchInputController || component is FlyCamera)
            {
                DestroyImmediate(components[i]);
            }
        }
        // Any serialized value is replaced by the clone.
        _firstPersonCamera = fpsCamera.transform;
        if (_firstPersonCamera)
        {
            _firstPersonCamera.gameObject.SetActive(false);
            // ExitFpsMode hides the view buttons and sets Sky mode. It then animates the clone
            // toward the main camera and, via IeExitFPS, deactivates the clone and re-enables the
            // main camera and touch camera.
            ExitFpsMode();
        }

        if (_thirdPersonButton)
        {
            _thirdPersonButton.SetActive(false);
        }

        // Held paused until both teams report setup. Only the field is set; Time.timeScale is left
        // as it is.
        _paused = true;
    }

    // Use this for initialization
    private void Start()
    {
        // These named objects must exist in the scene, because the GetComponent and SetActive
        // calls below use them without null checks.
        playerCastleStrengthText = GameObject.Find("Player castle strength text");
        enemyCastleStrengthText = GameObject.Find("Enemy castle strength text");
        playerCastleStrengthBar = GameObject.Find("Player castle strength bar");
        enemyCastleStrengthBar = GameObject.Find("Enemy castle strength bar");
        enemyCastleStrengthBarImage = enemyCastleStrengthBar.GetComponent<Image>();
        playerCastleStrengthBarImage = playerCastleStrengthBar.GetComponent<Image>();

        _totalAlliesText = playerCastleStrengthText.GetComponent<Text>();
        _totalEnemiesText = enemyCastleStrengthText.GetComponent<Text>();

        GameOverMenu = GameObject.Find("Game over panel");
        VictoryMenu = GameObject.Find("Victory panel");
        GamePanel = GameObject.Find("Game panel");
        _customModePanel = GameObject.Find("CustomModePanel");
        // Winner, gold and rank objects are optional; if one is missing, its field stays null.
        GameObject customMode = GameObject.Find("CustomWinner");
        if (customMode)
        {
            _customModeWinnerText = customMode.GetComponent<Text>();
        }

        _multiplayerPanel = GameObject.Find("MultiplayerPanel");

        GameObject mpWinner = GameObject.Find("MultiplayerWinner");
        if (mpWinner)
        {
            _multiplayerWinnerText = mpWinner.GetComponent<Text>();
        }

        GameObject mpGold = GameObject.Find("MultiplayerGoldAmount");
        if (mpGold)
        {
            _multiplayerGoldText = mpGold.GetComponent<Text>();
        }

        GameObject rankUp = GameObject.Find("RankUpPanel");
        if (rankUp)
        {
            _multiplayerRankUpPanel = rankUp.GetComponent<RankUpPanel>();
        }

        // if we're in a multiplayer game, turn off the pause button
        if (PhotonManager.Instance != null)
        {
            GameObject pause = GameObject.Find("Pause");
            if (pause)
            {
                pause.SetActive(false);
            }
        }
        

        // GameObject.Find only returns active objects, so the panels are looked up while still
        // visible and hidden afterwards.
        GameOverMenu.SetActive(false);
        VictoryMenu.SetActive(false);        
        GamePanel.SetActive(false);
        _customModePanel.SetActive(false);
        _multiplayerPanel.SetActive(false);
        _multiplayerRankUpPanel.gameObject.SetActive(false);

        // The static flags keep their values from any previous battle scene, so they are reset
        // here.
        gameOver = false;
        victory = false;
        time = 0;

        // Without match data the method stops here. The grids never start, and Update returns at
        // once every frame.
        if(GameDatabase.Match == null)
        {
            return;
        }

        // Special A is disabled
        if (GameDatabase.Match.Level <0)
        {
            _specialA = null;
            _specialAButton.gameObject.SetActive(false);
        }
        else
        {
            _specialA = GameDatabase.Match.SpecialA;
            if (_specialA)
            {
                _specialAButton.image.sprite = _specialA.Icon;
            }
            else
            {                
                _specialAButton.gameObject.SetActive(false);
            }
        }

        // Whenever its button is assigned, special B is cleared and its button hidden, so
        // PickSpecial(2) selects nothing.
        if (_specialBButton)
        {
            _specialB = null;
            _specialBButton.gameObject.SetActive(false);
        }
        
        print("Manager Setup!");
        // Runs before SetupComplete, so the bars divide by the starting value of 1.
        UpdateUI();

        // Get grids
        GameObject mapSpawnerPlayer = GameObject.Find("GridSpawnerPlayer");
        GameObject mapSpawnerEnemy = GameObject.Find("GridSpawnerEnemy");

        // A missing grid is only logged; the GetComponent calls below still dereference both
        // objects.
        if (mapSpawnerPlayer == null || mapSpawnerEnemy == null)
        {
            Debug.LogError("Could not find grids!");
        }

        playerGrid = mapSpawnerPlayer.GetComponent<BattleGrid>();
        enemyGrid = mapSpawnerEnemy.GetComponent<BattleGrid>();

        if (playerGrid == null || enemyGrid == null)
        {
            Debug.LogError("Could not find grids!");
        }

        // Level values select the mode: -2 is a networked match, -1 is custom mode, and 0 or
        // higher indexes _database.Levels. In a networked match the non-master client sets its
        // grid teams explicitly. The handler is attached before SendGridSetupStage, so a callback
        // raised during the send still starts the grids.
        if(GameDatabase.Match.Level == -2 && PhotonManager.Instance != null)
        {
            if(!PhotonManager.Instance.IsMaster())
            {
                playerGrid.Team = BattleGrid.teamside.Player;
                enemyGrid.Team = BattleGrid.teamside.Enemy;
            }
            PhotonManager.Instance.onGridSetupStage += MultiplayerSetupGrid;
            PhotonManager.Instance.SendGridSetupStage();

        }
        else
        {
            // Single player or no matchmaking : grids can instantiate immediately
            playerGrid.ManagedStart();
            enemyGrid.ManagedStart();
        }

        // The first tutorial runs only outside networked play, and only until it is saved as
        // finished.
        if(PhotonManager.Instance == null)
        {
            int firstTutorialId = TutorialManager.Instance.GetTutorialByIndex(0).Id;
            bool finished = SaveManager.Instance.TutorialIsFinished(firstTutorialId);
            if (!finished)
            {
                TutorialManager.Instance.ContinueTutorial(0);
            }
        }

    }
    
    /// <summary>
    /// Handler for the network grid setup stage; it starts both grids exactly as single-player
    /// Start does.
    /// </summary>
    void MultiplayerSetupGrid()
    {
        playerGrid.ManagedStart();
        enemyGrid.ManagedStart();
    }

    /// <summary>
    /// Clears the singleton so Instance does not refer to a destroyed manager after the scene
    /// unloads.
    /// </summary>
    void OnDestroy()
    {
        _instance = null;
    }

    public void EnableClicks(bool enable)
    {
        _canRaycast = enable;
    }

    /// <summary>
    /// At the tap step, taps are re-enabled. At the next step, the game unpauses and enters
    /// first-person view on the first ally, which requires at least one ally. A one-shot handler
    /// then pauses again when the camera arrives, because the transition cannot progress while time
    /// is stopped.
    /// </summary>
    public void TutorialListener(TutorialManager.Tutorial tutorial)
    {
        if (tutorial.CurrentStep == _tapUnitStep)
        {
            EnableClicks(true);
        }
        else if (tutorial.CurrentStep == _tapUnitStep + 1)
        {            
            OnFPSMode += TutorialFPSPhase;
            Pause(false);
            FPSMode(_allies[0]);            
        }
    }

    /// <summary>
    /// Unsubscribes itself first, so the pause happens only for the tutorial's first-person entry.
    /// </summary>
    void TutorialFPSPhase()
    {
        OnFPSMode -= TutorialFPSPhase;
        Pause(true);
    }

    /// <summary>
    /// Alpha is forced to 1 before storing. Writing the colour into the baker's result material
    /// tints every mesh baked for that team. Team values other than Player and Enemy are ignored.
    /// </summary>
    public void SetTeamColor(BattleGrid.teamside team, Color color)
    {
        color.a = 1;
        if (team == BattleGrid.teamside.Player)
        {
            _playerColor = color;
            _meshBakerPlayer.textureBakeResults.resultMaterial.color = color;
        }
        else if (team == BattleGrid.teamside.Enemy)
        {
            _enemyColor = color;
            _meshBakerEnemy.textureBakeResults.resultMaterial.color = color;
        }
    }

    /// <summary>
    /// Each team calls this once its units are placed. The work below runs when the count passes 1,
    /// so it waits for both teams.
    /// </summary>
    public void SetupComplete()
    {        
        _teamsSetup++;
        if (_teamsSetup > 1)
        {
            print("Everything is setup");
            // World is setup
            List<GameObject> playerObjectsToCombine = new List<GameObject>();
            List<GameObject> enemyObjectsToCombine = new List<GameObject>();

            // Only characters flagged BakeMesh are combined. Skinned renderers are taken only when
            // enabled, while every MeshFilter child is taken regardless.
            for (int i = 0; i < _allies.Count; i++)
            {
                if (!_allies[i].BakeMesh) continue;
                SkinnedMeshRenderer[] skinnedRenderers = _allies[i].GetComponentsInChildren<SkinnedMeshRenderer>();
                for (int j = 0; j < skinnedRenderers.Length; j++)
                {
                    if (skinnedRenderers[j].enabled)
                    {
                        playerObjectsToCombine.Add(skinnedRenderers[j].gameObject);
                    }
                }

                MeshFilter[] meshFilters = _allies[i].GetComponentsInChildren<MeshFilter>();
                for (int j = 0; j < meshFilters.Length; j++)
                {
                    playerObjectsToCombine.Add(meshFilters[j].gameObject);
                }
            }


            for (int i = 0; i < _enemies.Count; i++)
            {
                if (!_enemies[i].BakeMesh) continue;

                SkinnedMeshRenderer[] skinnedRenderers = _enemies[i].GetComponentsInChildren<SkinnedMeshRenderer>();
                for (int j = 0; j < skinnedRenderers.Length; j++)
                {
                    if (skinnedRenderers[j].enabled)
                    {
                        enemyObjectsToCombine.Add(skinnedRenderers[j].gameObject);
                    }
                }

                MeshFilter[] meshFilters = _enemies[i].GetComponentsInChildren<MeshFilter>();
                for (int j = 0; j < meshFilters.Length; j++)
                {
                    enemyObjectsToCombine.Add(meshFilters[j].gameObject);
                }
            }

            GameObject[] objectsToCombine = playerObjectsToCombine.ToArray();
            GameObject[] enemyObjectsToCombineArray = enemyObjectsToCombine.ToArray();

            // The null second argument means nothing is removed. Apply then builds each team's
            // combined mesh, which uses the result material coloured by SetTeamColor.
            _meshBakerPlayer.AddDeleteGameObjects(objectsToCombine, null, true);
            _meshBakerEnemy.AddDeleteGameObjects(enemyObjectsToCombineArray, null, true);

            _meshBakerPlayer.Apply();
            _meshBakerEnemy.Apply();

            // Prevent skinned meshes from going out of frame when looking away from them
            SkinnedMeshRenderer[] skinnedRendererList = FindObjectsOfType<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer skinnedRenderer in skinnedRendererList)
            {
                // Bounds of 500 units centred on each renderer's origin.
                skinnedRenderer.localBounds = new Bounds(Vector3.zero, Vector3.one * 500);
            }

            // Runs alongside the rest of this method and hides the loading screen about two
            // seconds later.
            StartCoroutine(DisableLoading());

            // Full strength is the number of active objects carrying each tag at this moment.
            // UpdateUI divides the live list counts by it; for example, 8 allies out of 10 Knight
            // objects fills the bar to 0.8.
            AllPlayerUnits = GameObject.FindGameObjectsWithTag("Knight").Length;
            AllEnemyUnits = GameObject.FindGameObjectsWithTag("Enemy").Length;

            GamePanel.SetActive(true);
            Resources.UnloadUnusedAssets();
            // Unpauses through the field only; Time.timeScale is set to 1 by IstartGame.
            _paused = false;
            // Indexes _allies[0], so at least one ally must be registered by now.
            _tapOnUnit.SetNewTarget(_allies[0].transform);
            TutorialManager.Instance.GetTutorialByIndex(0).AddStepAt(_tapOnUnit, _tapUnitStep);

            if (OnSetupComplete != null)
            {
                OnSetupComplete();
            }
        }
    }

    /// <summary>
    /// Waits for the end of the frame, holds the loading bar at 0.9 for two seconds of unscaled
    /// time, then completes it. Unscaled time keeps the wait running even if Time.timeScale is 0.
    /// The main camera object is then deactivated until startGame reactivates it.
    /// </summary>
    IEnumerator DisableLoading()
    {
        yield return new WaitForEndOfFrame();
        LoadingScreen load = FindObjectOfType<LoadingScreen>();
        if (load)
        {
            load.SetProgress(0.9f);
            float start = Time.unscaledTime;
            while (Time.unscaledTime - start < 2f)
            {
                yield return null;
            }
            load.SetProgress(1f);
            _camera.gameObject.SetActive(false);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// The team's grid builds the unit from the slot's path, then the new unit's meshes are baked
    /// into that team's combined mesh.
    /// </summary>
    public Character SpawnCharacter(GridSlot slot, BattleGrid team, Vector3 position, Quaternion rotation)
    {
        Character character = team.SetupUnit(slot.UnitPath, slot, position, rotation);
        SpawnCharacterSetup(character, team);
        return character;
    }

    /// <summary>
    /// Unlike SetupComplete, this ignores BakeMesh, gathers MeshRenderer objects rather than
    /// MeshFilters, and rebuilds the combined mesh with Apply on every call.
    /// </summary>
    public void SpawnCharacterSetup(Character character, BattleGrid team)
    {
        List<GameObject> unitObjectsToCombine = new List<GameObject>();
        SkinnedMeshRenderer[] skinnedRenderers = character.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int j = 0; j < skinnedRenderers.Length; j++)
        {
            var skinnedRenderer = skinnedRenderers[j];
            if (skinnedRenderer.enabled)
            {
                unitObjectsToCombine.Add(skinnedRenderers[j].gameObject);
            }
        }

        MeshRenderer[] meshRenderers = character.GetComponentsInChildren<MeshRenderer>();
        for (int j = 0; j < meshRenderers.Length; j++)
        {
            unitObjectsToCombine.Add(meshRenderers[j].gameObject);
        }

        GameObject[] objectsToCombine = unitObjectsToCombine.ToArray();
        // Any team side other than Player goes to the enemy baker.
        if (team.Team == BattleGrid.teamside.Player)
        {
            _meshBakerPlayer.AddDeleteGameObjects(objectsToCombine, null, true);
            _meshBakerPlayer.Apply();
        }
        else
        {
            _meshBakerEnemy.AddDeleteGameObjects(objectsToCombine, null, true);
            _meshBakerEnemy.Apply();
        }
    }

    /// <summary>
    /// Adds the character to its team list at most once, maps its colliders, and refreshes the
    /// bars. Ticking is registered separately by the one-argument overload, so a unit needs both
    /// calls to act and to count toward the result.
    /// </summary>
    public void AddCharacter(Character character, BattleGrid.teamside team)
    {
        if (team == BattleGrid.teamside.Player)
        {
            if (!Allies.Contains(character))
            {
                print("Adding " + character + " to allies");
                Allies.Add(character);
            }
        }
        else if (team == BattleGrid.teamside.Enemy)
        {
            if (!Enemies.Contains(character))
            {
                print("Adding " + character + " to enemies");
                Enemies.Add(character);
            }
        }

        // GetComponents reads only the character's root object, so colliders on child objects are
        // not mapped.
        Collider[] colliders = character.GetComponents<Collider>();
        foreach (var collider in colliders)
        {
            if (!_characterCollision.ContainsKey(collider))
            {
                _characterCollision.Add(collider, character);
            }
        }

        UpdateUI();
    }

    /// <summary>
    /// Removal affects only the team lists that decide the result and the bars; the character stays
    /// in _worldCharacters and keeps being ticked.
    /// </summary>
    public void RemoveCharacter(Character character)
    {

        if (_allies.Contains(character))
        {
            _allies.Remove(character);
        }
        else if (_enemies.Contains(character))
        {
            _enemies.Remove(character);
        }
        UpdateUI();
    }

    /// <summary>
    /// Returns null for a collider that was never mapped.
    /// </summary>
    public Character GetCharacter(Collider collider)
    {
        Character character = null;
        _characterCollision.TryGetValue(collider, out character);
        return character;
    }

    /// <summary>
    /// On the first lookup of a transform, its Projectile component is cached. A transform without
    /// one caches null, and later calls return that null.
    /// </summary>
    public Projectile GetProjectile(Transform projectile)
    {
        Projectile p = null;

        if (!_projectileList.TryGetValue(projectile, out p))
        {
            p = projectile.GetComponent<Projectile>();
            _projectileList.Add(projectile, p);
        }

        return p;
    }

    /// <summary>
    /// Toggles the pause state.
    /// </summary>
    public void Pause()
    {
        Pause(!_paused);
    }

    /// <summary>
    /// Ignored once the result has been paid, so Time.timeScale stays at whatever it was then.
    /// </summary>
    public void Pause(bool pause)
    {
        if (_rewarded)
        {
            return;
        }

        _paused = pause;
        if (Paused)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }        
    }

    /// <summary>
    /// Records the requested menu mode on the shared match data before loading MatchScene.
    /// </summary>
    public void LevelsMenu()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.Levels;
        OpenScene("MatchScene");
    }

    public void NextLevelMenu()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.NextLevel;
        OpenScene("MatchScene");
    }

    public void RematchCustom()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.RematchCustom;
        OpenScene("MatchScene");
    }

    public void RematchLevel()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.RematchLevel;
        OpenScene("MatchScene");
    }

    public void MultiplayerMenu()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.Multiplayer;
        OpenScene("MatchScene");
    }

    /// <summary>
    /// Destroys the scene's GridFormation objects before loading. On a level rematch the player's
    /// formations are skipped, and on a custom rematch all of them are skipped.
    /// </summary>
    public void OpenScene(string name)
    {
        if (GameDatabase.Match.MenuMode != GameDatabase.MatchSetup.menuMode.RematchCustom || GameDatabase.Match.MenuMode != GameDatabase.MatchSetup.menuMode.RematchLevel)
        {
            GridFormation[] formations = FindObjectsOfType<GridFormation>();
            for (int i = 0; i < formations.Length; i++)
            {
                if (GameDatabase.Match.MenuMode == GameDatabase.MatchSetup.menuMode.RematchLevel && formations[i].Team == BattleGrid.teamside.Player)
                {
                    continue;
                }
                if (GameDatabase.Match.MenuMode == GameDatabase.MatchSetup.menuMode.RematchCustom)
                {
                    continue;
                }
                Destroy(formations[i].gameObject);
            }
        }
        SceneManager.LoadScene(name);
    }

    /// <summary>
    /// Reloads the active scene by name.
    /// </summary>
    public void RestartScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Registers the character for Update and FixedUpdate ticking at most once. If it also has an
    /// archer component, that component is added for FixedUpdate ticking.
    /// </summary>
    public void AddCharacter(Character character)
    {
        Debug.Log("MP SPAWN CHAR " + character.name);
        if (!_worldCharacters.Contains(character))
        {
            _worldCharacters.Add(character);
            archer arch = character.GetComponent<archer>();
            if (arch)
            {
                _worldArchers.Add(arch);
            }
        }
    }

    /// <summary>
    /// Registers a projectile for Update ticking at most once.
    /// </summary>
    public void AddProjectile(Projectile projectile)
    {
        if (!_worldProjectiles.Contains(projectile))
        {
            _worldProjectiles.Add(projectile);
        }
    }

    /// <summary>
    /// Hands player control to the character currently viewed in first person. It does nothing when
    /// no character is viewed.
    /// </summary>
    public void ControlUnit()
    {
        if (_cameraCharacter)
        {
            _controlledUnit = _cameraCharacter;
            _controlledUnit.Controlled = true;
        }
    }

    /// <summary>
    /// Toggles fly mode based on whether the fly camera script is currently enabled.
    /// </summary>
    public void FlyMode()
    {
        FlyMode(!_flyCamera.enabled);
    }

    /// <summary>
    /// Turning fly mode on first starts leaving first-person view, then swaps the touch controls
    /// for the fly camera. Turning it off snaps the main camera back to its Awake pose and restores
    /// the touch controls.
    /// </summary>
    public void FlyMode(bool activate)
    {
        if (activate)
        {
            ExitFpsMode();
            _MTC.enabled = false;
            _TIC.enabled = false;
            _flyCamera.enabled = true;
        }
        else
        {
            _camera.transform.position = _defaultCameraPos;
            _camera.transform.rotation = _defaultCameraRot;
            _MTC.enabled = true;
            _TIC.enabled = true;
            _flyCamera.enabled = false;
        }
    }

    public void FPSMode(RaycastHit hit)
    {
        FPSMode(hit.collider);
    }

    /// <summary>
    /// Reacts only to Knight-tagged colliders, and only when no character is being viewed. The
    /// character comes from the collider map filled by AddCharacter.
    /// </summary>
    public void FPSMode(Collider collider)
    {
        if (_cameraCharacter)
        {
            return;
        }
        if (collider.CompareTag("Knight"))
        {
            Character character = GetCharacter(collider);
            FPSMode(character);
        }
    }

    /// <summary>
    /// Refused while flying, while already viewing a character, or mid-transition. State changes
    /// immediately: the clone is shown and the main Camera component is disabled. The clone then
    /// flies from the overhead pose to the character's FpsCameraPosition, turning to face it, and
    /// IeFPSModeChar completes the hand-over.
    /// </summary>
    public void FPSMode(Character character)
    {
        if (_flyCamera.enabled)
        {
            return;
        }
        if (_cameraCharacter)
        {
            return;
        }

        if (_cameraTransitioning)
        {
            return;
        }

        if (_exitFPSButton)
        {
            _exitFPSButton.SetActive(true);
        }

        _firstPersonCamera.gameObject.SetActive(true);
        _cameraCharacter = character;
        _cameraMode = cameraMode.Fps;
        // Only the Camera component is disabled here. The touch camera script stays enabled on
        // this path, unlike in FPSMode().
        _camera.enabled = false;

        // Enable third person button
        if (_thirdPersonButton)
        {
            _thirdPersonButton.SetActive(true);
        }
        StartCoroutine(fpsTransition(_cameraTransform.position, _cameraTransform.rotation, _cameraCharacter.FpsCameraPosition, Vector3.zero, Quaternion.identity, true));
        StartCoroutine(IeFPSModeChar());
    }

    /// <summary>
    /// Waits until the running transition clears the flag, then gives the clone to the character
    /// and raises OnFPSMode.
    /// </summary>
    IEnumerator IeFPSModeChar()
    {
        while (_cameraTransitioning)
        {
            yield return null;
        }
        _cameraCharacter.FpsMode(_firstPersonCamera);
        if (OnFPSMode != null)
        {
            OnFPSMode.Invoke();
        }
    }

    /// <summary>
    /// Used by ThirdMode to go back from third-person to first-person view. It starts from the
    /// clone's current pose and needs _cameraCharacter to be set.
    /// </summary>
    public void FPSMode()
    {
        if (_cameraTransitioning)
        {
            return;
        }

        if (_flyCamera.enabled)
        {
            return;
        }

        _camera.enabled = false;
        _MTC.enabled = false;
        _firstPersonCamera.gameObject.SetActive(true);

        StartCoroutine(fpsTransition(_firstPersonCamera.position, _firstPersonCamera.rotation, _cameraCharacter.FpsCameraPosition, Vector3.zero, Quaternion.identity, false));
        StartCoroutine(IeFPSModeChar());
        _cameraMode = cameraMode.Fps;

        // Enable third person button
        if (_thirdPersonButton)
        {
            _thirdPersonButton.SetActive(true);
        }
    }

    /// <summary>
    /// Moves the clone toward target plus offset with speeds that start at 0 and grow linearly.
    /// With movement acceleration 20 and a target 40 units away, the distance covered after t
    /// seconds is 20·t²/2, so the clone arrives after about 2 seconds. The loop uses
    /// Time.deltaTime, so it makes no progress while Time.timeScale is 0.
    /// </summary>
    IEnumerator fpsTransition(Vector3 startPosition, Quaternion startRotation, Transform target, Vector3 offsetPosition, Quaternion offsetRotation, bool lookAtTarget)
    {
        float movementAcceleration = _gameSetup.CameraMovementAcceleration;
        float rotationAcceleration = _gameSetup.CameraRotationAcceleration;
        float rotationDelay = _gameSetup.CameraRotationDelay;
        float movementSpeed = 0;
        float rotationSpeed = 0;
        _cameraTransitioning = true;
        _firstPersonCamera.position = startPosition;
        _firstPersonCamera.rotation = startRotation;
        // The target position is read every frame, so a moving character is followed. The loop
        // ends once the clone is within 0.6 units, without a final snap; the follow-up coroutines
        // then place it exactly.
        while ((_firstPersonCamera.position - (target.position + offsetPosition)).magnitude > 0.6f)
        {
            movementSpeed += movementAcceleration * Time.deltaTime;
            rotationDelay -= Time.deltaTime;
            // When looking at the target, rotation speeds up from the first frame. Otherwise it
            // waits until the rotation delay has counted down to 0.
            if (rotationDelay <= 0 || lookAtTarget)
            {
                rotationSpeed += rotationAcceleration * Time.deltaTime;
            }
            Vector3 newPos = Vector3.MoveTowards(_firstPersonCamera.position, (target.position + offsetPosition), Time.deltaTime * movementSpeed);

            _firstPersonCamera.position = newPos;

            if (!lookAtTarget)
            {
                // RotateTowards turns by at most rotationSpeed degrees per second toward the
                // target's rotation combined with the offset.
                Quaternion newRot = Quaternion.RotateTowards(_firstPersonCamera.rotation, (target.rotation * offsetRotation), Time.deltaTime * rotationSpeed);
                _firstPersonCamera.rotation = newRot;
            }
            else
            {
                Vector3 toTarget = target.position - _firstPersonCamera.position;
                Quaternion lookAt = Quaternion.LookRotation(toTarget);
                // Slerp uses rotationSpeed·0.5·deltaTime as an interpolation fraction, so the turn
                // eases in rather than moving at a fixed number of degrees.
                _firstPersonCamera.rotation = Quaternion.Slerp(_firstPersonCamera.rotation, lookAt, rotationSpeed * 0.5f * Time.deltaTime);
            }

            yield return null;
        }
        _cameraTransitioning = false;
    }

    /// <summary>
    /// Toggles between third-person and first-person view of the current character. It is ignored
    /// while flying, mid-transition, or with no character.
    /// </summary>
    public void ThirdMode()
    {
        if (_flyCamera.enabled)
        {
            return;
        }
        if (_cameraCharacter && !_cameraTransitioning)
        {
            if (_cameraMode == cameraMode.Tps)
            {
                FPSMode();
                return;
            }
            _cameraMode = cameraMode.Tps;
            Transform target = null;
            bool offset = true;
            Vector3 pos = Vector3.zero;
            Quaternion rot = Quaternion.identity;
            // A character with a ThirdPersonPosition transform uses that transform's pose
            // directly. Otherwise a fixed offset from the character's root is applied.
            if (_cameraCharacter.ThirdPersonPosition)
            {
                target = _cameraCharacter.ThirdPersonPosition;
                offset = false;
            }
            else
            {
                target = _cameraCharacter.transform;
            }

            if (offset)
            {
                // The offset is rotated into the target's frame, so "behind" follows the
                // character's facing. For a character facing world +X, the local offset (0,5,-5)
                // becomes (-5,5,0). The Euler rotation of +15° about X tilts the view downward.
                pos = target.rotation * new Vector3(0, 5, -5);
                rot *= Quaternion.Euler(Vector3.left * -15);
            }
            StartCoroutine(fpsTransition(_firstPersonCamera.position, _firstPersonCamera.rotation, target, pos, rot, false));
            StartCoroutine(IEThirdMode());
        }
    }

    /// <summary>
    /// After arrival, the clone is parented to the same target and given the same offset in local
    /// space, so it follows the character from then on.
    /// </summary>
    IEnumerator IEThirdMode()
    {
        while (_cameraTransitioning)
        {
            yield return null;
        }
        Transform parent = null;
        bool offset = true;
        if (_cameraCharacter.ThirdPersonPosition)
        {
            parent = _cameraCharacter.ThirdPersonPosition;
            offset = false;
        }
        else
        {
            parent = _cameraCharacter.transform;
        }
        _firstPersonCamera.SetParent(parent);
        _firstPersonCamera.localRotation = Quaternion.identity;
        _firstPersonCamera.localPosition = Vector3.zero;

        if (offset)
        {
            _firstPersonCamera.Translate(new Vector3(0, 5, -5));
            _firstPersonCamera.Rotate(Vector3.left * -15);
        }
    }

    /// <summary>
    /// Returns to the overhead view. A controlled unit has its scope reset, its NavMeshAgent
    /// re-enabled, and its control released. Awake also calls this method, when no character is
    /// set.
    /// </summary>
    public void ExitFpsMode()
    {
        if (_cameraTransitioning)
        {
            return;
        }

        if (_exitFPSButton)
        {
            _exitFPSButton.SetActive(false);
        }

        if (_thirdPersonButton)
        {
            _thirdPersonButton.SetActive(false);
        }

        _cameraMode = cameraMode.Sky;

        if (_controlledUnit)
        {
            if (_controlledUnit.Scoper)
            {
                _controlledUnit.Scoper.ResetScope();
            }
            _controlledUnit.Agent.enabled = true;
            _controlledUnit.Controlled = false;
            _controlledUnit = null;
        }
        // The target is the main camera's transform, which keeps its overhead pose while its
        // Camera component is disabled.
        StartCoroutine(fpsTransition(_firstPersonCamera.position, _firstPersonCamera.rotation, _cameraTransform, Vector3.zero, Quaternion.identity, false));
        StartCoroutine(IeExitFPS());
    }

    /// <summary>
    /// After arrival, the clone is hidden and the main camera re-enabled. The touch camera is
    /// restored only if fly mode is off, and the viewed character is told to leave first-person
    /// mode.
    /// </summary>
    IEnumerator IeExitFPS()
    {
        while (_cameraTransitioning)
        {
            yield return null;
        }
        _firstPersonCamera.gameObject.SetActive(false);
        _camera.enabled = true;
        if (!_flyCamera.enabled)
        {
            _MTC.enabled = true;
        }

        if (_cameraCharacter)
        {
            _cameraCharacter.ExitFPS();
            _cameraCharacter = null;
        }
    }

    /// <summary>
    /// Selects special 1 or 2. Any other number clears the selection.
    /// </summary>
    public void PickSpecial(int number)
    {
        Special s = null;
        if (number == 1)
        {
            s = _specialA;
        }
        else if (number == 2)
        {
            s = _specialB;
        }
        _selectedSpecial = s;
    }

    /// <summary>
    /// Spawns the selected special once at the hit point plus its SpawnOffset, using the prefab's
    /// own rotation, then clears the selection, so each launch needs a new pick.
    /// </summary>
    public void LaunchSpecial(Vector3 point)
    {
        if (!_selectedSpecial)
        {
            return;
        }
        Instantiate(_selectedSpecial, point + _selectedSpecial.SpawnOffset, _selectedSpecial.transform.rotation);
        _selectedSpecial = null;
    }

    /// <summary>
    /// Shows the live team counts as text and fills each bar as living units divided by the
    /// starting total. With 6 enemies left of 15, the enemy bar fills to 0.4.
    /// </summary>
    private void UpdateUI()
    {
        int totalAllies = Allies.Count;
        int totalEnemies = Enemies.Count;
       
        _totalAlliesText.text = string.Empty + totalAllies;
        _totalEnemiesText.text = string.Empty + totalEnemies;

        enemyCastleStrengthBarImage.fillAmount = totalEnemies / AllEnemyUnits;
        playerCastleStrengthBarImage.fillAmount = totalAllies / AllPlayerUnits;

    }

    /// <summary>
    /// With amount 2, the duration is 0.4 seconds and the strength passed to Shake is
    /// 0.4·100·multiplier, which is 40 at the default multiplier.
    /// </summary>
    public void ShakeCamera(float amount, float shakeMultiplier = 1)
    {
        if (!_shakeCamera)
        {
            return;
        }
        _stopTime = amount * 0.2f;
        _shakeCamera.Shake(_stopTime * 100 * shakeMultiplier, _stopTime);
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, which still runs because DelayedFinishCr pauses only
    /// through the field. After 2 seconds the game panel is replaced by the victory panel, and an
    /// ad may follow.
    /// </summary>
    IEnumerator displayWin()
    {
        yield return new WaitForSeconds(2);
        GamePanel.SetActive(false);
        VictoryMenu.SetActive(true);

        PopupControl pop = VictoryMenu.GetComponent<PopupControl>();
        if (pop)
        {
            pop.Open();
        }
        ShowAds();

    }

    /// <summary>
    /// Same flow as displayWin, but opens the game over panel.
    /// </summary>
    IEnumerator displayLose()
    {
        yield return new WaitForSeconds(2);
        GamePanel.SetActive(false);
        GameOverMenu.SetActive(true);

        PopupControl pop = GameOverMenu.GetComponent<PopupControl>();
        if (pop)
        {
            pop.Open();
        }
        ShowAds();
    }

    /// <summary>
    /// Same flow as displayWin, but opens the custom mode panel whose winner text DelayedFinishCr
    /// has already set.
    /// </summary>
    IEnumerator displayCustom()
    {
        yield return new WaitForSeconds(2);
        GamePanel.SetActive(false);
        _customModePanel.SetActive(true);
        PopupControl pop = _customModePanel.GetComponent<PopupControl>();
        if (pop)
        {
            pop.Open();
        }

        ShowAds();
    }

    /// <summary>
    /// Opens the multiplayer result panel and, when the rank changed, the rank panel that
    /// DelayedFinishCr has already filled.
    /// </summary>
    IEnumerator displayMultiplayer(bool showRankScreen)
    {
        yield return new WaitForSeconds(2);
        GamePanel.SetActive(false);
        _multiplayerPanel.SetActive(true);

        PopupControl pop = _multiplayerPanel.GetComponent<PopupControl>();
        if (pop)
        {
            pop.Open();
        }

        if (showRankScreen)
        {
            _multiplayerRankUpPanel.gameObject.SetActive(true);
            PopupControl popRU = _multiplayerRankUpPanel.GetComponent<PopupControl>();
            if (popRU)
            {
                popRU.Open();
            }
        }

        ShowAds();
    }

    /// <summary>
    /// Skipped when the player owns no-ads, unless the setup forces ads. A ready video wins once
    /// the interstitial counter reaches the threshold. Otherwise an interstitial plays and the
    /// counter goes up. A ready video is the fallback when no interstitial is available. Each ad
    /// shown saves the counter.
    /// </summary>
    void ShowAds()
    {
        if (SaveManager.Instance.Data.NoAds && !_gameSetup.AlwaysShowAds) return;
        if (AdsManager.instance.IsReadyVideoAds() && SaveManager.Instance.Data.InterstitialAdCounter >= STATIC_ADS_PER_VIDEO)
        {
            Debug.Log("Showing video ads");
            AdsManager.instance.ShowVideoAds();
            SaveManager.Instance.Data.InterstitialAdCounter = 0;
            SaveManager.Instance.Save();
        }
        else if (AdsManager.instance.IsReadyInterstitial())
        {
            Debug.Log("Showing admob ads");
            AdsManager.instance.ShowInterstitial();
            SaveManager.Instance.Data.InterstitialAdCounter++;
            SaveManager.Instance.Save();
        }
        else if (AdsManager.instance.IsReadyVideoAds())
        {
            Debug.Log("Showing video ads because admob isn't available");
            AdsManager.instance.ShowVideoAds();
            SaveManager.Instance.Data.InterstitialAdCounter = 0;
            SaveManager.Instance.Save();
        }
        else
        {
            Debug.Log("Not showing ads because none are available");
        }
    }

    private void StopUnits()
    {
        for (var i = 0; i < _allies.Count; i++)
        {
            var ally = _allies[i];
            if (ally && !ally.Dead)
            {
                ally.Stop();
            }
        }

        for (var i = 0; i < _enemies.Count; i++)
        {
            var enemy = _enemies[i];
            if (enemy && !enemy.Dead)
            {
                enemy.Stop();
            }
        }
    }

    /// <summary>
    /// The threshold is compared against squared distance, so the value 1000 passed by Update
    /// accepts allies within about 31.6 units. Dead allies are skipped, and on equal distances the
    /// earlier ally in the list is kept.
    /// </summary>
    private Character GetClosestAlly(Vector3 point, float threshold)
    {
        Character ally = null;
        float dist = Mathf.Infinity;
        for (int i = 0; i < _allies.Count; i++)
        {
            Character candidate = _allies[i];
            if (!candidate.Dead)
            {
                float distAlly = (point - candidate.Position).sqrMagnitude;

                if (distAlly < dist && distAlly < threshold)
                {
                    ally = candidate;
                    dist = distAlly;
                }
            }
        }
        return ally;
    }

    // Update is called once per frame
    void Update()
    {
        // Without match data, nothing is ticked and input is ignored.
        if (GameDatabase.Match == null) return;

        // Ticking stops once the result is paid and while paused.
        if (_rewarded || Paused)
        {
            return;
        }


        for (int i = 0; i < _worldCharacters.Count; i++)
        {
            var character = _worldCharacters[i];
            if (character && character.gameObject.activeInHierarchy)
            {
                character.ManageUpdate();


                // In a two-player room, each character syncs during one whole second out of every
                // three. The slot comes from its photonID modulo 3; for example, ID 7 gives slot
                // 1, so it syncs during network seconds 1, 4, 7 and so on.
                if (PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount == 2)
                    character.SyncWithView = Mathf.FloorToInt((float)PhotonNetwork.time) % 3 == character.photonID % 3;
            }
        }

        for (int i = 0; i < _worldProjectiles.Count; i++)
        {
            var entry = _worldProjectiles[i];
            if (entry.gameObject.activeInHierarchy)
            {
                entry.ManageUpdate();
            }
        }

        if (ShooterManager.instance != null)
        {
            ShooterManager.instance.ManageUpdate();
        }

        time += Time.deltaTime;

        // The flags are only ever set here. Clearing them when a side refills is left to
        // DelayedFinishCr.
        if (_allies.Count <= 0)
        {
            gameOver = true;
        }
        if (_enemies.Count <= 0)
        {
            victory = true;

        }

        // Starts the confirmation only once per end state. DelayedFinishCr resets the guard if the
        // state does not hold.
        if (!isGameConcluded)
        {
            if (gameOver || victory)
            {
                isGameConcluded = true;
                StartCoroutine(DelayedFinishCr());
            }
        }

        // A tap can start only in the overhead view, with time running and clicks enabled. On
        // release, the ray hits only the ground layer, up to 500 units away.
        if (Input.GetMouseButtonDown(0) && _cameraMode == cameraMode.Sky && Time.timeScale > 0 && _canRaycast)
        {

            _clickDown = true;
            _clickPoint = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0) && _clickDown)
        {
            // let go of finger
            _clickDown = false;
            RaycastHit hit = new RaycastHit();

            Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 500, _groundLayer))
            {
                // A tap that launches a special also enters first-person view on the nearest ally,
                // because the mode check below still sees Sky.
                if (_selectedSpecial)
                {
                    LaunchSpecial(hit.point);
                }

                if (_cameraMode == cameraMode.Sky)
                {
                    Character ally = GetClosestAlly(hit.point, 1000);
                    if (ally)
                    {
                        FPSMode(ally);
                    }
                }
            }
        }
        else if (_clickDown)
        {
            // Dragging more than 10 pixels turns the press into a camera drag and cancels the tap.
            if ((Input.mousePosition - _clickPoint).magnitude > 10)
            {
                _clickDown = false;
            }
        }

        // Drops a dead controlled unit, but the camera stays on it until ExitFpsMode runs.
        if (ControlledUnit && ControlledUnit.Dead)
        {
            _controlledUnit = null;
        }
    }

    /// <summary>
    /// After half a second, a flag is cleared if its side has units again. When neither flag
    /// survives, the guard is reset and play continues. Both flags surviving means both armies are
    /// gone, which the custom and networked branches report as a draw.
    /// </summary>
    private IEnumerator DelayedFinishCr()
    {
        yield return new WaitForSeconds(0.5f);
        if (_allies.Count > 0)
        {
            gameOver = false;
        }
        if (_enemies.Count > 0)
        {
            victory = false;
        }

        if (!gameOver && !victory)
        {
            isGameConcluded = false;
            yield break;
        }

        // Stops the ticking in Update and FixedUpdate but leaves Time.timeScale alone, so the
        // 2-second result delays still elapse.
        _paused = true;

        if (GameDatabase.Match.Level > -1)
        {
            // Both branches check _rewarded, so only one pays out: the loss when both armies are
            // gone.
            if (gameOver && !GameOverMenu.activeSelf && !_rewarded)
            {
                _rewarded = true;
                _flyCamera.DisableControls();
                // The loss reward is added to saved gold, reported with OnGoldChanged, and saved
                // before the panel opens.
                SaveManager.Instance.Data.Gold += GameSetup.LoseMatchGoldReward;
                PlayFabManager.Instance.OnGoldChanged(GameSetup.LoseMatchGoldReward, true);
                SaveManager.Instance.Save();
                UIManager.Instance.GainedGold(GameSetup.LoseMatchGoldReward);
                print("Lose, reward: " + GameSetup.LoseMatchGoldReward);
                StartCoroutine(displayLose());
            }
            if (victory && !VictoryMenu.activeSelf && !_rewarded)
            {
                _rewarded = true;
                _flyCamera.DisableControls();
                StartCoroutine(displayWin());
                if (GameDatabase.Match.Level > -1)
                {
                    int level = GameDatabase.Match.Level;
                    LevelBananaData levelData = _database.Levels[level];

                    int gold = levelData.GoldReward;
                    print("Current: " + level + ", This: " + SaveManager.Instance.Data.Level);
                    // Replaying a level below the saved progress pays WinReplayLevelReward instead
                    // of the level's gold. With saved Level 5, winning level 3 pays the replay
                    // reward, while winning level 5 pays the level's gold and raises progress to
                    // 6.
                    if (level < SaveManager.Instance.Data.Level)
                    {
                        print("Level already beaten");
                        gold = GameSetup.WinReplayLevelReward;
                    }
                    if (_experienceGainText)
                    {
                        _experienceGainText.text = "+" + levelData.ExpReward.ToString();
                    }

                    // GainedGold and the prints run before the gold is added, so the printed total
                    // is the old balance.
                    UIManager.Instance.GainedGold(gold);
                    print("Reward: " + gold);
                    print("Total gold: " + SaveManager.Instance.Data.Gold);

                    SaveManager.Instance.Data.Gold += gold;
                    PlayFabManager.Instance.OnGoldChanged(gold, true);

                    SaveManager.Instance.Data.PlayerExp += levelData.ExpReward;

                    // Progress advances only when the level just won is the current frontier
                    // level.
                    if (level == SaveManager.Instance.Data.Level)
                    {
                        SaveManager.Instance.Data.Level++;
                    }
                    SaveManager.Instance.Save();
                    PlayFabManager.Instance.PushData();
                    // Complete achievement
                    string achievementId = levelData.AchievementId;
                    if (!string.IsNullOrEmpty(achievementId))
                    {
                        SocialManager.Instance.ReportAchievement(100, achievementId);
                    }

                    print("New gold: " + SaveManager.Instance.Data.Gold);
                }
            }
        }
        else if(!_rewarded)
        {
            if (victory || gameOver)
            {
                _rewarded = true;
                _flyCamera.DisableControls();

                // In custom mode, victory means the right-hand army is gone, gameOver means the
                // left-hand one is, and both together is a draw.
                if(GameDatabase.Match.Level == -1)
                {
                    StartCoroutine(displayCustom());

                    if (victory && !gameOver)
                    {
                        print("Left Won!");
                        _customModeWinnerText.text = "LEFT WON!";
                    }
                    if (gameOver && !victory)
                    {
                        print("Right Won!");
                        _customModeWinnerText.text = "RIGHT WON!";
                    }
                    if (victory && gameOver)
                    {
                        print("Draw!");
                        _customModeWinnerText.text = "DRAW!";
                    }
                }
                else
                {
                    // Calls SetAbandonGamePenalty with zeros once the networked match has a
                    // result.
                    PlayFabManager.Instance.SetAbandonGamePenalty(0, 0);
		
		            int reward = 0;
                    int rewardXp = 0;
                    // Only one of these three branches can match, and it picks the winner text,
                    // gold and XP. If none matches, both rewards stay 0.
                    if (victory && !gameOver)
                    {
                        print("Left Won!");
                        _multiplayerWinnerText.text = "WINNER: " + PhotonNetwork.player.NickName;
                        reward = PhotonManager.Instance.rewardSetup.winGold;
                        rewardXp = PhotonManager.Instance.rewardSetup.winXP;
                    }
                    if (gameOver && !victory)
                    {
                        print("Right Won!");
                        _multiplayerWinnerText.text = "WINNER: " + PhotonManager.Instance.GetOpponentNickname();
                        reward = PhotonManager.Instance.rewardSetup.loseGold;
                        rewardXp = PhotonManager.Instance.rewardSetup.loseXP;
                    }
                    if (victory && gameOver)
                    {
                        print("Draw!");
                        _multiplayerWinnerText.text = "DRAW!";
                        reward = PhotonManager.Instance.rewardSetup.drawGold;
                        rewardXp = PhotonManager.Instance.rewardSetup.drawXP;
                    }

                    // The label starts with the gold amount and appends the XP change. For
                    // example, 50 gold and -10 XP reads "50 & -10PTS".
                    string xpText = reward.ToString();
                    bool showRankUp = false;
                    // win or lose XP
                    if (rewardXp != 0)
                    {
                        // The rank index is read before and after the change, with XP clamped at
                        // 0. When the index differs, the rank panel is filled and flagged to open,
                        // and newRank > startRank tells it whether the rank went up.
                        int startRank = PhotonManager.Instance.multiplayerSettings.GetRankData(SaveManager.Instance.Data.MultiplayerXP).index;
                        SaveManager.Instance.Data.MultiplayerXP += rewardXp;
                        if (SaveManager.Instance.Data.MultiplayerXP < 0)
                        {
                            SaveManager.Instance.Data.MultiplayerXP = 0;
                        }

                        PlayFabManager.Instance.PushMultiplayerXP();
                        xpText += (" & " + rewardXp + "PTS");
                        MultiplayerSettings.Rank rankData = PhotonManager.Instance.multiplayerSettings.GetRankData(SaveManager.Instance.Data.MultiplayerXP);

                        int newRank = rankData.index;
                        if (startRank != newRank)
                        {
                            _multiplayerRankUpPanel.ShowRank(SaveManager.Instance.Data.MultiplayerXP, rankData, newRank > startRank);
                            showRankUp = true;
                        }

                        // Wins and losses are counted by the sign of the XP change. A draw with
                        // positive draw XP counts as a win, and a zero change counts as neither.
                        if (rewardXp > 0)
                        {
                            SaveManager.Instance.Data.Wins++;
                        }
                        else
                        {
                            SaveManager.Instance.Data.Losses++;
                        }
                    }


                    _multiplayerGoldText.text = xpText;
                    SaveManager.Instance.Data.Gold += reward;
                    PlayFabManager.Instance.OnGoldChanged(reward, true);

                    SaveManager.Instance.Save();
                    PlayFabManager.Instance.PushData();
                    
                    StartCoroutine(displayMultiplayer(showRankUp));
                    // Disconnects right after saving, while the result panel is still waiting out
                    // its 2-second delay.
                    PhotonManager.Instance.Disconnect();
                }
            }
        }
    }

    /// <summary>
    /// Checks only the paused field, not the match or _rewarded. Archers are ticked through both
    /// loops.
    /// </summary>
    void FixedUpdate()
    {
        if (Paused)
        {
            return;
        }

        for (int i = 0; i < _worldCharacters.Count; i++)
        {
            Character entry = _worldCharacters[i];
            if (entry && entry.gameObject.activeInHierarchy)
            {
                entry.ManageFixedUpdate();
            }
        }

        for (int i = 0; i < _worldArchers.Count; i++)
        {
            archer entry = _worldArchers[i];
            if (entry && entry.gameObject.activeInHierarchy)
            {
                entry.ManageFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Reactivates the main camera object that DisableLoading deactivated. After two frame ends, it
    /// unloads unused assets and sets Time.timeScale back to 1.
    /// </summary>
    public void startGame()
    {
        StartCoroutine(IstartGame());
    }

    IEnumerator IstartGame()
    {
        _camera.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
        yield return new WaitForEndOfFrame();
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Asks the application to quit.
    /// </summary>
    public void endGame()
    {
        Application.Quit();
    }
}
