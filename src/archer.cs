/*
 * Drives a character's attack in one of eight shoot modes, using a Character on the same object,
 * an Animator from GetComponentInChildren, and the game Manager. ManageFixedUpdate is the per-call
 * entry point: it advances the shot timer and charges or refills the attack charge. It then calls
 * Shoot, runs the Bomber self-destruct, switches the damage area off, or moves a Teleport
 * character. Shoot starts the bullet coroutine, which waits _bulletDelay and then creates arrows
 * or projectiles or applies ray, sphere or beam damage. The game setup's Pooling flag chooses
 * between Instantiate and a pool keyed by the prefab name.
 */
using UnityEngine;
using System.Collections;

public class archer : MonoBehaviour 
{
	#region Variables
	//Character class
	private Character _character;
	private UnityEngine.AI.NavMeshAgent _agent;
	private Animator _animator;
	private Transform _transform;

	//bullet
	public Arrow arrow; 
	public Transform arrowSpawner;

	//Spawners
	[Tooltip("Shoot from only one spawner at a time in order")]
	[SerializeField]
	private bool _alternateSpawn;
	/// <summary>
	/// Step in the firing cycle when _alternateSpawn is set: 0 means arrowSpawner and i+1 means
	/// _extraSpawners[i]. bullet advances and wraps it after each projectile shot.
	/// </summary>
	private int _currentSpawner;
	[SerializeField]
	private Transform [] _extraSpawners; //get multiple shoot from multiple spawner at the same time

	public GameObject animationArrow;

	//Sfx
	[SerializeField]
	private AudioClip [] _shootSound;

	#region Rigidbody Mode vars

	private bool shooting;
	private bool addArrowForce;
	private  Arrow newArrow;
	private float shootingForce;
	
	/// <summary>
	/// The bullet delay, we should match this time with the attack animation
	/// </summary>
	[SerializeField]
	private float _bulletDelay;
	private float _currentBulletDelay;
	private WaitForSeconds _delay;

	[Range(0,0.1f)]
	[SerializeField]
	[Tooltip("0 means perfect aim")]
	private float _accuracyMarginError;

	[SerializeField]
	[Tooltip("Make projectiles point directly to the target")]
	private bool _pointAtTarget;
	#endregion
	
	/// <summary>
	/// The shoot rate.
	/// </summary>
	[SerializeField]
	private float _shootRate;
	/// <summary>
	/// Seconds since the last shot; a shot can start once it exceeds _shootRate. ManageFixedUpdate
	/// advances it for controlled, remote-controlled and Tackle characters, and Shoot advances it
	/// for characters that are neither controlled nor remote-controlled.
	/// </summary>
	private float _currentShootRate;

	/// <summary>
	/// The knoback force to apply to each hit
	/// </summary>
	[SerializeField]
	private float _knobackForce;

	[SerializeField]
	[Tooltip("Wait time before perform attack, don't confuse with attack rate")]
	private float _attackCharge;
	/// <summary>
	/// Counts down from _attackCharge while an attack is held and counts back up at half speed
	/// otherwise; the attack counts as charged at zero or below.
	/// </summary>
	private float _currentAttackCharge;
	private bool _chargeCompleted;

	/// <summary>
	/// Shoot mode.
	/// </summary>
	[SerializeField]
	private shootMode _shootMode;

	#region Instant Shoot Mode 
	[Header("Instant Shoot Mode")]
	[SerializeField]
	private GameObject _trail;
	[SerializeField]
	private float _duration = 0.1f;
	[SerializeField]
	private LayerMask _targetsLayer;
	[SerializeField]
	private float _distance = 1f;
	[SerializeField]
	private float _forwardOriginOffset = 0f; //Move the sphere cast from the center of the character
	[SerializeField]
	private Vector3 _originOffset = Vector3.up;
	#endregion

	#region Projectile Vars
	[Header("Projectile Mode")]
	[SerializeField]
	private float _bulletLifeTime = 1f;
	[SerializeField]
	private Projectile _projectilePrefab;
	#endregion
	/// <summary>
	/// DamageArea mode
	/// </summary>
	#region Damage Area
	[Header("Damage Area Mode")]
	[SerializeField]
	private DamageArea _damageArea;
	
	#endregion

	/// <summary>
	/// Bomber 
	/// </summary>
		#region Bomber
	[SerializeField]
	[Header("Bomber Mode")]
	private GameObject _explosionEffect;
	[SerializeField]
	private float _radius;
	[SerializeField]
	private float _force;
	#endregion

