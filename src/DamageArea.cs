/*
 * Applies an effect at a fixed interval to every living character inside its trigger. The base
 * effect is damage with knockback and explosion force, credited to the parent Character. Trigger
 * events keep the target list; FixedUpdate fires Affect on each tick and removes dead targets.
 * Subclasses override Affect to heal or speed up instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageArea : MonoBehaviour
{
    [SerializeField]
    protected float _amount;
    [SerializeField]
    private float _rate; //attack speed (time out)
    [SerializeField]
    private float _knockBack;
    [SerializeField]
    private float _explosion;

    /// <summary>
    /// Counts down to the next tick; it starts at _rate, so the first tick lands one interval after
    /// Awake.
    /// </summary>
    private float _currentRate;

    private List<Character> _targets = new List<Character>();
    // Every collider inside, so a character leaves only with its last one.
    private List<Collider> _colliders = new List<Collider>();

    private Transform _transform;

    private Character _owner;


    void Awake()
    {
        _transform = transform;

        _currentRate = _rate;

        _owner = GetComponentInParent<Character>();
    }

    public float Damage
    {
        set { _amount = value; }
        get { return _amount; }
    }

    public float Rate
    {
        set { _rate = value; }
        get { return _rate; }
    }

    public float Area
    {
        get { return GetComponent<BoxCollider>().size.magnitude; }
    }

    void OnTriggerEnter(Collider collider)
    {
        Character target = collider.GetComponent<Character>();
        if (target && !_colliders.Contains(collider))
        {
            _colliders.Add(collider);
        }
        if (target && !_targets.Contains(target))
        {
            _targets.Add(target);
        }
    }

    void OnTriggerExit(Collider collider)
    {
        Character target = collider.GetComponent<Character>();
        _colliders.Remove(collider);
        // Destroyed colliders still in the list are skipped by the c && check.
        if (target && _targets.Contains(target) && !_colliders.Exists(c => c && c.GetComponent<Character>() == target))
        {
            _targets.Remove(target);
        }
    }

    protected virtual void Affect(Character character)
    {
        character.Damage(_amount, _transform.position, _knockBack, _explosion, 0f, _owner, false);
    }


    /// <summary>
    /// Dead targets are collected and removed after the loop, so the list is not changed while it
    /// is indexed. Example: a _rate of 0.5 affects each target about twice a second.
    /// </summary>
    void FixedUpdate()
    {
        _currentRate -= Time.deltaTime;

        if (_currentRate <= 0)
        {
            _currentRate = _rate;

            List<Character> characterToRemove = new List<Character>();

            for (int i = 0; i < _targets.Count; i++)
            {
                Character target = _targets[i];
                if (target.Dead)
                {
                    characterToRemove.Add(target);
                    continue;
                }

                Affect(target);
            }

            for (int i = 0; i < characterToRemove.Count; i++)
            {
                _targets.Remove(characterToRemove[i]);
            }
        }
    }
}
