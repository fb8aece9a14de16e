/*
 * Runs one battle unit: its stats and team setup, automatic target selection, steering through a
 * NavMeshAgent, damage, knockback, death, riding, first-person control and multiplayer sync over
 * Photon. The manager drives it each frame through ManageUpdate and ManageFixedUpdate.
 * ManageUpdate picks targets with findCurrentTarget, moves or stops the agent and toggles shooting
 * through SetShooting. ManageFixedUpdate clears the cached position and decays knockback. In a
 * room with more than one player, units on the enemy side of this peer don't decide their own
 * targets or shooting, and units on the ally side don't apply local damage; that state arrives as
 * events handled by OnRemoteMessage. Awake must run before Start and the update calls, because it
 * caches the agent, transform, base speed and maximum lives they depend on.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;

/// <summary>
/// Implements IPunObservable so that OnPhotonSerializeView streams position and rotation whenever
/// the PhotonView's synchronization is on.
/// </summary>
public class Character : MonoBehaviour, IPunObservable {

   /// <summary>
   /// Raised by the projectile overload of Damage before any health change, with the projectile
   /// that hit.
   /// </summary>
   public delegate void d_projectileHit(Projectile projectile);
   public d_projectileHit OnProjectileHit;
   /// <summary>
   /// Raised inside Damage before health is lowered; a subscriber can call CancelNextDamage here to
   /// make the current hit do nothing.
   /// </summary>
   public delegate void d_preDamage(Character inflicter);
   public d_preDamage OnPreDamage;
   /// <summary>
   /// Raised on every MoveFeedback call, including repeats of the same value, unlike the network
   /// event, which is sent only on a change.
   /// </summary>
   public delegate void d_move(bool moving);
   public d_move OnMove;
   /// <summary>
   /// Raised once at the end of Die, after the unit has entered its dead state and left the
   /// manager.
   /// </summary>
   public delegate void d_dead();
   public d_dead OnDead;
	/// <summary>
	/// Raised through ConfirmKill on the unit whose hit left a victim at zero or fewer lives.
	/// </summary>
	public delegate void d_kill(Character character);
	public d_kill OnKill;

	#region attributes
	/// <summary>
	/// Auto and Neutral leave the prefab's tag and layers untouched; only Ally and Enemy make
	/// SetupTeam rewrite them.
	/// </summary>
	public enum teaming
	{
		Auto,
		Ally,
		Enemy,
		Neutral
	}
	
	public enum terrainType
	{
		Ground,
		Air
	}
	
	/// <summary>
	/// Decides which terrain kinds findCurrentTarget may choose as the current target; anything
	/// else can only become the nearest-enemy fallback.
	/// </summary>
	public enum targetType
	{
		Ground,
		Air,
		GroundAndAir,
		AirThenGround
	}
	
	/// <summary>
	/// StopMovement halts the agent when in range. CircleAround strafes to the right while
	/// attacking. PassThrough and Tackle run to a point _travelDistance beyond the target.
	/// </summary>
	public enum attackMode
	{
		StopMovement,
		CircleAround,
		PassThrough,
		Tackle
	}
	
	[SerializeField] private teaming _team;
	[SerializeField] private terrainType _terrainType;
	[SerializeField] private targetType _targetType;
	[SerializeField] private attackMode _attackMode;
	/// <summary>
	/// Added to stopping and attack distances, so a large target is engaged from farther away.
	/// </summary>
	[Tooltip("Size of object used by AI to define real distance")][SerializeField] private float _size;
	/// <summary>
	/// Subtracted from incoming knockback, and also scales the ragdoll Rigidbody mass.
	/// </summary>
	[Tooltip("Resistance to Knockback")][SerializeField] private float _mass;
	[Tooltip("Extra distance to travel on PassThrough and Tackle mode")][SerializeField] private float _travelDistance = 20;
	
	//CACHE
	private BattleGrid _grid;
	protected Transform _transform;
	
	public float Size {
		get {
			return _size;
		}
	}
	public float Mass {
		get {
			return _mass;
		}
	}
	
	/// <summary>
	/// The offset axes are mixed: x runs along forward, z along right and y along up. For example,
	/// an offset of (1, 2, 0) puts the centre 1 unit ahead of the pivot and 2 units above it.
	/// </summary>
	public Vector3 BodyCenter {
		get {
			Vector3 center = _transform.forward * _bodyCenterOffset.x;
			center += _transform.right * _bodyCenterOffset.z;
			center += _transform.up * _bodyCenterOffset.y;
			
			return center + _transform.position;
		}
	}
	
	[SerializeField] private Vector3 _bodyCenterOffset;

	/// <summary>
	/// Current health; Damage lowers it without clamping, so it can go below zero.
	/// </summary>
	public float lives;
	/// <summary>
	/// Captured from lives in Awake and reset by a Health upgrade; Heal clamps to it.
	/// </summary>
	private float _maxLives;

	/// <summary>
	/// For example, 30 lives out of 120 gives 0.25.
	/// </summary>
	public float HealthPercent {
		get {
			return lives / _maxLives;
		}
	}
	
	public float damage;

	[Range(0.0f, 1.0f)][SerializeField] private float _lifeSteal;
	
	/// <summary>
	/// Counts one extra hit per extra spawner unless the archer alternates spawners. For example,
	/// damage 10 with two extra spawners gives 30.
	/// </summary>
	public float TotalDamage{
		get {
			float totalDamage = damage;
			if (Archer && !Archer.AlternateSpawn)
			{
				totalDamage += (damage * Archer.ExtraSpawners.Length);
			}
			return totalDamage;
		}
	}

    private archer _archer;
    /// <summary>
    /// Looked up lazily on first access and cached afterwards.
    /// </summary>
    public archer Archer
    {
        get
        {
            if (!_archer)
            {
                _archer = GetComponent<archer>();
            }

            return _archer;
        }
    }

    //atribs
    protected const float minAttackDistance = 250f;
	/// <summary>
	/// Set by SetupTeam to the opposing team's tag.
	/// </summary>
	public string attackTag;
	public string attackCastleTag;
	
	private bool _shooting;
	
	public ParticleSystem dieParticles;
	[SerializeField] private ParticleSystem _healParticles;
	[SerializeField] private GameObject _dieEffect;
	
	private float _originalSpeed;
	[HideInInspector]
	public bool selected;
	
	/// <summary>
	/// A target matching _targetType; DelayedSetTarget keeps this and _nearestEnemy mutually
	/// exclusive.
	/// </summary>
	private Character _currentTarget;

	public Character CurrentTarget {
		get {
			return _currentTarget;
		}
	}

	private bool _noTargetsLeft;
	/// <summary>
	/// A fallback of any terrain type that the unit approaches but never shoots at.
	/// </summary>
	private Character _nearestEnemy;
	
	/// <summary>
	/// When true, the unit runs to _extraTarget (used by PassThrough and Tackle), and target
	/// rescans are paused until it arrives or stalls.
	/// </summary>
	private bool _goExtraTarget;
	private Vector3 _extraTarget;

	/// <summary>
	/// The position is read from the transform once and reused until ManageFixedUpdate clears this
	/// flag, so within that window Position can lag behind a moving transform.
	/// </summary>
	private bool _positionCached = false;
	private Vector3 _newFramePositionValue;
	public Vector3 Position {
		get {
			if (_positionCached)
			{
				return _newFramePositionValue;
			}
			
			if (!_transform)
			{
				_transform = transform;
			}
			_positionCached = true;
			_newFramePositionValue = _transform.position;
			
			return _newFramePositionValue;
        }
	}

	private Quaternion _previousRotation;

	/// <summary>
	/// Degrees turned since the rotation stored at the end of the previous ManageUpdate, so this is
	/// a per-frame turn amount.
	/// </summary>
	public float RotationSpeed {
		get {
			return Quaternion.Angle(_transform.rotation, _previousRotation);
		}
	}
	
	[HideInInspector]
	public Vector3 castleAttackPosition;
	
	protected Animator _animator;
	[Tooltip("This unit can aim down sights")][SerializeField] Scoper _scoper;

	public Animator Animator {
		get {
			return _animator;
		}
	}
	
	protected NavMeshAgent agent;
	private Rigidbody _body;

	public NavMeshAgent Agent {
		get {
			return agent;
		}
	}
	
	public bool Shooting {
		get {
			return _shooting;
		}
	}
	
	public bool Dead {
		get {
			return _dead ;
		}
	}
	
	private bool _dead = false;
	private GameObject[] enemies;
	
	private bool goingToClickedPos;
	private float startLives;
	private float defaultStoppingDistance;
	/// <summary>
	/// Consumed by the next Damage call, which then returns without any effect.
	/// </summary>
	private bool _cancelNextDamage = false;
	
	[SerializeField] private Transform _fpsCameraPosition;
	[SerializeField] private Transform _thirdPersonPosition;
	[SerializeField] private Transform _flagHolder;
	/// <summary>
	/// The vertical rotator when one is assigned, otherwise the unit's own transform.
	/// </summary>
	private Transform _baseTransform;
	[SerializeField] private Transform _verticalRotator;
	public Transform FpsCameraPosition {
		get {
			return _fpsCameraPosition;
		}
	}

	public bool KnockedBack {
		get {
			return _isKnockedBack;
		}
	}
	
	public Transform ThirdPersonPosition {
		get {
			return _thirdPersonPosition;
		}
	}
	
	public Transform FlagHolder {
		get {
			return _flagHolder;
		}
	}
	
	private Transform _fpsCamera;
	/// <summary>
	/// Countdown in seconds until the next target rescan in findCurrentTarget.
	/// </summary>
	private float _currentTargetUpdate;
	/// <summary>
	/// Seconds between rescans; Awake overwrites this value from the settings.
	/// </summary>
	private float _targetUpdateRate = 2;
	private GameObject castle;

	#region Animations
	/// <summary>
	/// The integer value of each entry is written to the animator's WeaponType_int parameter, so
	/// reordering or inserting entries changes the number sent for every entry after that point.
	/// </summary>
	enum weaponType
	{
		NoWeapon,
		
		Pistol,
		AssultRifle01,
		AssultRifle02,
		Shotgun,
		SniperRifle,
		Rifle,
		SubMachineGun,
		RPG,
		MiniGun,
		
		Grenades,
		
		Melee,
		Bow,
		
		Spear,
		Longsword,
		Farmer,
		
		Hammer,
		BigAxe,
		GreatSword,
		
		SwordAndShield,
		NinjaDoubleSword,
		
		spear2,
		Sourcer,
		Crossbow,
		Clown,
		
		Mage,
		BigOrk,
		zombie,
		Doctor,
		Teleport,
		scythes,
		Heavy_Halbert,
		Prisoner,
		
		SmallDragon,
		Golem,
		BigGolem,
		Dragon,
		Helicopter,
		Crocodile,
		Wiking,
		BloodDemon,
		EvilFairy,
		
		Dragonslayer,
		DragonMount,
		Elephant,
		
		Griffin,
		KingCobra,
		Scorpion,
		Tentacles,
		Chicken,
		Boar,
		Bat,
        DualDeagle,
        Cobra,
        DeathKnight,
        Throw,
    }
	
	[SerializeField] private Ability _ability;
	
	[SerializeField][Header("Animations")] private weaponType _weaponType;
	[SerializeField] private float _bodyRotation;
	[SerializeField] private float _attackRotation;
	
	#region Animation Hashes
	/// <summary>
	/// These strings must match parameter names in the animator controller; Start hashes them once.
	/// </summary>
	private const string _WeaponType_int = "WeaponType_int";
	private const string _Body_Horizontal_f = "Body_Horizontal_f";
	private const string _Body_Vertical_f = "Body_Vertical_f";
	private const string _DeathType_int = "DeathType_int";
	private const string _Speed_f = "Speed_f";
	private const string _Death_b = "Death_b";
	private const string _Shoot_b = "Shoot_b";
	private const string _KnockBack = "KnockBack";
	
	//Specific
	private const string _Death_S = "Death_S";
	private const string _KnockBack_S = "KnockBack_S";
	private const string _Rotation_speed = "Speed_rotation";
	
	private const string _ChargeAttack = "Charge";
	private const string _Charged_Attack = "Charged_Attack";
	
	/// <summary>
	/// Filled only in Start and only when an animator exists; otherwise they stay 0.
	/// </summary>
	private int _WeaponType_intHash;
	private int _Body_Horizontal_fHash;
	private int _Body_Vertical_fHash;
	private int _DeathType_intHash;
	protected int _Speed_fHash;
	private int _Death_bHash;
	private int _Shoot_bHash;
    public int ShootBHash
    {
        get
        {
            return _Shoot_bHash;
        }
    }

    private int _ChargeAttackHash;
    public int ChargeAttackHash
    {
        get
        {
            return _ChargeAttackHash;
        }
    }

    /// <summary>
    /// Set only when the archer has a positive AttackCharge; otherwise both charge hashes read 0.
    /// </summary>
    private int _Charged_AttackHash;
    public int Charged_AttackHash
    {
        get
        {
            return _Charged_AttackHash;
        }
    }

    private int _KnockBackHash;
	private int _Death_SHash;
	private int _KnockBack_SHash;
	private int _Rotation_speed_SHash;
	#endregion
	
	[Tooltip("Use generic death animation or personalized one")]
	[SerializeField] private bool _personalDeathAnimation;
	[SerializeField] private bool _haveDeadthAnimation = true;
	[Tooltip("Use generic knockback animation or personalized one")]
	[SerializeField] private bool _personalKnockbackAnimation;
	[SerializeField] private bool _haveRotationAnimation;
	/// <summary>
	/// When positive, Start puts the animator into manual update mode and Animate steps it at this
	/// interval.
	/// </summary>
	private float _animatorUpdateRate;
	private float _currentAnimatorTime;
	private float _animatorUpdateOffset;
	/// <summary>
	/// Horizontal push velocity in units per second, built up in Damage and decayed toward zero in
	/// ManageFixedUpdate.
	/// </summary>
	private Vector3 _knockBack;
	[SerializeField][Header("Skin")] private SkinnedMeshRenderer _renderer;
	[SerializeField] private ColorGroup _skinColors;
	/// <summary>
	/// Describes the skin recolour applied by ColorIt: pixels close to TargetColor within Threshold
	/// are shifted toward NewColor.
	/// </summary>
	[System.Serializable]
	public class ColorGroup {
		[SerializeField] private Color32 _targetColor;
		[SerializeField] private Color32 _newColor;
		[Range(0.0f, 0.5f)][SerializeField] private float _threshold;
		
		public Color32 TargetColor {
			get {
				return _targetColor;
			}
		}
		
		public Color32 NewColor {
			get {
				return _newColor;
			}
		}
		
		public float Threshold {
			get {
				return _threshold;
			}
		}
	}
	#endregion

	#endregion

	private Character _nearestTarget;
	private float _nearestDistance;
	private bool _isKnockedBack;
	/// <summary>
	/// Derived in Start from the object's tag; a tag that matches neither team leaves it false.
	/// </summary>
	private bool _isEnemy;
	
	public SkinnedMeshRenderer Renderer {
		get {
			return _renderer;
		}
	}
	
	public ColorGroup SkinColors {
		get {
			return _skinColors;
		}
	}
	
	#region properties
	public BattleGrid Grid {
		get {
			return _grid;
		}
		set {
			_grid = value;
		}
	}
	
	[SerializeField] private bool _bakeMesh = true;
	
	public bool BakeMesh {
		get {
			return _bakeMesh;
		}
	}

	[Header("Controlling")] private bool _controlled;

	/// <summary>
	/// Taking control stops the agent and releasing control resumes it, except while riding. In a
	/// multiplayer room the change is broadcast as event 4, and view sync is switched on; the
	/// SyncWithView setter forces sync on whenever Controlled is true.
	/// </summary>
	public bool Controlled {
		get {
			return _controlled;
		}
		set {
			_controlled = value;
			if (!_rideable)
			{
				if (_controlled)
				{
					agent.Stop();
				}
				else
				{
					agent.Resume();
				}
			}
			
			if ((PhotonManager.Instance != null) && (PhotonNetwork.room.PlayerCount > 1))
			{
				object[] content = new object[]{photonID, value};
				RaiseEventOptions raiseEventOptions = RaiseEventOptions.Default;
				// Control, target, shooting and move events share sequence channel 0, while damage
				// uses channel 1, so the two streams are ordered independently.
				raiseEventOptions.SequenceChannel = 0;
				PhotonNetwork.RaiseEvent((byte)4, content, true, raiseEventOptions);
				
				if (photonView != null)
				{
					SyncWithView = _controlled;
				}
			}
		}
	}
	
	public teaming Team {
		get {
			return _team;
		}
	}
	
	public terrainType TerrainType {
		get {
			return _terrainType;
		}
	}
	
	/// <summary>
	/// The fraction of damage dealt that Damage heals back onto this unit.
	/// </summary>
	public float AbsorbAmount {
		get {
			return LifeSteal;
		}
	}

	private FieldArea _area;
	public FieldArea Area {
		get {
			return _area;
		}
		set {
			_area = value;
		}
	}
	
	public float LifeSteal {
		get {
			return _lifeSteal;
		}
		set {
			_lifeSteal = value;
		}
	}

	public bool IsEnemy
	{
		get
		{
			return _isEnemy;
		}
	}

	public Scoper Scoper
	{
		get
		{
			return _scoper;
		}
	}

	public Transform BaseTransform {
		get {
			return _baseTransform;
		}
	}
	
	[SerializeField] private bool _canRide;
	[SerializeField] private bool _isRiding;
	
	public bool CanRide {
		get {
			return _canRide;
		}
	}

    private Rideable _rideable;

    [SerializeField] private UnityEngine.Animator _extraAnimator;
    [Tooltip("Attack rotation is the same as idle rotation")]
    [SerializeField] bool _sharedRotation = true;
    [SerializeField] bool _neverStop;
    private int _rideLayerIndex;

    public bool IsFPS
    {
        get
        {
            return _isFPS;
        }
    }

    /// <summary>
    /// Set only by event 4 on enemy units, and cleared when another player disconnects.
    /// </summary>
    public bool IsRemoteControlled { get; private set; }
    private const string _rideLayer = "RideLegs";
	#endregion
	
	#region cycle
	[Tooltip("Activate when enter fps or tps on this unit")][SerializeField] private GameObject _activateOnSelected;
	
	/// <summary>
	/// Without a manager instance this returns before caching the agent, transform and _maxLives.
	/// </summary>
	private void Awake()
	{
		if (!Manager.Instance)
		{
			return;
		}
		
		bool disableShadows = true;
		bool disableAnimators = true;
		
		#region control if the devmenu is enabled
		// The debug-menu options, when enabled, replace the game setup values for every setting
		// read below.
		if (Manager.Instance.GameSetup.EnableIngameDebugMenu)
		{
			disableShadows = DebugMenu.Options.Shadows;
			_targetUpdateRate = DebugMenu.Options.TargetFrequency;
			disableAnimators = DebugMenu.Options.Animators;
			
			_onlyTargetKilled = DebugMenu.Options.TargetKill;
			_useAreaMode = DebugMenu.Options.AreaMode;
		}
		else
		{
			disableShadows = Manager.Instance.GameSetup.DisableShadows;
			_targetUpdateRate = Manager.Instance.GameSetup.LookTargetFrequency;
			disableAnimators = Manager.Instance.GameSetup.DisableAnimators;
			
			_onlyTargetKilled = Manager.Instance.GameSetup.OnlyTargetWhenKilled;
			_useAreaMode = Manager.Instance.GameSetup.UseAreaMode;
		}
		#endregion

        #region controls the destruction of extra components
        if (disableShadows)
		{
			Destroy(GetComponentInChildren<LostPolygon.SwiftShadows.SwiftShadow>());
		}
		
		if (disableAnimators)
		{
			// Removes the child Animator when disabling is requested; later code reads it through
			// _animator.
			Destroy(GetComponentInChildren<Animator>());
		}
        #endregion

        agent = GetComponent<NavMeshAgent>();
		
		if (agent)
		{
			// The baseline that SpeedUp adds to and that ManageUpdate decays back toward.
			_originalSpeed = agent.speed;
			agent.autoBraking = true;
		}

		// Whatever lives holds in the inspector becomes the cap for healing and for HealthPercent.
		_maxLives = lives;

		if (!_transform)
		{
			_transform = transform;
		}

        if (_verticalRotator)
        {
            _baseTransform = _verticalRotator;
        }
        else
        {
            _baseTransform = _transform;
        }

        if (_activateOnSelected)
        {
            _activateOnSelected.SetActive(false);
        }
	}

    /// <summary>
    /// SetupTeam runs first so the tag is final before _isEnemy is read from it below.
    /// </summary>
    private void Start()
    {
        SetupTeam();
        if (!Manager.Instance)
        {
            return;
        }

        #region control if the unit is remote controlled
        photonView = GetComponent<PhotonView>();
        if (photonView != null)
        {
            // Streaming starts off; SyncWithView turns it on when control of the unit changes.
            photonView.synchronization = ViewSynchronization.Off;
        }

        #endregion

        if (CompareTag(Manager.Instance.GameSetup.AllyTag))
		{
			_isEnemy = false;
		}
		else if (CompareTag(Manager.Instance.GameSetup.EnemyTag))
		{
			_isEnemy = true;
		}
		
		AddAsCharacter();
		
		//Animator setup
		_animator = GetComponentInChildren<Animator>();

        #region set initial animations

        if (_animator)
        {
            _WeaponType_intHash = Animator.StringToHash(_WeaponType_int);
            _Body_Horizontal_fHash = Animator.StringToHash(_Body_Horizontal_f);
            _Body_Vertical_fHash = Animator.StringToHash(_Body_Vertical_f);
            _DeathType_intHash = Animator.StringToHash(_DeathType_int);
            _Speed_fHash = Animator.StringToHash(_Speed_f);
            _Death_bHash = Animator.StringToHash(_Death_b);
            _Shoot_bHash = Animator.StringToHash(_Shoot_b);
            _KnockBackHash = Animator.StringToHash(_KnockBack);

            //Specific
            _Death_SHash = Animator.StringToHash(_Death_S);
            _KnockBack_SHash = Animator.StringToHash(_KnockBack_S);

            if (_haveRotationAnimation)
            {
                _Rotation_speed_SHash = Animator.StringToHash(_Rotation_speed);
            }

            // Passes the enum's integer value to the animator, along with the idle body angle.
            _animator.SetInteger(_WeaponType_intHash, (int)_weaponType);
            _animator.SetFloat(_Body_Horizontal_fHash, _bodyRotation);

            if (CanRide)
            {
                // The ride layer index is looked up only for units that can ride, which matches
                // the check at the start of Mount.
                _rideLayerIndex = _animator.GetLayerIndex(_rideLayer);
            }

            if (Archer && Archer.AttackCharge > 0)
            {
                _ChargeAttackHash = Animator.StringToHash(_ChargeAttack);
                _Charged_AttackHash = Animator.StringToHash(_Charged_Attack);
            }
        }

        #endregion

        Manager.Instance.AddCharacter(this);

        selected = false;
		goingToClickedPos = false;
        startLives = lives;

        #region Initial Setup
        if (agent)
        {
            defaultStoppingDistance = agent.stoppingDistance;
        }

        findClosestCastle();

        // Works on a copy of the ability so per-unit state doesn't land on the shared asset; Setup
        // is called before Initialize.
        if (_ability)
        {
            _ability = Instantiate(_ability);
            _ability.Setup(this);
            _ability.Initialize();
        }

        #endregion

        if (_animator)
		{
			if (_animatorUpdateRate > 0)
			{
				// A random offset of 0 to 0.4 s staggers manual animator ticks so units don't all
				// update on the same frame.
				_animatorUpdateOffset = UnityEngine.Random.Range(0.0f, 0.4f);
				_animator.SetTimeUpdateMode (UnityEngine.Experimental.Director.DirectorUpdateMode.Manual);
			}

            if (_isRiding)
            {
                _animator.SetLayerWeight(_rideLayerIndex, 1);
            }
		}
		
		Collider[] colliders = GetComponents<Collider>();
		
		for (int i = 0; i < colliders.Length; i++)
		{
			// Every collider on the unit gets the ragdoll physics material from the setup.
			colliders[i].sharedMaterial = Manager.Instance.GameSetup.RagdollMaterial;
		}

	}

	private void OnEnable()
	{
		// The event subscriptions are paired with the removals in OnDisable, so a disabled unit
		// stops receiving messages.
		if ((PhotonManager.Instance != null))
		{
			PhotonNetwork.OnEventCall += this.OnRemoteMessage;
			PhotonManager.Instance.onOtherDisconnected += OnRemotePlayerDisconnected;
		}
	}

	private void OnDisable()
	{
		PhotonNetwork.OnEventCall -= this.OnRemoteMessage;
		if (PhotonManager.Instance != null)
		{
			PhotonManager.Instance.onOtherDisconnected -= OnRemotePlayerDisconnected;
		}
	}

	public void SetMaterial (Material material) {
		if (_renderer)
		{
			_renderer.material = material;
		}
	}

	/// <summary>
	/// Builds a new material with the same shader and a recoloured copy of the main texture, then
	/// assigns it to the renderer. Only the shader and _MainTex carry over from the old material.
	/// GetPixels32 requires a readable texture. Returns null when there is no renderer.
	/// </summary>
	public Material ColorIt () {
		if (!_renderer)
		{
			return null;
		}
		
		Material newMaterial = new Material (_renderer.sharedMaterial.shader);
		Texture2D oldTexture = (Texture2D)_renderer.sharedMaterial.GetTexture ("_MainTex");
		Texture2D texture = Instantiate (_renderer.sharedMaterial.mainTexture) as Texture2D;
		Color32[] pixels = oldTexture.GetPixels32 ();
		Color32[] newPixels = new Color32[pixels.Length];
		
		// Each pixel is either remapped or copied unchanged, so the output has the same size and
		// layout as the source.
		for (int i = 0; i < newPixels.Length; i++) {
			bool targetColor = ColorEqual (pixels [i], _skinColors.TargetColor, _skinColors.Threshold);
			if (targetColor) {
				newPixels [i] = ColorDifference (pixels [i], _skinColors.TargetColor, _skinColors.NewColor);
			} else {
				newPixels [i] = pixels [i];
			}
		}
		
		texture.SetPixels32 (newPixels);
		texture.Apply (true);
		
		newMaterial.SetTexture ("_MainTex", texture);

        SetMaterial(newMaterial);

		return newMaterial;
	}
	
	/// <summary>
	/// The colours are compared per channel on the 0 to 1 scale, and alpha is ignored. For example,
	/// with a threshold of 0.1, a red value of 0.55 matches a target of 0.5.
	/// </summary>
	private bool ColorEqual (Color color1, Color color2, float threshold) {
		return Mathf.Abs (color1.r - color2.r) < threshold && Mathf.Abs (color1.g - color2.g) < threshold && Mathf.Abs (color1.b - color2.b) < threshold;
	}
	
	/// <summary>
	/// Each channel starts at the new colour and moves back toward the original by how far the
	/// pixel is from the target. For example, new r 0.2, original 0.6 and target 0.5 give a
	/// distance of 0.1 and a result of 0.2 + 0.1 × 0.4 = 0.24. An exact match gives the new colour.
	/// </summary>
	private Color ColorDifference (Color original, Color target, Color newColor) {
		Color colorDif = new Color();
		
		colorDif.r = Mathf.Lerp (newColor.r, original.r, Mathf.Abs (original.r - target.r));
		colorDif.b = Mathf.Lerp (newColor.b, original.b, Mathf.Abs (original.b - target.b));
		colorDif.g = Mathf.Lerp (newColor.g, original.g, Mathf.Abs (original.g - target.g));
		colorDif.a = Mathf.Lerp (newColor.a, original.a, Mathf.Abs (original.a - target.a));
		
		return colorDif;
	}

#endregion

#region auxiliar functions
	/// <summary>
	/// Sets the tag, attack tag, unit layer, damage-area layer and archer target layer from the
	/// setup for Ally or Enemy. Auto returns at once, and Neutral matches neither branch.
	/// </summary>
	private void SetupTeam()
	{
		if (_team == teaming.Auto)
		{
			return;
		}
	
		GameSetup setup = Manager.Instance.GameSetup;
	
		if (_team == teaming.Ally)
		{
			tag = setup.AllyTag;
			attackTag = setup.EnemyTag;
			gameObject.layer = setup.AllyUnitLayer.LayerIndex;

			DamageArea area = GetComponentInChildren<DamageArea>();
			
			if (area != null)
			{
				area.gameObject.layer = setup.AllyDamageLayer.LayerIndex;
			}
			
			var archer = GetComponent<archer>();
            if (archer != null)
            {
                archer.TargetsLayer = setup.AllyTargetLayer;
            }
		}
		else if (_team == teaming.Enemy)
		{
			tag = setup.EnemyTag;
			attackTag = setup.AllyTag;
			gameObject.layer = setup.EnemyUnitLayer.LayerIndex;

			DamageArea area = GetComponentInChildren<DamageArea>();
			
			if (area != null)
			{
				area.gameObject.layer = setup.EnemyDamageLayer.LayerIndex;
			}
			
			var archer = GetComponent<archer>();
			
			if (archer != null)
			{
				archer.TargetsLayer = setup.EnemyTargetLayer;
			}
		}
	}
	
	/// <summary>
	/// Registers the unit with the manager under the player or enemy side, based on _isEnemy.
	/// </summary>
	protected virtual void AddAsCharacter()
	{
		if (!_isEnemy)
		{
			Manager.Instance.AddCharacter(this, BattleGrid.teamside.Player);
		}
		else if (_isEnemy)
		{
			Manager.Instance.AddCharacter(this, BattleGrid.teamside.Enemy);
		}
	}
	
	/// <summary>
	/// Attack adds to damage. Health adds to lives and then resets the cap to the new lives value.
	/// Speed rebases _originalSpeed so the speed decay in ManageUpdate doesn't pull the upgrade
	/// back off.
	/// </summary>
	public void Upgrade (GridSlot.upgrade upgrade, float amount)
	{
        if (upgrade == GridSlot.upgrade.Attack)
        {
            damage += amount;
        }
        else if (upgrade == GridSlot.upgrade.Health)
        {
            lives += amount;
            _maxLives = lives;
        }
        else if (upgrade == GridSlot.upgrade.Speed)
        {
            NavMeshAgent agent = GetComponent<NavMeshAgent>();

            agent.speed += amount;
            _originalSpeed = this.agent.speed;
        }
    }
	
	/// <summary>
	/// Does nothing unless the unit can ride and isn't riding yet. It parents the unit to the seat
	/// at zero local pose, hands over the current target and stopping distance, weights the ride
	/// layer fully and disables its own agent so the mount does the moving.
	/// </summary>
	public void Mount (Rideable rideable)
	{
		if (!_canRide || _isRiding)
		{
			return;
		}

		_rideable = rideable;
		
		_transform.SetParent (_rideable.Seat);
		_transform.localPosition = Vector3.zero;
		_transform.localRotation = Quaternion.identity;
		_isRiding = true;
		_rideable.Target = CurrentTarget;
		
		_rideable.Agent.stoppingDistance = Agent.stoppingDistance;

        if (_animator)
        {
            _animator.SetLayerWeight(_rideLayerIndex, 1);
        }

        agent.enabled = false;
	}
	
	/// <summary>
	/// Detaches from the mount and drops the ride layer weight; the unit's own agent stays
	/// disabled.
	/// </summary>
	private void UnMount ()
	{
		if (_rideable)
		{
			_rideable.DesMount ();
			_transform.SetParent (null);
			_isRiding = false;

            if (_animator)
            {
                _animator.SetLayerWeight(_rideLayerIndex, 0);
            }
        }
	}
	
	private bool _isFPS = false;
	
	/// <summary>
	/// Parents the given camera at the first-person anchor with zero local pose and shows the
	/// selected-only object; ExitFPS reverses both.
	/// </summary>
	public void FpsMode (Transform camera)
	{
		_isFPS = true;
		_fpsCamera = camera;
		_fpsCamera.SetParent (FpsCameraPosition);
		_fpsCamera.localPosition = Vector3.zero;
		_fpsCamera.localRotation = Quaternion.identity;

        if (_activateOnSelected)
        {
            _activateOnSelected.SetActive(true);
        }
    }
	
	public void ExitFPS () {
		_isFPS = false;

        if (_activateOnSelected)
        {
            _activateOnSelected.SetActive(false);
        }
		
		if (_fpsCamera)
		{
			_fpsCamera.SetParent(null);
			_fpsCamera = null;
		}
	}
	
	/// <summary>
	/// Keeps one pool per prefab name, created on first use, so later spawns of the same prefab
	/// reuse instances.
	/// </summary>
	private Transform Spawn (GameObject gameobject, Vector3 position, Quaternion rotation) {
        if (!PoolManager.Pools.ContainsKey (gameobject.name)) {
			PoolManager.Pools.Create (gameobject.name);
		}
		
		return PoolManager.Pools [gameobject.name].Spawn (gameobject.transform, position, rotation);
	}
	
	/// <summary>
	/// Returns early when already at full health and clamps at the cap. For example, 90 of 100
	/// healed by 25 ends at 100.
	/// </summary>
	public void Heal (float amount, bool showparticles)
	{
		if (lives == _maxLives)
		{
			return;
		}
		
		lives += amount;
		
		if (lives > _maxLives)
		{
			lives = _maxLives;
		}
		
		if (_healParticles && showparticles)
		{
			if (!Manager.Instance.GameSetup.Pooling)
			{
				Instantiate (_healParticles, _transform.position, _transform.rotation);
			}
			else
			{
				Spawn (_healParticles.gameObject, _transform.position, _transform.rotation);
			}
		}
	}
	
#endregion
	
#region network messaging
	/// <summary>
	/// Every payload starts with the target unit's photonID; messages for other units are dropped.
	/// Event 4 carries a bool next. The other events carry the sender's time and then, for event 5,
	/// a bool, or for the rest an extra delay in seconds followed by event-specific values.
	/// </summary>
	private void OnRemoteMessage(byte eventcode, object content, int senderid)
	{
		object[] data = content as object[];
		
		if (data == null || data.Length < 1 || !(data[0] is int))
		{
			return;
		}
		
		int remotePhotonID = (int)data[0];
		
		if (remotePhotonID != photonID)
		{
			return;
		}
		
		/* 0 = Damage           - instantiate particle effect system for instant feedback
		 * 1 = set target       - instanlty set target for fast targeting feedback. 
		 *                          Allowing different targeting for the same unit but with different particle systems
		 * 2 = rotate           - sync the roation of both local and remote to the expected rotation
		 *                          Must have delay to ajust for "transition delay"! *Not in use
		 * 3 = shooting         - instantanlty feedback animation. Allowing remote animators to react fast 
		 *                          on remote character without losing sync
		 * 4 = control change   - Update the status of the unit (online) 
		 * 5 = move change      - Same as 3 but for movement
		*/
		
		//Ignore syncing if it's Control operation
		if (eventcode == 4)
		{
			if (_isEnemy && data.Length > 1 && data[1] is bool)
			{
				IsRemoteControlled = (bool)data[1];
				if (photonView != null)
				{
					SyncWithView = IsRemoteControlled;
				}
			}
			return;
		}
		
		if (data.Length < 3 || !(data[1] is double))
		{
			return;
		}
		
		double sentTime = (double)data[1];
		
		if (double.IsNaN(sentTime) || double.IsInfinity(sentTime))
		{
			return;
		}
		
		// Latency is the local network time minus the sent time, and it is folded into myLag as a
		// running average. For example, a myLag of 0.2 and a latency of 0.1 give 0.15.
		float latency = (float)(PhotonNetwork.time - (double)data[1]);
		
		Manager.Instance.myLag = (Manager.Instance.myLag + latency)/2;
		
		//Ignore syncing if it's move or attack feedback
		if (eventcode == 5)
		{
			if (_isEnemy && data[2] is bool)
			{
				bool move = (bool)data[2];
				MoveFeedback(move);
			}
			
			return;
		}
		
		if (!(data[2] is float) || !IsFinite((float)data[2]))
		{
			return;
		}
		
		float extraDelay = (float)data[2];
		
		// Waits out what remains of the sender's delay so that both peers act at about the same
		// moment. For example, a delay of 0.5 that arrives 0.12 s late waits another 0.38 s; a
		// delay of zero or less applies almost at once.
		float delay = extraDelay - (float)(PhotonNetwork.time - (double)data[1]);
		
		if (eventcode == 0)
		{
			// Damage events apply only to ally units here, because the peer that sees this unit as
			// an enemy computes its damage and sends it.
			if (!_isEnemy)
			{
				if (data.Length < 9 ||
					!(data[3] is float) ||
					!(data[4] is Vector3) ||
					!(data[5] is float) ||
					!(data[6] is float) ||
					!(data[7] is float) ||
					!(data[8] is int))
				{
					return;
				}
				
				Vector3 sentOrigin = (Vector3)data[4];
				
				if (!IsFinite((float)data[3]) ||
					!IsFinite(sentOrigin.x) || !IsFinite(sentOrigin.y) || !IsFinite(sentOrigin.z) ||
					!IsFinite((float)data[5]) ||
					!IsFinite((float)data[6]) ||
					!IsFinite((float)data[7]))
				{
					return;
				}
				
				float amount = (float)data[3];
				Vector3 origin = (Vector3)data[4];
				float knockback = (float)data[5];
				float explosion = (float)data[6];
				float radius = (float)data[7];
				
				int inflicterPhotonID = (int)data[8];
				
				Character inflicter = null;
				
				// The inflicter is resolved among this peer's enemies; an unknown id leaves it
				// null, so there is no life steal or kill credit.
				for (int i = 0; i < Manager.Instance.Enemies.Count; i++)
				{
					if (Manager.Instance.Enemies[i].photonID == inflicterPhotonID)
					{
						inflicter = Manager.Instance.Enemies[i];
						break;
					}
				}

				StartCoroutine(DelayedDamage(delay, amount, origin, knockback, explosion, radius, inflicter, true));
			}
		}
		else if (eventcode == 1)
		{
			// Target ids are resolved among this peer's allies; an id that matches nothing leaves
			// that slot null.
			if (_isEnemy)
			{
				if (data.Length < 5 || !(data[3] is int) || !(data[4] is int))
				{
					return;
				}
				
				int nextCurrentID = (int)data[3];
				int nextNearestID = (int)data[4];
				Character nextCurrentTarget = null;
				Character nextNearestEnemy = null;
				
				for (int i = 0; i < Manager.Instance.Allies.Count; i++)
				{
					if (Manager.Instance.Allies[i].photonID == nextCurrentID)
					{
						nextCurrentTarget = Manager.Instance.Allies[i];
						break;
					}
				}
				for (int i = 0; i < Manager.Instance.Allies.Count; i++)
				{
					if (Manager.Instance.Allies[i].photonID == nextNearestID)
					{
						nextNearestEnemy = Manager.Instance.Allies[i];
						break;
					}
				}
				
				StartCoroutine(DelayedSetTarget(delay, nextCurrentTarget, nextNearestEnemy));
			}
		}
		else if (eventcode == 3)
		{
			if (_isEnemy && data.Length > 3 && data[3] is bool)
			{
				StartCoroutine(DelayedSetShooting(delay, (bool)data[3]));
			}
		}
	}
	
	private static bool IsFinite (float value)
	{
		return !float.IsNaN(value) && !float.IsInfinity(value);
	}
	
	/// <summary>
	/// Both targets are cleared immediately, so during the wait the unit has no target and idles.
	/// Afterwards exactly one is set: the current target if given, otherwise the nearest enemy,
	/// which may be null. The mount, if any, follows the same choice.
	/// </summary>
	public IEnumerator DelayedSetTarget (float delay, Character nextCurrentTarget, Character nextNearestEnemy) {
		if (Dead)
		{
			yield break;
		}
		
		_currentTarget = null;
		_nearestEnemy = null;
		
		if (delay > 0)
		{
			yield return new WaitForSeconds (delay);
		}
		
		if (nextCurrentTarget != null)
		{
			_currentTarget = nextCurrentTarget;
			if (_rideable)
			{
				_rideable.Target = _currentTarget;				
			}
		}
		else
		{
			_nearestEnemy = nextNearestEnemy;
			if (_rideable)
			{
				_rideable.Target = _nearestEnemy;				
			}
		}
	}
	
	/// <summary>
	/// Called with isRemote true from both the local echo and the network path, so the delayed hit
	/// is applied without being broadcast again.
	/// </summary>
	public IEnumerator DelayedDamage (float delay, float amount, Vector3 origin, float knockback, float explosion, float radius, Character inflicter = null, bool isRemote = false)
	{
		yield return new WaitForSeconds (delay);
		
		Damage (amount, origin, knockback, explosion, radius, inflicter, isRemote);
	}
	
	/// <summary>
	/// Raises the projectile hook, then forwards to the main overload as a local hit.
	/// </summary>
	public void Damage (float amount, Vector3 origin, float knockback, float explosion, float radius, Projectile projectile, Character inflicter = null, bool isRemote = false)
	{	
		if (OnProjectileHit != null)
		{
			OnProjectileHit(projectile);
		}
		
		Damage (amount, origin, knockback, explosion, radius, inflicter, false);
	}

	/// <summary>
	/// In a multiplayer room a local hit on an enemy unit is broadcast and also applied here after
	/// the same delay, while a local hit on an ally unit is dropped, since that unit's damage
	/// arrives as event 0. Otherwise health drops, particles play, the inflicter gets life steal
	/// and kill credit, knockback builds up, and death follows.
	/// </summary>
	public void Damage (float amount, Vector3 origin, float knockback, float explosion, float radius, Character inflicter = null, bool isRemote = false)
	{	
		if (!isRemote)
		{
			if ((PhotonManager.Instance != null) && (PhotonNetwork.room.PlayerCount > 1))
			{
				if (_isEnemy)
				{
					// The payload holds the id, the send time, the delay (myLag + 0.3), amount,
					// origin, knockback, explosion, radius, and the inflicter's id or -1.
					object[] content = new object[]{photonID, PhotonNetwork.time, (Manager.Instance.myLag + 0.3f), amount, origin, knockback, explosion, radius, inflicter != null ? inflicter.photonID : -1};
					RaiseEventOptions raiseEventOptions = RaiseEventOptions.Default;
					raiseEventOptions.SequenceChannel = 1;
					PhotonNetwork.RaiseEvent((byte)0, content, true, raiseEventOptions);
					
					StartCoroutine(DelayedDamage((Manager.Instance.myLag + 0.3f), amount, origin, knockback, explosion, radius, inflicter, true));
				}
				
				return;
			}
		}
		
		//continue if not a photon enemy that is not remote or it's player side
		if (OnPreDamage != null)
		{
			OnPreDamage(inflicter);
		}

		// The cancel flag is set through OnPreDamage and skips exactly one hit.
		if (_cancelNextDamage)
		{
			_cancelNextDamage = false;
			return;
		}
		
		//lower health
		lives -= amount;
		
		//instantiate particles
		if (dieParticles)
		{
			if (Manager.Instance.GameSetup.Pooling)
			{
				// The particles spawn 2 units above the pivot; with pooling they despawn after 1
				// second.
				Vector3 dieParticlePosition = new Vector3(_transform.position.x, _transform.position.y + 2, _transform.position.z);
				
				Transform dieParts = Spawn (dieParticles.gameObject, dieParticlePosition, _transform.rotation);
				dieParts.Rotate(Vector3.up * UnityEngine.Random.Range(160f, 20f));
				
				PoolManager.Pools[dieParticles.name].Despawn(dieParts, 1);
			}
			else
			{	
				Vector3 dieParticlePosition = new Vector3(_transform.position.x, _transform.position.y + 2, _transform.position.z);
				
				ParticleSystem dieParts = Instantiate(dieParticles, dieParticlePosition, _transform.rotation);
				dieParts.transform.Rotate(Vector3.up * UnityEngine.Random.Range(160f, 20f));
			}
		}
		
		if (inflicter)
		{
			// Life steal heals the attacker by a fraction of the raw amount. For example,
			// LifeSteal 0.25 on a 40-damage hit heals 10.
			if (inflicter.AbsorbAmount > 0)
			{
				inflicter.Heal(inflicter.AbsorbAmount * amount, false);
			}
			
			if (inflicter.IsFPS)
			{
				UIManager.Instance.Hitmark();
				ManagerAudio.Instance.Play(Manager.Instance.GameSetup.HitmarkAudio, ManagerAudio.playMode.Priority);
			}
			
			if (lives <= 0)
			{
				inflicter.ConfirmKill(this);
			}
		}
		
		// Mass is subtracted from the knockback, and anything left pushes the unit horizontally
		// away from the origin. For example, knockback 8 on mass 3 adds 5 units per second; a mass
		// at or above the knockback means no push.
		if (knockback > 0) {
			float finalknockback = knockback - Mass;
			
			if (finalknockback > 0) {
				Vector3 currentPosition = _transform.position;
				Vector3 newPosition = origin;

				newPosition.y = currentPosition.y;
	
				_knockBack += (currentPosition - newPosition).normalized * finalknockback;

				_isKnockedBack = true;
				
				if (_animator && _personalKnockbackAnimation)
				{
					_animator.SetBool(_KnockBack_SHash, true);
				}
				else if (_animator)
				{
					_animator.SetBool(_KnockBackHash, true);
				}
			}
		}
		
		// Explode runs before Die because it returns early once the unit is dead.
		if (lives <= 0) {
			if (explosion > 0) {
				Explode (origin, explosion, radius);
			}

			Die ();
		}
	}
	
	public void CancelNextDamage () {
		_cancelNextDamage = true;
	}
	/// <summary>
	/// Disables the agent, leaves any mount and hands the body over to physics with an upward
	/// modifier of 1.2.
	/// </summary>
	private void Explode (Vector3 origin, float explosion, float radius)
	{
		if (Dead)
		{
			return;
		}
		
		if (explosion <= 0)
		{
			return;
		}
		
		agent.enabled = false;
		UnMount();
		Ragdoll (origin, explosion, radius, 1.2f);
	}
	
	public void Hide ()
	{
		_animator.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Turns off animation and adds a Rigidbody whose mass is 1 + 0.05 × Mass (for example, Mass 40
	/// gives 3), then applies an impulse explosion and, when angular isn't zero, a random torque.
	/// </summary>
	public void Ragdoll (Vector3 origin, float explosion, float radius, float up, float angular = 0)
	{
		if (_animator)
		{
			_animator.enabled = false;	
		}
		
		_body = gameObject.AddComponent<Rigidbody> ();
		
		if (!_body)
		{
			return;	
		}
		
		float curMass = Mass;
		curMass *= 0.05f;
		curMass++;
		_body.mass = curMass;
		
		_body.angularDrag = 0.05f;
		
		_body.AddExplosionForce (explosion, origin, radius, up, ForceMode.Impulse);
		
		if (angular != 0)
		{
			_body.AddTorque (UnityEngine.Random.insideUnitSphere * angular);
		}
	}
	
	/// <summary>
	/// Sets the speed relative to the base value rather than adding to the current speed.
	/// ManageUpdate then lowers it by 5 units per second; for example, a base of 3.5 with
	/// SpeedUp(2) returns to 3.5 after 0.4 s.
	/// </summary>
	public void SpeedUp (float speed)
	{
		agent.speed = _originalSpeed + speed;
	}
	
	/// <summary>
	/// Flattens the target to the unit's height and turns the forward vector toward it by a step of
	/// agent.angularSpeed × deltaTime.
	/// </summary>
	private void RotateToTarget(Vector3 target) {
		Vector3 newTarget = target;
		newTarget.y = _transform.position.y;
		
		Vector3 targetDir = newTarget - _transform.position;
		Vector3 newDir = Vector3.RotateTowards (_transform.forward, targetDir, agent.angularSpeed * Time.deltaTime, 0.0f);
			
		_transform.rotation = Quaternion.LookRotation (newDir);
	}
	
	/// <summary>
	/// In manual mode the animator is stepped once per interval by the whole interval, with speed
	/// raised to 1 for the step and set back to 0 afterwards.
	/// </summary>
	private void Animate () {
		if (_animator && _animatorUpdateRate > 0)
		{
			_currentAnimatorTime -= Time.deltaTime;
			
			if (_currentAnimatorTime <= 0)
			{
				_currentAnimatorTime = _animatorUpdateRate + _animatorUpdateOffset;
				
				_animator.speed = 1f;
				_animator.Update(_animatorUpdateRate + _animatorUpdateOffset);
				_animator.speed = 0f;
			}
		}
	}
	
	private bool _lastMoveFeedback;

	public bool AttackInputEnabled {
		get {
			return _attackInputEnabled;
		}
		set {
			_attackInputEnabled = value;
		}
	}

	private bool _attackInputEnabled = true;

	public attackMode AttackMode {
		get {
			return _attackMode;
		}
	}
	
	/// <summary>
	/// The move event goes out only on a change of state and only for ally units; the receiving
	/// peer applies it to the matching enemy unit, which does not send it again.
	/// </summary>
	private void MoveFeedback (bool move)
	{
		if (OnMove != null)
		{
			OnMove(move);
		}
		
		if (move == _lastMoveFeedback)
		{
			return;
		}
		
		if (!_isEnemy)
		{
			if ((PhotonManager.Instance != null) && (PhotonNetwork.room.PlayerCount > 1))
			{
				object[] content = new object[]{photonID, PhotonNetwork.time, move};
				RaiseEventOptions raiseEventOptions = RaiseEventOptions.Default;
				raiseEventOptions.SequenceChannel = 0;
				PhotonNetwork.RaiseEvent((byte)5, content, true, raiseEventOptions);
			}
		}
		
		_lastMoveFeedback = move;
	}
	#endregion
	
	/// <summary>
	/// gotRemotePosition becomes true when a stream packet arrives and is reset whenever sync is
	/// toggled. isChangingShooting blocks SetShooting while a change is pending.
	/// </summary>
	private bool

	#region network syncing
	gotRemotePosition = false,
	isChangingShooting = false;
	
	private Vector3 remoteUnitPos;
	private Quaternion remoteUnitRot;
	private Quaternion remoteUnitVerticalRot;
	[HideInInspector]
	public int photonID = -1;
	
	private PhotonView photonView;
	#endregion
	
	/// <summary>
	/// Order per frame: animate, bail out if the game is over, the unit is dead or time is paused,
	/// interpolate remote units, then target, steer, rotate, apply decaying speed, handle player
	/// input and store the rotation.
	/// </summary>
	public virtual void ManageUpdate () {
		
		Animate();
		
		if (Manager.Instance.GameSet)
		{
			return;	
		}
		
		if (Dead) {
			if (agent.enabled)
			{
				agent.Stop();	
			}
			
			return;
		}
		if (Time.timeScale == 0)
		{
			return;
		}
		
		#region interpolation for remote player
		// Applies only when another peer owns the view, sync is on and a packet has arrived.
		// Stopping distance 0 lets the agent reach the exact received spot, and the animator speed
		// follows whether the unit is more than about 0.07 units away.
		if (photonView != null && !photonView.isMine && SyncWithView && gotRemotePosition)
		{
			agent.stoppingDistance = 0;

            if ((transform.position - remoteUnitPos).sqrMagnitude > 0.005f)
            {
                _animator.SetFloat(_Speed_fHash, 1f);
                if (_extraAnimator)
                {
                    _extraAnimator.SetFloat(_Speed_fHash, 1f);
                }
            }
            else
            {
                _animator.SetFloat(_Speed_fHash, 0f);
                if (_extraAnimator)
                {
                    _extraAnimator.SetFloat(_Speed_fHash, 0);
                }
            }

            if (_haveRotationAnimation)
            {
                if ((transform.eulerAngles - remoteUnitRot.eulerAngles).sqrMagnitude > 0.005f)
                {
                    _animator.SetFloat(_Rotation_speed_SHash, 1f);
                }
                else
                {
                    _animator.SetFloat(_Rotation_speed_SHash, 0f);
                }
            }

            if (IsRemoteControlled && _verticalRotator)
			{
				_verticalRotator.localRotation = Quaternion.Lerp (_verticalRotator.localRotation, remoteUnitVerticalRot, Time.deltaTime * 5);
			}
			
			agent.Resume();
			agent.SetDestination(remoteUnitPos);
			// Both position and rotation close 5 × deltaTime of the gap each frame.
			agent.nextPosition = Vector3.Lerp(transform.position, remoteUnitPos, Time.deltaTime * 5);
			
			transform.rotation = Quaternion.Lerp(transform.rotation, remoteUnitRot, Time.deltaTime * 5);
			
			return;
		}
		// A remote-controlled unit that has no packet yet is left alone instead of running its own
		// logic.
		if (IsRemoteControlled)
		{
			return;
		}
		#endregion
		
		//no need to update is being knocked back
		if (!KnockedBack && !_goExtraTarget)
		{
			findCurrentTarget();
		}
		
		#region stoppingDistance
		if (agent)
		{
			if (_neverStop || _goExtraTarget)
			{
				// A stopping distance of 1 lets extra runs end close to their point; otherwise the
				// default captured in Start is restored.
				agent.stoppingDistance = 1f;
			}
			else
			{
				agent.stoppingDistance = defaultStoppingDistance;
			}
		}
		#endregion
		
		#region no force control
		// Automatic movement is skipped entirely while a player controls the unit.
		if (!goingToClickedPos && 
			!KnockedBack &&
			!Controlled
			) {
			#region no rotation control
			if (!_rideable)
			{
				if (_goExtraTarget)
				{
					_animator.SetFloat(_Speed_fHash, 1);
					
					RotateToTarget(_extraTarget);
					Agent.SetDestination(_extraTarget);

					Vector3 flatExtraTarget = _extraTarget;
					flatExtraTarget.y = Position.y;
					float extraDistance = (Position - flatExtraTarget).sqrMagnitude;

					// The run ends when the unit is within √0.1 ≈ 0.32 units of the point, or
					// earlier when the agent has almost stopped short of it, for example when
					// blocked.
					if (extraDistance >= 0.1f)
					{
						if (Agent.velocity.sqrMagnitude < 0.1f)
						{
							_goExtraTarget = false;
						}
					}
					else
					{
						_goExtraTarget = false;
					}
				}
				else if (_currentTarget)
				{
					RotateToTarget(CurrentTarget.Position);
				}
				else if (_nearestEnemy)
				{
					RotateToTarget(_nearestEnemy.Position);
				}
			}
			#endregion
			
			if (_goExtraTarget)
			{
				if (!KnockedBack)
				{
					agent.Resume();
				}
				RotateToTarget(_extraTarget);
				Agent.SetDestination(_extraTarget);
				MoveFeedback(true);
			}
			
			#region enemy and castle check
			else if (CurrentTarget != null &&
				//in case is castle subscribe to inside event
				//castle doesn't move so we cache it's position
				(_transform.position - CurrentTarget.Position).magnitude < minAttackDistance + CurrentTarget.Size
				) {
				// The unit engages inside stoppingDistance + target Size and chases beyond that.
				// For example, stopping 10 and size 2 attack from 12 units or closer; beyond
				// minAttackDistance plus size the nearest-enemy branch is used.
				float distance = (CurrentTarget.Position - _transform.position).magnitude;
				//if in shooting length 
				if (distance <= agent.stoppingDistance + CurrentTarget.Size) {
					#region stop
					if (!_rideable)
					{
						if (!_neverStop)
						{
							// Units that run on past the target keep moving.
							if (AttackMode != attackMode.PassThrough && AttackMode != attackMode.Tackle)
							{
								agent.Stop ();
							    MoveFeedback(false);
							}
						}
					}
					#endregion
					
					#region action
					if (AttackMode == attackMode.CircleAround)
					{
						_animator.SetFloat(_Speed_fHash, 1f);
						// Strafes to the right at full agent speed, which circles the target as
						// the unit keeps turning toward it.
						Agent.Move(_transform.right * Agent.speed * Time.deltaTime);
						MoveFeedback(true);
					}
					else if (AttackMode == attackMode.PassThrough)
					{
						Vector3 targetPosition = CurrentTarget.Position;
						targetPosition.y = _transform.position.y;
						Vector3 targetDir = targetPosition - _transform.position;
						
						_goExtraTarget = true;
						// Overshoots along the approach line. For example, with the unit at the
						// origin, the target at (10,0,0) and a travel distance of 20, the point is
						// (30,0,0).
						_extraTarget = targetPosition + targetDir.normalized * _travelDistance;
						
						Agent.SetDestination(_extraTarget);
						MoveFeedback(true);
					}
					else if (AttackMode == attackMode.Tackle)
					{
						Vector3 targetPosition = CurrentTarget.Position;
						targetPosition.y = _transform.position.y;
						Vector3 targetDir = targetPosition - _transform.position;
						
						_goExtraTarget = true;
						_extraTarget = targetPosition + targetDir.normalized * _travelDistance;
						
						NavMeshHit hit;
						
						// The overshoot point is snapped to the nearest navmesh position within 2
						// units before it is used.
						NavMesh.SamplePosition(_extraTarget, out hit, 2, NavMesh.AllAreas);

						_extraTarget = hit.position;
						Agent.SetDestination(hit.position);
						MoveFeedback(true);
					}
					#endregion
					
					#region feedback
					if (_animator)
					{
						// Stopped units show idle movement, except never-stop units and units
						// circling the target.
						if (!_neverStop && AttackMode != attackMode.CircleAround)
						{
							_animator.SetFloat (_Speed_fHash, 0);
							if (_extraAnimator)
							{
								_extraAnimator.SetFloat (_Speed_fHash, 0);
							}
						}

                        if (_haveRotationAnimation)
                        {
                            if (RotationSpeed > 0.1f)
                            {
                                _animator.SetFloat(_Rotation_speed_SHash, 1f);
                            }
                            else
                            {
                                _animator.SetFloat(_Rotation_speed_SHash, 0f);
                            }
                        }
                    }
                    #endregion
                    
					SetShooting(true);
                    // This final call leaves the move state at false for this frame, even after
                    // the attack modes above reported movement.
                    MoveFeedback(false);
                } else if (distance > agent.stoppingDistance + CurrentTarget.Size) {
					#region no rotation control
					if (!_rideable)
					{
						if (!_goExtraTarget)
						{
							agent.Resume();
							agent.SetDestination(CurrentTarget.Position);
							MoveFeedback(true);
						}
					}
					#endregion
					
					#region feedback
					if (_animator) {
						_animator.SetFloat (_Speed_fHash, 1);
						
						if (_extraAnimator)
						{
							_extraAnimator.SetFloat (_Speed_fHash, 1);
						}
						
						if (_haveRotationAnimation)
						{
							_animator.SetFloat(_Rotation_speed_SHash, 0);
						}
					}
					#endregion
					
					SetShooting(false);
				}
			} else if (_nearestEnemy != null &&
				//in case is castle subscribe to inside event
				//castle doesn't move so we cache it's position
				(_transform.position - _nearestEnemy.Position).magnitude < minAttackDistance + _nearestEnemy.Size
				) {
				// The fallback enemy is approached and stood next to but never shot, so shooting
				// is always switched off here.
				float distance = (_nearestEnemy.Position - _transform.position).magnitude;
				//if in shooting length 
				if (distance <= agent.stoppingDistance + _nearestEnemy.Size) {
					#region stop
					if (!_rideable)
					{
						if (!_neverStop)
						{
							agent.Stop ();
							MoveFeedback(false);
						}
					}
					#endregion
					
					#region feedback
					if (_animator)
					{
						if (!_neverStop)
						{
							_animator.SetFloat (_Speed_fHash, 0);
							
							if (_extraAnimator)
							{
								_extraAnimator.SetFloat (_Speed_fHash, 0);
							}
						}
						
						if (_haveRotationAnimation)
						{
							_animator.SetFloat(_Rotation_speed_SHash, 0);
						}
					}
					#endregion
					
					SetShooting(false);
				} else if (distance > agent.stoppingDistance + _nearestEnemy.Size) {
					#region no rotation control
					if (!_rideable)
					{
						agent.Resume();
						agent.SetDestination (_nearestEnemy.Position);
						MoveFeedback(true);
					}
					#endregion
					
					#region feedback
					if (_animator)
					{
						_animator.SetFloat (_Speed_fHash, 1);
						
						if (_extraAnimator)
						{
							_extraAnimator.SetFloat (_Speed_fHash, 1);
						}
						
						if (_haveRotationAnimation)
						{
							_animator.SetFloat(_Rotation_speed_SHash, 0);
						}
					}
					#endregion
					
					SetShooting(false);
				}
			//if no castle or enemy
			} else {
				// With no target in range, the unit idles; the agent is stopped only when not
				// mounted.
				if (_animator)
				{
					if (!_neverStop)
					{
						_animator.SetFloat (_Speed_fHash, 0);
						
						if (_extraAnimator)
						{
							_extraAnimator.SetFloat(_Speed_fHash, 0);
						}
					}
					
					if (_haveRotationAnimation)
					{
						_animator.SetFloat(_Rotation_speed_SHash, 0);
					}
				}
				
				if (!_rideable)
				{
					SetShooting(false);
				
					agent.Stop ();
					MoveFeedback(false);
				}
			}
			#endregion
		}
		#endregion
		
		#region rotate
		if (_animator) {
			// While shooting, the body angle switches to the attack angle unless both angles are
			// shared.
			if (_shooting && !_sharedRotation) {
				_animator.SetFloat (_Body_Horizontal_fHash, _attackRotation);
			} else {
				_animator.SetFloat (_Body_Horizontal_fHash, _bodyRotation);
			}
		}
		
		// Any speed boost decays at 5 units per second and is clamped at the base speed.
		if (agent.enabled && !_rideable && agent.speed > _originalSpeed) {
			agent.speed -= Time.deltaTime * 5;
			
			if (agent.speed < _originalSpeed) {
				agent.speed = _originalSpeed;
			}
		}

        #endregion

        Input();

        // Stored last so that RotationSpeed compares against this frame's final rotation.
        _previousRotation = _transform.rotation;

        // Only the very first update lets enemy units pick a target locally in multiplayer, and it
        // also suppresses broadcasting that first target choice.
        if (isFirstUpdate)
		{
			isFirstUpdate = false;
		}
	}
	
	#region ControlFreak2
	/// <summary>
	/// Without control the vertical rotator is reset, unless a remote player drives it.
	/// </summary>
	void Input () {
		if (!Controlled)
		{
			if (_verticalRotator && !IsRemoteControlled)
			{
				_verticalRotator.localRotation = Quaternion.identity;
			}
			
			return;
		}
		
		// Scoping halves movement and slows turning from 2 to 1, and moving backward is scaled by
		// a further 0.4. For example, speed 5 backward unscoped gives 5 × 0.9 × 0.4 = 1.8 units
		// per second.
		float speedMod = 1;
		float rotationMod = 2;
		
		bool scoping = false;
		
		if (_scoper)
		{
			scoping = _scoper.Scoping;
			
			if (scoping)
			{
				speedMod = 0.5f;
				rotationMod = 1;
			}
		}
		
		float vertical = ControlFreak2.CF2Input.GetAxis ("Vertical");
		float horizontal = ControlFreak2.CF2Input.GetAxis ("Horizontal");
		
		float mouseHorizontal = ControlFreak2.CF2Input.GetAxis ("Mouse X");
		float mouseVertical = ControlFreak2.CF2Input.GetAxis ("Mouse Y");
		
		float backwardDif = 0.4f;
		
		if (vertical < 0)
		{
			speedMod *= backwardDif;
		}
		
		Vector3 newRotation = Vector3.zero;
		agent.Move (_transform.forward * agent.speed * Time.deltaTime * vertical * 0.9f * speedMod);
		agent.Move (_transform.right * agent.speed * Time.deltaTime * horizontal * 0.9f * speedMod);
		
		// The yaw step is angularSpeed × rotation factor × deltaTime, scaled by the horizontal
		// mouse axis.
		newRotation.y = (agent.angularSpeed * rotationMod) * Time.deltaTime * mouseHorizontal;
		
		if (_verticalRotator)
		{
			if (mouseVertical != 0)
			{
				float clampAngle = 45f;
				float angle = (agent.angularSpeed * rotationMod) * Time.deltaTime * mouseVertical;
				Quaternion newQ = Quaternion.AngleAxis(angle, -Vector3.right);
				
				Quaternion testRotation = _verticalRotator.localRotation * newQ;
				
				// The pitch step is applied only if the result stays under 45 degrees from level,
				// so input pushing past the limit is ignored rather than clamped.
				if (Quaternion.Angle(Quaternion.identity, testRotation) < clampAngle)
				{
					_verticalRotator.localRotation = testRotation;
				}
			}
		}
		
		Vector3 currentRotation = _transform.rotation.eulerAngles;
		Vector3 resultRotation = currentRotation + newRotation;
		
		_transform.rotation = Quaternion.Euler(resultRotation);
		
		if (_animator && !_rideable)
		{
			if (vertical != 0 || horizontal != 0)
			{
				if (!scoping)
				{
					_animator.SetFloat (_Speed_fHash, 1);
                    
					if (_extraAnimator)
					{
						_extraAnimator.SetFloat (_Speed_fHash, 1);
					}
					MoveFeedback(true);
				}
				else
				{
					_animator.SetFloat (_Speed_fHash, 0);
                    
					if (_extraAnimator)
					{
						_extraAnimator.SetFloat (_Speed_fHash, 0);
					}
					MoveFeedback(false);
				}
			}
			else
			{
				_animator.SetFloat (_Speed_fHash, 0);
                
				if (_extraAnimator)
				{
					_extraAnimator.SetFloat (_Speed_fHash, 0);
				}
				MoveFeedback(false);
			}
		}
		
		bool fire1 = false;

		if (AttackInputEnabled)
		{
			fire1 = ControlFreak2.CF2Input.GetButton("Fire1");
		}
		else
		{
			fire1 = false;
		}
	
		// Shooting follows the Fire1 button every frame, so it is off whenever attack input is
		// disabled.
		SetShooting(fire1);
		
		// Fire2 toggles the scope against the first-person camera.
		if (ControlFreak2.CF2Input.GetButtonDown("Fire2") && _scoper)
		{
			_scoper.Scope (Manager.Instance.FirstPersonCamera, !scoping);
		}
	}
	#endregion
	
	bool _onlyTargetKilled;
	private bool _useAreaMode;
	
	/// <summary>
	/// Runs once, guarded by Dead. It releases the camera and area, sets the dead state, leaves the
	/// mount and the manager, plays effects and death animation, and finally raises OnDead.
	/// </summary>
	private void Die () {
		if (Dead)
		{
			return;
		}

        #region control if unit being controlled
        if (_fpsCamera) {
			_fpsCamera.SetParent(null);
			Manager.Instance.ExitFpsMode ();
		}
		#endregion
		
		#region remove from areamode
		if (Area) {
			if (!_isEnemy) {
				Area.RemoveCharacter (this, false);
			} else if (_isEnemy) {
				Area.RemoveCharacter (this, true);
			}
		}
        #endregion

        #region enter dead state
        _dead = true;
		// The "Dead" tag no longer matches either team's attack tag.
		tag = "Dead";
		gameObject.layer = 11;
		_shooting = false;
		agent.enabled = false;

		_knockBack = Vector3.zero;
		
		_isKnockedBack = false;

        #endregion

        MoveFeedback(false);
		
		// The extra animator is detached so it can finish its own death animation separately.
		if (_extraAnimator) {
			_extraAnimator.SetBool (_Death_bHash, true);
			_extraAnimator.transform.SetParent(null);
		}
		
		// A mounted unit is ragdolled with a small fixed upward burst and spin before unmounting.
		if (_isRiding) {
			Ragdoll(Position + Vector3.up, 4, 5, 0.5f, 100);
		}
		
		UnMount ();

		//inform maneager of removal
		Manager.Instance.RemoveCharacter (this);
		
		if (_dieEffect) {
			if (Manager.Instance.GameSetup.Pooling)
			{
				Vector3 dieParticlePosition = new Vector3(_transform.position.x, _transform.position.y + 2, _transform.position.z);

                Transform dieParts = Spawn(_dieEffect.gameObject, dieParticlePosition,
					_transform.rotation);
				
				// The pooled death effect despawns after 2 seconds.
				PoolManager.Pools[_dieEffect.name].Despawn(dieParts, 2);
			}
			else
			{
				Instantiate (_dieEffect, _transform.position, _transform.rotation);
			}
		}
		
		if (_animator)
		{
			#region deathtype control
			if (_haveDeadthAnimation)
			{
				if (_personalDeathAnimation)
				{
					_animator.SetBool(_Death_SHash, true);
				}
				else
				{
					// Random.Range with integer bounds excludes the maximum, so the death type is
					// 1 or 2.
					_animator.SetInteger (_DeathType_intHash, UnityEngine.Random.Range(1, 3));
				}
			}
			
			if (!_personalDeathAnimation)
			{
				_animator.SetBool (_Death_bHash, true);
			}
			#endregion
			
			if (_personalKnockbackAnimation)
			{
				_animator.SetBool (_KnockBack_SHash, false);
			}
			else
			{
				_animator.SetBool (_KnockBackHash, false);
			}

            // The unit is hidden 9 seconds later so the death animation can play; without an
            // animator it is hidden at once.
            StartCoroutine (delayeddeath ());
		}
		else
		{
			gameObject.SetActive(false);
		}
		
		if (OnDead != null)
		{
			OnDead();
		}
    }

    public void ConfirmKill (Character character)
	{
		if (OnKill != null)
		{
			OnKill(character);
		}
    }
	
	IEnumerator delayeddeath () {
		yield return new WaitForSeconds (9);
		gameObject.SetActive (false);
	}
	
	private void findClosestCastle()
    {

       
    }
	
	private bool isFirstUpdate = true;
	
	/// <summary>
	/// Clears dead targets, then rescans when the countdown reaches zero. When _onlyTargetKilled is
	/// set, the countdown isn't decremented, so a rescan happens only at the start or after the
	/// current target dies, which zeroes it.
	/// </summary>
	private void findCurrentTarget () {
		
		Character newCurrentTarget = _currentTarget;
		Character newNearestEnemy = _nearestEnemy;

        #region priority control
        //controls the other priorities
        if (_onlyTargetKilled)
		{
			if (_currentTarget && _currentTarget.Dead)
			{
				_currentTargetUpdate = 0f;
				_currentTarget = null;
			}
			
			if (_nearestEnemy && _nearestEnemy.Dead)
			{
				_nearestEnemy = null;
			}
		}
		else
		{
			_currentTargetUpdate -= Time.deltaTime;
			
			if (_currentTarget && _currentTarget.Dead)
			{
				_currentTargetUpdate = 0f;
				_currentTarget = null;
			}
			
			if (_nearestEnemy && _nearestEnemy.Dead)
			{
				_nearestEnemy = null;
			}
		}

        #endregion

        // After the first update, enemy units in multiplayer keep the targets sent through event
        // 1, although the dead-target cleanup above still runs.
        if (!isFirstUpdate &&
			(PhotonManager.Instance != null) &&
			(PhotonNetwork.room.PlayerCount > 1) &&
			_isEnemy
			)
		{
			return;
		}
		
		if (_currentTargetUpdate <= 0)
		{
			_currentTargetUpdate = _targetUpdateRate;
			
			if ((PhotonManager.Instance != null))
			{
				// In a networked game the interval gets ±0.5 s of jitter.
				_currentTargetUpdate += UnityEngine.Random.Range(-0.5f, 0.5f);
			}

            #region define wich units are enemies
            float minDistance = float.PositiveInfinity;
			//get all wanted objects based of team
            List<Character> possibleTargets = new List<Character>();
			Character target = null;
			Vector3 myPos = Position;
			
			// Looks in the unit's own area first, then widens the search one ring at a time up to
			// 15 until some characters are found.
			if (_area && _useAreaMode)
			{
				possibleTargets = Area.GetCharacters(!_isEnemy, 0, false);

				if (possibleTargets.Count == 0)
				{
					int farther = 0;
					while (farther < 15)
					{
						farther ++;
						
						possibleTargets = Area.GetCharacters(!_isEnemy, farther, true);
						
						if (possibleTargets.Count > 0)
						{
							break;
						}
					}
				}
			}
			else if (!_isEnemy)
			{
				#region scan on global mode
				possibleTargets = Manager.Instance.Enemies;
				#endregion
			}
			else if (_isEnemy)
			{
				possibleTargets = Manager.Instance.Allies;
			}

            #endregion

            #region cycle through targets

            // Distances are squared, which keeps the same ordering as real distances. For
            // AirThenGround, the list [ground at 5, air at 50] first picks the ground unit; when
            // the air unit appears, the minimum resets and the air unit wins. After any air unit
            // is found, ground units are ignored.
            bool foundAir = false;
			
			for (int i = 0; i < possibleTargets.Count; i++) {
				Character item = possibleTargets [i];

				if (!item.Dead)
				{
                    #region aerial attacks

                    bool continueCheck = false;
					if (_targetType == targetType.Air || 
						_targetType == targetType.GroundAndAir ||
						_targetType == targetType.AirThenGround
						)
					{
						if (item.TerrainType == terrainType.Air)
						{
							// The first air unit outranks a ground one picked earlier in the list.
							if (!foundAir && _targetType == targetType.AirThenGround)
							{
								minDistance = float.PositiveInfinity;
							}
							foundAir = true;
							
							float distanceValue = (myPos - item.Position).sqrMagnitude;
							
							if (distanceValue < minDistance)
							{
                                target = item;
                                minDistance = distanceValue;
                                continueCheck = true;
							}
						}
					}
                    #endregion

                    #region ground attack
                    // The check reads as (Ground or GroundAndAir, and no air pick on this item) or
                    // (AirThenGround with no air found yet).
                    if ((
                        _targetType == targetType.Ground
                        || _targetType == targetType.GroundAndAir)
                        && !continueCheck ||
                        _targetType == targetType.AirThenGround && !foundAir)
					{
						if (item.TerrainType == terrainType.Ground)
						{
							float distanceValue = (myPos - item.Position).sqrMagnitude;
                        
							if (distanceValue < minDistance)
							{
								target = item;
								minDistance = distanceValue;
							}
						}
					}
                    #endregion
                }
            }
            #endregion
            
            #region set current target
            if (target)
			{
				if (newCurrentTarget != target)
				{
					// Cleared at once, then set through DelayedSetTarget, which waits myLag + 0.3
					// s in a multiplayer room so that both peers switch together.
					_currentTarget = null;
					
					float delay = 0;
					
					if ((PhotonManager.Instance != null) && (PhotonNetwork.room.PlayerCount > 1))
					{	
						delay = (Manager.Instance.myLag + 0.3f);
					}
					
					StartCoroutine(DelayedSetTarget (delay, target, null));
					
					if (!isFirstUpdate &&
						(PhotonManager.Instance != null) &&
						(PhotonNetwork.room.PlayerCount > 1)
						)
					{
						// Sends [id, time, delay, target id, -1]; the -1 tells the receiver that
						// there is no nearest-enemy fallback.
						object[] content = new object[]{photonID, PhotonNetwork.time, delay, target.photonID, -1};
						RaiseEventOptions raiseEventOptions = RaiseEventOptions.Default;
						raiseEventOptions.SequenceChannel = 0;
						PhotonNetwork.RaiseEvent((byte)1, content, true, raiseEventOptions);
					}
				}
			}
            #endregion

            #region set nearest target
            else {
				// The fallback is the closest living candidate of any terrain type; it is null
				// when none are left.
				Character newTarget = null;
				float newTargetMinDistance = float.PositiveInfinity;
				
				for (int i = 0; i < possibleTargets.Count; i++) {
					Character item = possibleTargets [i];
					
					if (!item.Dead)
					{
						float distanceValue = (myPos - item.Position).sqrMagnitude;
						
						if (distanceValue < newTargetMinDistance)
						{
							newTarget = item;
							newTargetMinDistance = distanceValue;
						}
					}
				}
				
				if (newNearestEnemy != newTarget)
				{
					_nearestEnemy = null;
					
					float delay = 0;
					
					if ((PhotonManager.Instance != null) && (PhotonNetwork.room.PlayerCount > 1))
					{	
						delay = (Manager.Instance.myLag + 0.3f);
					}
					
					StartCoroutine(DelayedSetTarget (delay, null, newTarget));
					
					if (!isFirstUpdate &&
						(PhotonManager.Instance != null) &&
						(PhotonNetwork.room.PlayerCount > 1)
						)
					{
						object[] content;
						
						if (newTarget != null)
						{
							content = new object[]{photonID, PhotonNetwork.time, delay, -1, newTarget.photonID};
						}
						else
						{
							content = new object[]{photonID, PhotonNetwork.time, delay, -1, -1};
						}
						
						RaiseEventOptions raiseEventOptions = RaiseEventOptions.Default;
						raiseEventOptions.SequenceChannel = 0;
						PhotonNetwork.RaiseEvent((byte)1, content, true, raiseEventOptions);
					}
				}
			}
            #endregion
        }
    }

	/// <summary>
	/// Clears the shoot and speed parameters directly, without going through SetShooting.
	/// </summary>
	public void Stop () {
		_animator.SetBool (_Shoot_bHash, false);
		_animator.SetFloat (_Speed_fHash, 0);
		MoveFeedback(false);
	}

	public void ManageFixedUpdate () {
		
		if (Manager.Instance.GameSet)
		{
			return;	
		}
		
		if (Dead) {
			if (_body) {
				_body.angularDrag += Time.deltaTime * 0.5f;
			}
			
			return;
		}
		
		// Clearing the flag here makes the next Position read fetch the transform again.
		_positionCached = false;
		
		// Each horizontal axis moves toward zero by 10 units per second while the unit is pushed.
		// For example, (5, 0, -3) clears x after 0.5 s and z after 0.3 s, and knockback ends when
		// both axes reach zero.
		float knockBackX = _knockBack.x;
		float knockBackZ = _knockBack.z;
		
		if (KnockedBack) {
			_shooting = false;

			Vector3 kbValues = new Vector3 (_knockBack.x, 0, _knockBack.z);
			agent.Move (kbValues * Time.deltaTime);
			MoveFeedback(true);

			if (knockBackX > 0) {
				knockBackX -= (10.0f * Time.deltaTime);
				
				if (knockBackX < 0) {
					knockBackX = 0;
				}
			} else if (knockBackX < 0) {
				knockBackX += (10.0f * Time.deltaTime);
				
				if (knockBackX > 0) {
					knockBackX = 0;
				}
			}
			
			if (knockBackZ > 0) {
				knockBackZ -= (10.0f * Time.deltaTime);
				
				if (knockBackZ < 0) {
					knockBackZ = 0;
				}
			} else if (knockBackZ < 0) {
				knockBackZ += (10.0f * Time.deltaTime);
				
				if (knockBackZ > 0) {
					knockBackZ = 0;
				}
			}

			_knockBack = new Vector3(knockBackX, 0, knockBackZ);
			
			if (_knockBack == Vector3.zero)
			{
				_isKnockedBack = false;
				MoveFeedback(false);
				
				if (_animator && _personalKnockbackAnimation)
				{
					_animator.SetBool (_KnockBack_SHash, false);
				}
				else if (_animator)
				{
					_animator.SetBool (_KnockBackHash, false);
				}
			}
		}
		
		if (KnockedBack) {
			// Keeps the agent from pathing against the push while the unit is still knocked back.
			agent.Stop ();
		}
    }

    /// <summary>
    /// Draws the size radius, the body centre and any active extra-run point in the editor.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (_transform == null)
            _transform = transform;
        
		Gizmos.color = Color.yellow;
		
		Gizmos.DrawWireSphere(transform.position, Size);
		Gizmos.color = Color.red;
		
		Gizmos.DrawSphere(BodyCenter, 0.5f);
		
		if (_goExtraTarget)
		{
			Gizmos.color = Color.magenta;
			
			Gizmos.DrawLine(_transform.position, _extraTarget);
			Gizmos.DrawCube(_extraTarget, Vector3.one);
		}
    }
	
	/// <summary>
	/// The read order must mirror the write order: position, rotation, then the vertical rotation.
	/// The owner sends it while Controlled, and the receiver reads it while IsRemoteControlled,
	/// which event 4 sets.
	/// </summary>
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
		if (stream.isWriting)
		{
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
			
			if (Controlled)
			{
				if (_verticalRotator)
				{
					stream.SendNext(_verticalRotator.localRotation);
				}
			}
		}
		else
		{
			remoteUnitPos = (Vector3)stream.ReceiveNext();
			remoteUnitRot = (Quaternion)stream.ReceiveNext();
			
			if (IsRemoteControlled)
			{
				if (_verticalRotator)
				{
					remoteUnitVerticalRot = (Quaternion)stream.ReceiveNext();
				}
			}

            gotRemotePosition = true;
		}
	}

    /// <summary>
    /// Units spawned by another player are handed to whichever spawner grid is on the enemy side.
    /// </summary>
    private void OnPhotonInstantiate (PhotonMessageInfo info)
    {
		if (PhotonNetwork.player == info.sender)
		{
			return;
		}
		
        GameObject playerGrid = GameObject.Find ("GridSpawnerPlayer");
        GameObject enemyGrid = GameObject.Find ("GridSpawnerEnemy");
        
		if (playerGrid == null || enemyGrid == null)
		{
			Debug.LogError("Could not find grids!");
		}
		
		BattleGrid playerBattleGrid = playerGrid.GetComponent<BattleGrid>();
		BattleGrid enemyBattleGrid = enemyGrid.GetComponent<BattleGrid>();
		
		if (playerBattleGrid == null || enemyBattleGrid == null)
		{
			Debug.LogError("Could not find grids!");
		}

		if (enemyBattleGrid.Team == BattleGrid.teamside.Enemy)
		{
			enemyBattleGrid.RemoteUnitSetUp(this);
		}
		
		if (playerBattleGrid.Team == BattleGrid.teamside.Enemy)
		{
			playerBattleGrid.RemoteUnitSetUp(this);
		}
    }

	/// <summary>
	/// Ignored when the value is unchanged, when a change is pending, or for enemy units in
	/// multiplayer, which get their state through event 3. With a delay of 0 the coroutine never
	/// yields, so the state changes and the pending flag clears before StartCoroutine returns.
	/// </summary>
	public void SetShooting (bool newShooting) {
		if (newShooting == _shooting)
		{
			return;
		}
		
		if (isChangingShooting)
		{
			return;
		}
		
		if (_isEnemy)
		{
			if ((PhotonManager.Instance != null) && (PhotonNetwork.room.PlayerCount > 1))
			{
				return;
			}
		}
		
		isChangingShooting = true;
		
		float delay = 0;
		StartCoroutine(DelayedSetShooting (delay, newShooting));
		
		if (!_isEnemy)
		{
			if ((PhotonManager.Instance != null) && (PhotonNetwork.room.PlayerCount > 1))
			{
				// Sends [id, time, delay, state]; the receiver applies the state after the
				// remaining delay.
				object[] content = new object[]{photonID, PhotonNetwork.time, delay, newShooting};
				RaiseEventOptions raiseEventOptions = RaiseEventOptions.Default;
				raiseEventOptions.SequenceChannel = 0;
				PhotonNetwork.RaiseEvent((byte)3, content, true, raiseEventOptions);
			}
		}
	}
	
	private IEnumerator DelayedSetShooting 
		(float delay, bool newShooting)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		_shooting = newShooting;
		isChangingShooting = false;
	}
	
	/// <summary>
	/// Hands control back to local logic and stops streaming when another player leaves.
	/// </summary>
	void OnRemotePlayerDisconnected()
	{
		IsRemoteControlled = false;
		SyncWithView = false;
	}
	
	/// <summary>
	/// Reports whether the view is streaming at all.
	/// </summary>
	public bool SyncWithView
	{
		get
		{
			if (photonView == null)
			{
				return false;	
			}
			
			return!(photonView.synchronization == ViewSynchronization.Off);
		}
		set
		{
			if (photonView == null)
			{
				return;	
			}
			
			// A unit under local or remote control always streams, whatever value is assigned. Any
			// other assignment also discards the last received position, so interpolation waits
			// for a fresh packet.
			if (Controlled || IsRemoteControlled)
			{
				photonView.synchronization = ViewSynchronization.UnreliableOnChange;
				
				return;
			}
			
			if (value)
			{
				photonView.synchronization = ViewSynchronization.UnreliableOnChange;
				gotRemotePosition = false;
			}
			else
			{
				photonView.synchronization = ViewSynchronization.Off;
				gotRemotePosition = false;
			}
		}
	}
}
