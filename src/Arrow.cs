/*
 * Sticks into and damages whatever tagged Enemy it enters by passing its Damage to that object's
 * Character. It is destroyed when it touches the battle ground, or five seconds after Start.
 */
using UnityEngine;

public class Arrow :MonoBehaviour 
{
	float _damage;
	private Rigidbody _body;
	public Rigidbody Body
	{
		get{
			if(!_body)
			{
				_body = GetComponent<Rigidbody>();
			}
			return _body;
		}
	}
	public float Damage
	{
		get
		{
			return _damage;
		}
		set
		{
			_damage = value;
		}
	}
	void Start()
	{
		Destroy(this.gameObject, 5);
	}
	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.tag == "Enemy")
		{
			// Stopping and freezing the body before parenting lets the arrow ride along with the
			// enemy instead of falling away.
			Body.velocity = Vector3.zero;
			Body.isKinematic = true;
			transform.parent = other.gameObject.transform;
			//deal damage
			Character character = other.GetComponent<Character>();
			if(character)
			{
				character.Damage(_damage,transform.position,0f,0f,0f,null,false);
			} 
		}
		else if (other.gameObject.tag == "Battle ground")
		{
			Destroy(this.gameObject);
		}
	}
}