		#region Teleport
	[SerializeField]
	private float _teleportDistance;
	[SerializeField]
	private GameObject _teleportEffect;

	#endregion
	private float _originalSpeed;
	private float _originalAcceleration;



	/// <summary>
	/// Bomber is handled entirely in ManageFixedUpdate, and DamageArea is switched between Shoot
	/// and ManageFixedUpdate. The other modes act in bullet after the delay, and Teleport also
	/// moves the character in ManageFixedUpdate.
	/// </summary>
	public enum shootMode
	{
		Rigidbody,
		Instant,
		Projectile,
		DamageArea,
		Bomber,
		InstantArea,
		Teleport,
		Beam
	};

	#endregion

	#region Properties
	public Transform[] ExtraSpawners 
	{
		get
		{
			return _extraSpawners;
		}
	}

	public float KnockBackForce
	{
		get
		{
			return _knobackForce;
		}
	}
	/// <summary>
	/// With _attackCharge at 0 this is always true: Awake starts the countdown at 0, and
	/// ManageFixedUpdate neither decrements nor refills it in that case, so charging is skipped.
	/// </summary>
	public bool AttackCharged
	{
		get
		{
			return _currentAttackCharge <= 0;
		}
	}
	/// <summary>
	/// True only strictly between empty and full, so neither a fresh nor a completed charge counts;
	/// it drives the charge animation flag.
	/// </summary>
	public bool AttackCharging
	{
		get
		{
			return _currentAttackCharge > 0 && _currentAttackCharge < _attackCharge;
		}
	}
	public float BulletLifeTime
	{
		get
		{
			return _bulletLifeTime;
		}
	}
	public Projectile Projectile
	{
		get
		{
			return _projectilePrefab;
		}
	}
	public DamageArea DamageArea
	{
		get
		{
			return _damageArea;
		}
	}
	public float Radius
	{
		get
		{
			return _radius;
		}
	}
	public shootMode ShootMode
	{
		
		get
		{
			return _shootMode;
		}
	}

