/*
 * Gathers the game's tuning and debug switches in one Unity asset: team tags, collision layers,
 * reward and rent amounts, ad and rendering options, audio, camera timings, and a link to the
 * GameDatabase asset. Every property is getter-only, so these values can be changed only through
 * the inspector or by editing the asset, never through this class. The field initializers set the
 * defaults that a newly created asset starts with; an existing asset keeps the values it has
 * already stored.
 */
using UnityEngine;
using UnityEngine.Audio;

public class GameSetup : ScriptableObject
{
    /// <summary>
    /// Ally and enemy settings come in matching pairs, one member per side, for tags, target masks,
    /// unit layers and damage layers.
    /// </summary>
    [SerializeField]
    private string _allyTag;
    [SerializeField]
    private string _enemyTag;

    /// <summary>
    /// LayerMask is a bitmask, so each target field can select several layers at once.
    /// </summary>
    [SerializeField]
    private LayerMask _allyTargetLayer;
    [SerializeField]
    private LayerMask _enemyTargetLayer;

    [SerializeField]
    private SingleUnityLayer _allyUnitLayer;
    [SerializeField]
    private SingleUnityLayer _enemyUnitLayer;

    [SerializeField]
    private SingleUnityLayer _allyDamageLayer;
    [SerializeField]
    private SingleUnityLayer _enemyDamageLayer;

    [SerializeField]
    private LayerMask _mapLimitsLayer;
    [SerializeField]
    private LayerMask _pickableLayer;

    [SerializeField]
    private SingleUnityLayer _rideableUnitLayer;//units that can be controller by others

    [SerializeField]
    private float _adsTimeLimit;

    [SerializeField]
    private int _loseMatchGoldReward;
    [SerializeField]
    private int _winReplayLevelReward;

    [Header("Physics")]
    [SerializeField]
    private PhysicMaterial _ragdollMaterial;

    [Header("Renting")]
    [SerializeField]
    private double _rentCostPercent;
    [SerializeField]
    private int _rentBattles;

    [Tooltip("Give infinite money on fresh game start. Use carefully!")]
    [SerializeField]
    private bool _infiniteMoney;
    [SerializeField]
    private bool _enableUnitControlling;
    [Tooltip("Override no Ads IAP")]
    [SerializeField]
    private bool _alwaysShowAds;

    [SerializeField]
    private bool _useAreaMode;

    /// <summary>
    /// Range limits the inspector slider to 0 through 10. It does not clamp values set from code or
    /// already stored in the asset.
    /// </summary>
    [Range(0, 10)]
    [Tooltip("Clone each unit placed by this amount")]
    [SerializeField]
    private int _cloneAmount;

    //Might help if something isnt compatible with pool
    [Tooltip("Enable pooling")]
    [Header("Debugging")]
    [SerializeField]
    private bool _pooling = true;

    [SerializeField]
    private bool _disableShadows;
    [SerializeField]
    private bool _disableAnimators;

    [Tooltip("How often units should check for the nearest enemy")]
    [Range(0, 10)]
    [SerializeField]
    private float _lookTargetFrequency = 0.5f;

    [Tooltip("Units will only target a new enemy after they kill their current one")]
    [SerializeField]
    private bool _onlyTargetWhenKilled;

    [Range(0, 60)]
    [SerializeField]
    private int _frameRate = 30;

    [Tooltip("Use this percent of maximum resoltion of device screen")]
    [Range(0.1f,1)]
    [SerializeField]
    private float _resolution = 1f;

    [SerializeField]
    [Space]
    private bool _enableIngameDebugMenu;

    [Range(0, 2)]
    [SerializeField]
    [Tooltip("0 to auto update(default)")]
    private float _unitAnimationUpdateRate;

    [SerializeField]
    [Space(10)]
    private GameDatabase _database;

    [SerializeField]
    [Header("Audio")]
    private AudioMixer _mixer;
    [SerializeField]
    private AudioClip _hitmarkAudio;

    [Header("Camera Animations")]
    [SerializeField]
    private float _cameraMovementAcceleration = 1;
    [SerializeField]
    private float _cameraRotationAcceleration = 1;
    [SerializeField]
    private float _cameraRotationDelay = 1;

    public string AllyTag
    {
        get { return _allyTag; }
    }

    public string EnemyTag
    {
        get { return _enemyTag; }
    }

    public LayerMask AllyTargetLayer
    {
        get { return _allyTargetLayer; }
    }

    public LayerMask EnemyTargetLayer
    {
        get { return _enemyTargetLayer; }
    }

    public SingleUnityLayer AllyUnitLayer
    {
        get { return _allyUnitLayer; }
    }

    public SingleUnityLayer EnemyUnitLayer
    {
        get { return _enemyUnitLayer; }
    }

    public SingleUnityLayer AllyDamageLayer
    {
        get { return _allyDamageLayer; }
    }

    public SingleUnityLayer EnemyDamageLayer
    {
        get { return _enemyDamageLayer; }
    }

    public GameDatabase Database
    {
        get { return _database; }
    }

    public bool Pooling
    {
        get { return _pooling; }
    }

    public AudioMixer Mixer
    {
        get { return _mixer; }
    }

    public LayerMask MapLimitsLayer
    {
        get { return _mapLimitsLayer; }
    }

    public float AdsTimeLimit
    {
        get { return _adsTimeLimit; }
    }

    public bool InfiniteMoney
    {
        get { return _infiniteMoney; }
    }

    public int LoseMatchGoldReward
    {
        get { return _loseMatchGoldReward; }
    }

    public int WinReplayLevelReward
    {
        get { return _winReplayLevelReward; }
    }

    public double RentCostPercent
    {
        get { return _rentCostPercent; }
    }

    public int RentBattles
    {
        get { return _rentBattles; }
    }

    public bool EnableUnitControlling
    {
        get { return _enableUnitControlling; }
    }

    public bool AlwaysShowAds
    {
        get { return _alwaysShowAds; }
    }

    public bool UseAreaMode
    {
        get { return _useAreaMode; }
    }

    public int CloneAmount
    {
        get { return _cloneAmount; }
    }

    public bool DisableShadows
    {
        get { return _disableShadows; }
    }

    public bool DisableAnimators
    {
        get { return _disableAnimators; }
    }

    public float LookTargetFrequency
    {
        get { return _lookTargetFrequency; }
    }

    public LayerMask PickableLayer
    {
        get { return _pickableLayer; }
    }

    public bool OnlyTargetWhenKilled
    {
        get { return _onlyTargetWhenKilled; }
    }

    public int FrameRate
    {
        get { return _frameRate; }
    }

    public bool EnableIngameDebugMenu
    {
        get { return _enableIngameDebugMenu; }
    }

    public float Resolution
    {
        get { return _resolution; }
    }

    public SingleUnityLayer RideableUnitLayer
    {
        get { return _rideableUnitLayer; }
    }

    public float UnitAnimationUpdateRate
    {
        get { return _unitAnimationUpdateRate; }
    }

    public AudioClip HitmarkAudio
    {
        get { return _hitmarkAudio; }
    }

    public float CameraMovementAcceleration
    {
        get { return _cameraMovementAcceleration; }
    }

    public float CameraRotationAcceleration
    {
        get { return _cameraRotationAcceleration; }
    }

    public float CameraRotationDelay
    {
        get { return _cameraRotationDelay; }
    }

    public PhysicMaterial RagdollMaterial
    {
        get { return _ragdollMaterial; }
    }
}
