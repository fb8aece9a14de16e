/*
 * Moves a pooled projectile forward each tick, optionally turns its heading downward, and casts
 * ahead along the step it is about to take to find hits. Shoot re-arms a reused instance with
 * mask, damage, knockback, owner and lifetime, and schedules its despawn. Setup registers it with
 * Manager. ManageUpdate is not a Unity message, so it must be driven from outside. A hit damages
 * the struck Character and, with a radius, each Character nearby, then spawns an optional effect
 * and despawns unless the projectile is invincible.
 */
using UnityEngine;
using System.Collections.Generic;

public class Projectile : MonoBehaviour {

    public enum collisionType {
        Ray,
        Thick
    }

    LayerMask collisionMask;
    float _damage = 1;
    float _lifetime = 3;
    [SerializeField]
    private collisionType _collisionType;
    [SerializeField]
    private float _collisionRadius;
    public Color trailColour;
    public float speed;
    [SerializeField]
    private float _gravity;
    private float _knockBack;
    /// <summary>
    /// Extra cast length beyond this tick's travel, so a collider reached at the very end of the
    /// step is reported now. For example, speed 20 at 0.02 s gives a 0.4 step and a 0.5 cast.
    /// </summary>
    float skinWidth = 0.1f;

    /// <summary>
    /// Characters already struck during the current flight. Only invincible ray projectiles use it,
    /// so a pass-through shot damages each Character once, not on every tick.
    /// </summary>
    List<Character> _hits = new List<Character>();

    private Transform _transform;
    private string _pool;
    private bool _stopGravity;

    [Tooltip("Don't destroy when collides")]
    [SerializeField]
    private bool _invincible;

    [SerializeField] [Header("Explosion")]
    private GameObject _explosionEffect;
    [SerializeField]
    private float _radius;
    [SerializeField]
    private float _force;
    private bool _hitmark;
    private Character _owner;
    [Header ("Effects")]
    [SerializeField]
    private float _shakeCameraAmount;

    TrailRenderer _trail;

    public float Damage {
        get {
            return _damage;
        }
    }
    public float Radius {
        get {
            return _radius;
        }
    }

    public Character Owner {
        get {
            return _owner;
        }
    }

    void Awake ()
    {
        _transform = transform;
    }

    void Start () {
        // A cast that starts inside a collider does not report it, so this small overlap test
        // catches something the projectile already touches where it appears. Only the first
        // collider found counts as a hit.
        Collider[] initialCollisions = Physics.OverlapSphere (_transform.position, .1f, collisionMask);
        if (initialCollisions.Length > 0) {
            OnHitObject(initialCollisions[0], _transform.position);
        }
        _trail = GetComponent<TrailRenderer>();
        if(_trail) {
            _trail.material.SetColor("_TintColor", trailColour);
        }
    }

    public void Setup (string pool)
    {
        _pool = pool;
        Manager.Instance.AddProjectile(this);
    }

    void PlayHitmark() {
        if(_hitmark)
            ManagerAudio.Instance.Play(Manager.Instance.GameSetup.HitmarkAudio, ManagerAudio.playMode.Priority);
    }

    /// <summary>
    /// Returns the projectile to its named pool after time seconds when time is positive, otherwise
    /// at once. Nothing happens while pooling is off in the game setup.
    /// </summary>
    void Die(float time = 0)
    {
        if (Manager.Instance.GameSetup.Pooling)
        {
            if (time > 0)
                PathologicalGames.PoolManager.Pools[_pool].Despawn(_transform, time);
            else
                PathologicalGames.PoolManager.Pools[_pool].Despawn(_transform);
        }
    }

    public void Shoot(LayerMask layer, float damage, float lifetime, float knockback) {
        Shoot (layer, damage, lifetime, knockback, null, false);
    }
    public void Shoot(LayerMask layer, float damage, float lifetime, float knockback, Character owner = null) {
        Shoot (layer, damage, lifetime, knockback, owner, false);
    }
    public void Shoot(LayerMask layer, float damage, float lifetime, float knockback, bool hitMark = false) {
        Shoot (layer, damage, lifetime, knockback, null, hitMark);
    }