	/// <summary>
	/// Gets the shoot rate.
	/// </summary>
	/// <value>The shoot rate.</value>
	public float ShootRate
	{
		get
		{
			return _shootRate;
		}
	}
	/// <summary>
	/// Fraction of the interval elapsed, above 1 once a shot is ready; for example, 0.5 seconds of
	/// a 2-second rate gives 0.25. With _shootRate at 0, float division yields infinity or NaN
	/// rather than throwing.
	/// </summary>
	public float ShootRatePercent
	{
		get
		{
			return _currentShootRate / _shootRate;
		}
	}
	public LayerMask TargetsLayer
	{
		get
		{
			return _targetsLayer;
		}
		set
		{
			_targetsLayer = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the accuracy margin error.
	/// </summary>
	/// <value>The accuracy margin error.</value>
	public float AccuracyMarginError
	{
		get
		{
			return _accuracyMarginError;
		}
		set
		{
			_accuracyMarginError = value;
		}
	}
	public bool AlternateSpawn
	{
		get
		{
			return _alternateSpawn;
		}
	}
	public float AttackCharge
	{
		get
		{
			return _attackCharge;
		}
	}
	#endregion

	void Awake()
	{
		_transform = transform;
		_character = GetComponent<Character>();
		_animator = GetComponentInChildren<Animator>();
		_agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
		if(_agent)
		{
			_originalSpeed = _agent.speed;
			_originalAcceleration = _agent.acceleration;
		}
		_delay = new WaitForSeconds(_bulletDelay);
		
		// The area starts inactive with this character's damage and shoot rate, because Shoot and
		// ManageFixedUpdate only toggle it; _character must be present here when an area is
		// assigned.
		if(_damageArea)
		{
			_damageArea.gameObject.SetActive(false);
			_damageArea.Damage = _character.damage;
			_damageArea.Rate = ShootRate;
		}
		// Starting full means a charge must build before the first charged attack; with
		// _attackCharge 0 it starts at 0, so AttackCharged holds from the start.
		_currentAttackCharge = _attackCharge;
	}

	/// <summary>
	/// The spawn code for our object pooling
	/// </summary>
	/// <returns>The spawned object</returns>
	/// <param name="gameobject">The gameobject we want to spawn from our pool</param>
	Transform Spawn(GameObject gameobject,Vector3 position,Quaternion rotation)
	{
		// Finds the pool named after the prefab and creates it on first use, so prefabs sharing a
		// name share one pool; the spawned instance's transform is returned.
		PathologicalGames.SpawnPool pool;   
		if (!PathologicalGames.PoolManager.Pools.TryGetValue(gameobject.name, out pool))
		{
			pool = PathologicalGames.PoolManager.Pools.Create(gameobject.name);
		}
		return pool.Spawn(gameobject.transform, position, rotation);
	}
	public void ManageFixedUpdate()
	{
		// Nothing advances with no Manager instance, while paused, after the game is set, or while
		// the character is dead.
		if(!Manager.Instance)
		{
			return;
		}
		if(Manager.Instance.Paused || Manager.Instance.GameSet)
		{
			return;
		}
		if(_character.Dead)
		{
			return;
		}
		// These characters advance the shot timer on every call, whether or not they are shooting.
		if(_character.Controlled || _character.IsRemoteControlled || _character.AttackMode == Character.attackMode.Tackle)
			_currentShootRate += Time.deltaTime;

		// A Tackle attacker whose interval has not elapsed is forced out of the shooting state and
		// animation.
		if(_character.AttackMode == Character.attackMode.Tackle && _currentShootRate <= _shootRate )
		{
			_character.SetShooting(false);
			_animator.SetBool(_character.ShootBHash,false);
		}
		bool nearTarget = false;
		// && binds tighter than ||, so charging runs while shooting and either the interval has
		// elapsed or the mode is Bomber. Example: with _attackCharge 2, holding for 2 seconds of
		// calls takes the countdown from 2 to 0.
		if(_character.Shooting && _currentShootRate > _shootRate || _character.Shooting && _shootMode == shootMode.Bomber)
		{
			if(_attackCharge > 0)
			{
				_currentAttackCharge -= Time.deltaTime;
				_animator.SetBool(_character.ChargeAttackHash,AttackCharging);
			} 
		}
		else
		{
			if(_attackCharge > 0)
			{
				_animator.SetBool(_character.ChargeAttackHash,AttackCharging);
				_animator.SetBool(_character.Charged_AttackHash,false);
			}
			// The refill runs at half the charging speed and is clamped at full, so a fully
			// drained 2-second charge takes 4 seconds to refill.
			if(_currentAttackCharge < _attackCharge)
			{
				_currentAttackCharge += Time.deltaTime*0.5f;
				if(_currentAttackCharge > _attackCharge)
				{
					_currentAttackCharge = _attackCharge;
				}
			}
		}
		// For a controlled Teleport character, a target within teleport range but beyond _distance
		// sets nearTarget. This sends the call to the teleport branch below instead of to Shoot.
		if(_character.Controlled || _character.IsRemoteControlled)
		{
			if(_shootMode == shootMode.Teleport && _character.CurrentTarget)
			{
				float distance = (_transform.position - _character.CurrentTarget.Position).magnitude;
				if (distance <= _teleportDistance && distance > _distance)
				{
					nearTarget = true;
				}
			}
		}

		if(_character.Shooting && !nearTarget)
		{
			if(_shootMode == shootMode.Bomber)
			{
				// The bomber waits for a full charge, damages every Character in the sphere and
				// spawns the explosion effect. It then deals 10000 damage to itself and hides.
				if(!AttackCharged)
					return;

				Collider[] hits = Physics.OverlapSphere(_transform.position,_radius,TargetsLayer);
				for (int i = 0; i < hits.Length; i++) 
				{
					// character is the one hit; this._character is the attacker.
					Character character = Manager.Instance.GetCharacter(hits[i]);
					if(character)
					{
						character.Damage(this._character.damage,
						                  _transform.position,_knobackForce,_force,_radius,this._character);
						
					}
				}
				if(_explosionEffect)
				{
					if(!Manager.Instance.GameSetup.Pooling)
					{
						Instantiate(_explosionEffect,transform.position,Quaternion.identity);
					}
					else
					{
						Spawn(_explosionEffect,transform.position,Quaternion.identity);
					}
				}

				_character.Damage(10000,_transform.position + SyncedRandom.insideUnitSphere,_knobackForce,_force,_radius,this._character);
				_character.Hide();
			}
			else
			{
				Shoot();
			}
		}
		else 
		{
			// Reached when not shooting, or when a controlled teleporter is near its target. A
			// partly charged attack returns before the area is switched off, so the area keeps its
			// current state.
			if(ShootMode == shootMode.DamageArea)
			{
				if(!AttackCharged)
					return;
				_animator.SetBool(_character.ShootBHash,false);
				_damageArea.gameObject.SetActive(false);
			}
			else if(ShootMode == shootMode.Teleport)
			{
				// Teleporting needs both a current target and a full charge.
				if(!_character.CurrentTarget)
					return;

				if(!AttackCharged)
					return;

				// Controlled characters sphere-cast with radius 0.2 along their facing up to
				// _teleportDistance, and only while shooting; AI characters ray-cast straight at
				// their current target.
				if(_character.Controlled || _character.IsRemoteControlled)
				{
					if(_character.Shooting)
					{
						Debug.DrawRay(_transform.position + _originOffset,
						              _transform.forward * _teleportDistance,Color.cyan,0.2f); 
						RaycastHit hit;
						if(Physics.SphereCast(_transform.position + _originOffset,0.2f,_transform.forward,out hit,_teleportDistance,TargetsLayer))
						{
							Character character = Manager.Instance.GetCharacter(hit.collider);
							if(character)
							{
								//Spawn a teleport effect if found
								if(_teleportEffect)
								{
									// This effect marks the departure point; the one after
									// Translate marks the arrival.
									if(!Manager.Instance.GameSetup.Pooling)
									{
										Instantiate(_teleportEffect,_transform.position,Quaternion.identity);
									}
									else
									{
										Spawn(_teleportEffect,_transform.position,Quaternion.identity);
									}
								}
								//Translate to the target
								float distance = hit.distance - 2;
								// The move stops two units short of the hit and never goes
								// backwards: a hit at 7 units moves 5, and a hit at 1.5 moves 0.
								if(distance < 0)
								{
									distance = 0;
								}
								// Facing the target first makes the local-space Translate below
								// move toward it and leaves the character aimed for its next shot.
								this._transform.LookAt(character.Position); //make sure we always looking at the target we shoot
								_transform.Translate(Vector3.forward * distance);

								//Spawn a teleport effect if found
								if(this._teleportEffect)
								{
									if(!Manager.Instance.GameSetup.Pooling)
									{
										Instantiate(this._teleportEffect,_transform.position,Quaternion.identity);
									}
									else
									{
										Spawn(this._teleportEffect,_transform.position,Quaternion.identity);
									}
								}
							}
						}
					}
				}
				else
				{
					// AI teleports only when the target is farther than _distance but within
					// _teleportDistance, so a target already in attack range triggers no move.
					float distance = (_transform.position - _character.CurrentTarget.Position).magnitude;

					Vector3 directionToTarget = (_character.CurrentTarget.Position - _transform.position).normalized;
					if (distance <= _teleportDistance && distance > _distance)
					{
						Debug.DrawRay(_transform.position + _originOffset,
						              directionToTarget * _teleportDistance,Color.cyan,0.05f); //hard to find a useful length for raycast

						RaycastHit hit;
						if(Physics.Raycast(_transform.position + _originOffset,directionToTarget,out hit,
						                   _teleportDistance,TargetsLayer))
						{
							Character character = Manager.Instance.GetCharacter(hit.collider);
							if(character)
							{
								//Spawn a teleport effect if found
								if(_teleportEffect)
								{
									if(!Manager.Instance.GameSetup.Pooling)
									{
										Instantiate(_teleportEffect,_transform.position,Quaternion.identity);
									}
									else
									{
										Spawn(_teleportEffect,_transform.position,Quaternion.identity);
									}
								}
								//Translate to the target
								float moveDistance = hit.distance - 2;
								// Same two-unit stop and zero clamp as the controlled path, but
								// the character looks at its current target rather than at the
								// character that was hit.
								if(moveDistance < 0)
								{
									moveDistance = 0;
								}
								this._transform.LookAt(_character.CurrentTarget.Position); //make sure we always looking at the target we shoot
								_transform.Translate(Vector3.forward * moveDistance);

								//Spawn a teleport effect if found
								if(this._teleportEffect)
								{
									if(!Manager.Instance.GameSetup.Pooling)
									{
										Instantiate(this._teleportEffect,_transform.position,Quaternion.identity);
									}
									else
									{
										Spawn(this._teleportEffect,_transform.position,Quaternion.identity);
									}
								}
							}
						}
					}
				}
			}	
		} 
	}

	/// <summary>
	/// Invoked by animation
	/// </summary>
	public void PlayShootSound()
	{
		// Picks a random clip each time. The integer Random.Range excludes its upper bound, so
		// every index is valid, and an empty array plays nothing. bullet also calls this after its
		// delay.
		if(_shootSound.Length > 0)
		{
			ManagerAudio.Instance.Play(_shootSound[Random.Range(0,_shootSound.Length)],ManagerAudio.playMode.Normal);
		}
	}
	private void Shoot()
	{
		#region CALLED_Every_Frame
		// Keeps the area and shoot animation on for as long as Shoot keeps being called;
		// ManageFixedUpdate turns them off once shooting stops.
		if(ShootMode == shootMode.DamageArea)
		{
			_animator.SetBool(_character.ShootBHash,true);
			_damageArea.gameObject.SetActive(true);
			return;
		}
		#endregion

		// bullet runs synchronously up to its first yield inside StartCoroutine, so with a full
		// charge it has already reset the timer before the lines below. While still charging,
		// bullet exits at once and the timer stays elapsed, so each call retries until the
		// countdown reaches zero.
		if(_currentShootRate > ShootRate)
		{
			if(_animator)
			{
				_animator.SetBool(_character.ShootBHash,true);
			}
			StartCoroutine(bullet());
			// A completed charge is spent here: the countdown refills and the charged-attack flag
			// is set, so the next charged attack needs another full hold.
			if(AttackCharged)
			{
				if(_attackCharge > 0)
				{
					_currentAttackCharge = _attackCharge;
					_animator.SetBool(_character.Charged_AttackHash,true);
				}
				_currentShootRate = 0;
			}
		}
		else
		{
			if(_animator)
			{
				_animator.SetBool(_character.ShootBHash,false);
			}
		}
		// AI characters advance the timer here, and only on calls where they are shooting.
		if(!_character.Controlled && !_character.IsRemoteControlled)
			_currentShootRate += Time.deltaTime;
	}
	
	/// <summary>
	/// Checks charge and target, resets the timer, builds an aim rotation with random error, waits
	/// _bulletDelay, rechecks the target, then acts according to the shoot mode.
	/// </summary>
	IEnumerator bullet()
	{
		#region Begining of Coroutine
		if(!AttackCharged)
			yield break;

		if(!_character.CurrentTarget)
			yield break;

		
		// Resetting before the wait stops Shoot from starting a second coroutine during the delay.
		_currentShootRate = 0;

		// This rotation is used unless an AI character has _pointAtTarget set, in which case
		// arrowSpawner is turned toward the target's body centre and its rotation is used.
		Quaternion accuracyRotation = _character.BaseTransform.rotation; //Perfect aim
																		 //Calculate the accuracy of our shooting
		if(_pointAtTarget && !_character.Controlled && !_character.IsRemoteControlled)
		{
			arrowSpawner.LookAt(_character.CurrentTarget.BodyCenter);
			accuracyRotation = arrowSpawner.rotation;
		}

		// Example: a margin of 0.08 gives ±0.08 for AI, ±0.04 when controlled and ±0.02 while
		// scoping, added independently to each quaternion component.
		float accuracy = AccuracyMarginError;
		if(_character.Controlled || _character.IsRemoteControlled)
		{
			accuracy = AccuracyMarginError * 0.5f;
			if(_character.Scoper && _character.Scoper.Scoping)
			{
				accuracy = AccuracyMarginError * 0.25f;
			}
		}

		accuracyRotation.w += SyncedRandom.Range(-accuracy,accuracy);
		accuracyRotation.x += SyncedRandom.Range(-accuracy,accuracy);
		accuracyRotation.y += SyncedRandom.Range(-accuracy,accuracy);
		accuracyRotation.z += SyncedRandom.Range(-accuracy,accuracy);
		#endregion

		yield return new WaitForSeconds(_bulletDelay);

		#region After Bullet Delay
		// Only the target is rechecked after the delay; the charge was checked before it.
		if(!_character.CurrentTarget)
			yield break;

		PlayShootSound();
	
		if(ShootMode == shootMode.Rigidbody)
		{
			//Shooting with rigidbody mode
			if(!Manager.Instance.GameSetup.Pooling)
			{
				newArrow = Instantiate(arrow,arrowSpawner.position,accuracyRotation);
			}
			else
			{
				newArrow = Spawn(arrow.gameObject,arrowSpawner.position,accuracyRotation).GetComponent<Arrow>();
			}

			// The arrow carries the shooter's damage, which Arrow passes on when it enters an
			// Enemy-tagged collider.
			newArrow.Damage = _character.damage;

			addArrowForce = true;
		}
		else if(ShootMode == shootMode.Projectile)
		{
			//Shooting with projectile prefab mode
			bool mainSpawnerOnly = true;
			// When alternating, the main spawner fires only at step 0; otherwise it fires every
			// time, alongside all extra spawners.
			if(_alternateSpawn && _currentSpawner > 0)
			{
				mainSpawnerOnly = false;
			}
		
			if(mainSpawnerOnly)
			{
				//Create a new bullet
				Projectile projectile = null;
			
				if(!Manager.Instance.GameSetup.Pooling)
				{
					projectile = Instantiate(_projectilePrefab,arrowSpawner.position,accuracyRotation);
				}
				else
				{
					// When pooling, the Manager maps the spawned transform back to its Projectile,
					// and Setup is given the prefab name, which is also the pool key used in
					// Spawn.
					projectile = Manager.Instance.GetProjectile(Spawn(_projectilePrefab.gameObject,arrowSpawner.position,accuracyRotation));
					projectile.Setup(_projectilePrefab.name);
				}
				projectile.Shoot(TargetsLayer,
				                 _character.damage,
				                 _bulletLifeTime,
				                 _knobackForce,
				                 _character);
			}
			

			//Spawn extra bullets, this mean we can create multiple projectile at the same time
			for (int i = 0; i < _extraSpawners.Length; i++) 
			{
				bool spawnExtra = true;

				// Extra spawner i fires only at step i+1. Example with two extras: steps 0, 1 and
				// 2 fire main, extra 0 and extra 1; step 3 then exceeds the length and wraps to 0.
				if(_alternateSpawn && _currentSpawner != i+1)
				{
					spawnExtra = false;
				}

				if(spawnExtra)
				{
					Transform spawner = _extraSpawners[i];
					//Fire a projectile ^^

					//Rotate our projectile and add noise if required
					Quaternion rotation = _character.BaseTransform.rotation;
					// Each extra spawner gets its own aim and its own fresh random error at the
					// same accuracy as the main shot.
					if(_pointAtTarget && !_character.Controlled && !_character.IsRemoteControlled)
					{
						spawner.LookAt(_character.CurrentTarget.BodyCenter);
						rotation = spawner.rotation;
					}
					rotation.w += SyncedRandom.Range(-accuracy,accuracy);
					rotation.x += SyncedRandom.Range(-accuracy,accuracy);
					rotation.y += SyncedRandom.Range(-accuracy,accuracy);
					rotation.z += SyncedRandom.Range(-accuracy,accuracy);

					Projectile projectile = null;
					if(!Manager.Instance.GameSetup.Pooling)
					{
						projectile = Instantiate(_projectilePrefab,spawner.position,rotation);
					}
					else
					{
						projectile = Manager.Instance.GetProjectile(Spawn(_projectilePrefab.gameObject,spawner.position,rotation));
						projectile.Setup(_projectilePrefab.name);
					}

					projectile.Shoot(TargetsLayer,
						_character.damage,
						_bulletLifeTime,
						_knobackForce,
						_character);
				}
			}
			if(_alternateSpawn)
			{
				_currentSpawner++;
				if(_currentSpawner > _extraSpawners.Length)
					_currentSpawner = 0;
			}
		}
		else if(ShootMode == shootMode.Instant)
		{
			//SHOOTING IN INSTANT MODE
			Vector3 origin = _transform.position + _originOffset;
			Vector3 direction  = Vector3.zero;

			// Controlled characters fire along their facing, and AI characters fire straight at
			// the target's body centre; no aim error is applied in this mode.
			if(_character.Controlled || _character.IsRemoteControlled)
			{
				direction = _character.BaseTransform.forward;
			}
			else
			{
				direction = (_character.CurrentTarget.BodyCenter - origin).normalized;
			}

			Debug.DrawRay(origin,direction * _distance,Color.magenta,0.2f);

			RaycastHit hit;
			// Only the first collider on TargetsLayer within _distance is hit, and it takes damage
			// only if it maps to a Character.
			if(Physics.Raycast(origin,direction,out hit,_distance,TargetsLayer))
			{
				Character character = Manager.Instance.GetCharacter(hit.collider);
				if(character)
				{
					//This will deduct from our main target bot life if our shooting ray hit it.
					character.Damage(this._character.damage,
					                                    _transform.position,
					                                    _knobackForce,
					                                    0f,
					                                    0f,
					                                    this._character);
				}
			}
			// The trail shows for _duration seconds, so the coroutine ends only after that wait.
			if(_trail)
			{
				_trail.SetActive(true);
				yield return new WaitForSeconds(_duration);
				_trail.SetActive(false);
			}
		}
		else if(ShootMode == shootMode.InstantArea)
		{
			//calculate forward offset
			Vector3 up = Vector3.up;
			// Against an air target the sphere centre is raised 5 units. Example: a forward offset
			// of 2 against an air unit puts the centre 2 ahead and 5 up.
			if(_character.CurrentTarget.TerrainType == Character.terrainType.Air)
			{
				up = up * 5;
			} else
			{
				up = up * 0;
			}
			// Every Character touched by the sphere takes damage with the same knockback, force
			// and radius.
			Collider[] hits = Physics.OverlapSphere(_transform.position + (_transform.forward * _forwardOriginOffset + up),_radius,TargetsLayer);
			for (int i = 0; i < hits.Length; i++) 
			{
				Character character = Manager.Instance.GetCharacter(hits[i]);
				if(character)
				{
					//This will deduct from our main target bot life if our shooting ray hit it.
					character.Damage(this._character.damage,
					                  _transform.position,_knobackForce,_force,_radius,this._character);
				}
			}
		}
		else if(ShootMode == shootMode.Teleport)
		{
			RaycastHit hit;
			// The Teleport shot is a plain forward ray of length _distance; ManageFixedUpdate
			// handles the move toward the target.
			if(Physics.Raycast(_transform.position + _originOffset,_transform.forward,out hit,_distance,TargetsLayer))
			{
				Character character = Manager.Instance.GetCharacter(hit.collider);
				if(character)
				{
					//This will deduct from our main target bot life if our shooting ray hit it.
					character.Damage(this._character.damage,
					                   _transform.position,
					                   _knobackForce,
					                   0f,
					                   0f,
					                   this._character);

				}
			}
		}
		else if(ShootMode == shootMode.Beam)
		{
			// The beam direction comes from arrowSpawner when one is set, but the cast still
			// starts at the character's offset position.
			Transform origin = _transform;
			if(arrowSpawner)
			{
				origin = arrowSpawner;
			}
			// Unlike Instant, this cast with radius 1 damages every Character along the beam, not
			// just the first.
			RaycastHit[] targets = Physics.SphereCastAll(_transform.position + _originOffset,1f,origin.forward,
			                                             _distance,TargetsLayer);
			for (int i = 0; i < targets.Length; i++) 
			{
				Character character = Manager.Instance.GetCharacter(targets[i].collider);
				if(character)
				{
					//This will deduct from our main target bot life if our shooting ray hit it.
					character.Damage(this._character.damage,
					                  _transform.position,
					                  _knobackForce,_force,_radius,this._character);
		
					
				}
			}
			if(_trail)
			{
				_trail.SetActive(true);
				yield return new WaitForSeconds(_duration);
				_trail.SetActive(false);
			}
		}	
		#endregion
	}

	/// <summary>
	/// Draws a blue ray of length _distance, along arrowSpawner's right axis or from the offset
	/// origin along forward, plus a sphere for the area, teleport or bomber range.
	/// </summary>
	void OnDrawGizmos()
	{
		if(arrowSpawner)
		{
			Debug.DrawRay(arrowSpawner.position,arrowSpawner.right * _distance,Color.blue,1.01f);
		}
		else
		{
			Debug.DrawRay(transform.position + _originOffset,transform.forward * _distance,Color.blue,1.01f);
		}
		if(_shootMode == shootMode.InstantArea)
		{
			Vector3 position = transform.position + transform.forward * _forwardOriginOffset;
			Color color = Color.red;
			Gizmos.color = color;
			Gizmos.DrawWireSphere(position,_radius);
			color.a = 0.1f;
			Gizmos.color = color;
			Gizmos.DrawSphere(position,_radius);
		}
		else if(_shootMode == shootMode.Teleport)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position,_teleportDistance);
		}
		else if(_shootMode == shootMode.Bomber)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position,_radius);
		}
	}
}
