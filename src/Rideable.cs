/*
 * A Character that another character rides. Touching a registered character mounts it, if that
 * character can ride, and enables the navigation agent. DesMount disables the agent, clears target
 * and rider, and zeroes the speed animation. While alive, free and not game over, ManageUpdate
 * turns toward the target on the horizontal plane. It then stops or chases, depending on distance
 * against stopping distance plus target size.
 */
using UnityEngine;

public class Rideable : Character
{
	[SerializeField]
	private Transform _seat;

	private Character _mounter;

	private Character _target;

	public Transform Seat => _seat;

	public Character Target
	{
		get
		{
			return _target;
		}
		set
		{
			_target = value;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// Only one rider at a time, so later trigger contacts are ignored while mounted.
		if (_mounter)
		{
			return;
		}
		Character character = Manager.Instance.GetCharacter(other);
		if (character)
		{
			Mount(character);
		}
	}

	protected override void AddAsCharacter()
	{
		Manager.Instance.AddCharacter(this);
	}

	public void Mount(Character mounter)
	{
		if (!mounter || !mounter.CanRide)
		{
			return;
		}
		_mounter = mounter;
		// Hands this rideable to the rider's own Mount so both sides are linked.
		_mounter.Mount(this);
		agent.enabled = true;
	}

	public void DesMount()
	{
		agent.enabled = false;
		_target = null;
		_mounter = null;
		if (_animator)
		{
			_animator.SetFloat(_Speed_fHash, 0f);
		}
	}

	public void SetTarget(Vector3 position)
	{
		agent.SetDestination(position);
	}

	public override void ManageUpdate()
	{
		// Once the game is set, no movement or animation updates happen.
		if (Manager.Instance.GameSet)
		{
			return;
		}
		if (Dead)
		{
			if (agent.enabled)
			{
				agent.Stop();
			}
		}
		else if (_target && !KnockedBack && !Controlled)
		{
			if (_target)
			{
				Vector3 position = _target.Position;
				// Flattening the height keeps the rotation about the vertical axis only.
				position.y = _transform.position.y;
				Vector3 direction = (position - _transform.position).normalized;
				Vector3 to = Vector3.RotateTowards(_transform.forward, direction, agent.angularSpeed * Time.deltaTime, 0f);
				_transform.rotation = Quaternion.LookRotation(to);
			}
			if (_target != null)
			{
				float distance = (_target.Position - _transform.position).magnitude;
				// With stoppingDistance 1 and Size 0.5, it stops at distance 1.4 and chases at 2.
				if (distance <= agent.stoppingDistance + _target.Size)
				{
					if (agent.enabled)
					{
						agent.Stop();
					}
					if (_animator)
					{
						_animator.SetFloat(_Speed_fHash, 0f);
					}
				}
				if (distance > agent.stoppingDistance + _target.Size)
				{
					agent.Resume();
					agent.SetDestination(_target.Position);
					if (_animator)
					{
						_animator.SetFloat(_Speed_fHash, 1f);
					}
				}
			}
			else
			{
				if (_animator)
				{
					_animator.SetFloat(_Speed_fHash, 0f);
				}
				if (agent.enabled)
				{
					agent.Stop();
				}
			}
		}
	}

	private void OnDrawGizmos()
	{
	}
}