    /// <summary>
    /// Re-arms a pooled instance for a new flight, and the closing Die call schedules the despawn,
    /// so a lifetime of 3 returns it to the pool 3 seconds later even without a hit.
    /// </summary>
    public void Shoot(LayerMask layer, float damage, float lifetime, float knockback, Character owner, bool hitMark) {
        if(_trail)
            _trail.Clear();
        if(_invincible) {
            _hits.Clear();
        }
        _hitmark = hitMark;
        collisionMask = layer;
        _damage = damage;
        _knockBack = knockback;
        _owner = owner;
        _stopGravity = false;
        Die (lifetime);
    }

    public void SetSpeed(float newSpeed) {
        this.speed = newSpeed;
    }

    public void ManageUpdate() {
        if(_gravity > 0 && !_stopGravity) {
            // Rotate works in degrees about the local X axis, so _gravity is a turn rate in
            // degrees per second that pitches the nose downward. Once forward is within about 18
            // degrees of straight down (dot 0.95), turning stops for the rest of the flight.
            _transform.Rotate(Vector3.right * _gravity * Time.deltaTime);
            if(Vector3.Dot(transform.forward, Vector3.down) >= 0.95f) {
                _stopGravity = true;
            }
        }
        float moveDistance = speed * Time.deltaTime;
        CheckCollisions (moveDistance);
        _transform.Translate(Vector3.forward * moveDistance);
    }

    void CheckCollisions(float moveDistance) {
        if(_collisionType == collisionType.Ray) {
            // Pass-through projectiles take every collider along the cast, not only the nearest,
            // and skip Characters already recorded in _hits.
            if(_invincible) {
                Ray bigRay = new Ray (_transform.position,_transform.forward);
                RaycastHit[] bigHits = Physics.RaycastAll (bigRay, moveDistance + skinWidth, collisionMask, QueryTriggerInteraction.Collide);
                foreach(RaycastHit hit in bigHits) {
                    Character c = Manager.Instance.GetCharacter(hit.collider);
                    if (_hits.Contains(c))
                        continue;
                    _hits.Add(c);
                    OnHitObject(hit.collider,hit.point);
                }
            } else {
                Ray ray = new Ray (_transform.position,_transform.forward);
                RaycastHit hit;
                if (Physics.Raycast (ray, out hit, moveDistance + skinWidth, collisionMask, QueryTriggerInteraction.Collide)) {
                    OnHitObject (hit.collider, hit.point);
                }
            }

       } else if (_collisionType == collisionType.Thick) {
            RaycastHit hit;
            if(Physics.SphereCast (_transform.position,_collisionRadius,_transform.forward, out hit, moveDistance + skinWidth, collisionMask,QueryTriggerInteraction.Collide)) {
                OnHitObject(hit.collider, hit.point);
            }
        }
    }
	
    void OnHitObject (Collider c, Vector3 hitPoint) {
        Character chara = Manager.Instance.GetCharacter(c);
        if(chara != null) {
            chara.Damage(_damage,_transform.position,_knockBack,_force,_radius,this,_owner,false);
            PlayHitmark();
        }
        // With a positive radius, each collider of the mask within _radius of the projectile's
        // position is looked up and damaged as well, playing the hit marker each time.
        if(_radius > 0) {
            Collider[] targets = Physics.OverlapSphere(_transform.position,_radius,collisionMask);
            for(int i = 0;i<targets.Length;i++) {
                Character target = Manager.Instance.GetCharacter(targets[i]);
                if(target) {
                    target.Damage(_damage,_transform.position,_knockBack,_force,_radius,_owner,false);
                    PlayHitmark();
                }
            }
        }
        // The effect spawns at the projectile's position rather than at hitPoint, and camera shake
        // only happens when an effect is set.
        if(_explosionEffect) {
            Instantiate(_explosionEffect,_transform.position,Quaternion.identity);
            if(_shakeCameraAmount > 0) {
                Manager.Instance.ShakeCamera(_shakeCameraAmount,1f);
            }
        }
        // Invincible projectiles keep flying and leave only through the lifetime despawn scheduled
        // in Shoot.
        if(!_invincible)
            Die();
    }

    void OnDrawGizmos() {
		if (_radius > 0) {
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position,_radius);
		}
        if(_collisionRadius > 0 && _collisionType == collisionType.Thick) {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position,_collisionRadius);
        }
    }
}
