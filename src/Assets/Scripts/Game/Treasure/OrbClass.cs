/*
 * Each orb adds itself to a shared static list in Initialise, and the static FrameUpdate moves
 * every listed orb. Follow and AccelerateToDestinationFromFlower pick the orb's mode by clearing
 * the other mode's fields. Both modes wait out their delay before the orb moves. An orb leaves the
 * list when it is disposed or when its GameObject has been destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using lib.utils;

// A gem or pearl orb in the pond: it follows the koi, or speeds up towards a destination and reports its arrival.
// All orbs move together in OrbClass.FrameUpdate, once a frame.
public class OrbClass : EasyMonoBehaviour
{
	private const float ACCELERATION = 1200.0f;
	private const float FOLLOW_DISTANCE = 40.0f;
	private const float FOLLOW_SPEED = 4.0f;

	private static List<OrbClass> _orbs = new List<OrbClass>();

	private string _type;
	private int _id;
	private GameObject _destination;
	private Vector3 _target;
	private Component _following;
	private float _delay;
	private float _speed;
	private float _angle;
	private Action _onArrived;

	public void Initialise(string inType, int inId, GameObject inSource)
	{
		_type = inType;
		_id = inId;
		gameObject.name = inType + "Orb" + inId;
		// Guards against a second entry when Initialise runs again, which would move the orb twice
		// a frame.
		if (!_orbs.Contains(this))
		{
			_orbs.Add(this);
		}
	}

	public string Type
	{
		get { return _type; }
	}

	public int Id
	{
		get { return _id; }
	}

	public void Follow(Component inTarget, float inDelaySeconds)
	{
		_following = inTarget;
		_destination = null;
		_delay = inDelaySeconds;
	}

	public void AccelerateToDestinationFromFlower(GameObject inDestination, float inToX, float inToY, float inDelaySeconds, Action inOnArrived)
	{
		_following = null;
		_destination = inDestination;
		_target = new Vector3(inToX, inToY, transform.position.z);
		_delay = inDelaySeconds;
		_speed = 0.0f;
		_onArrived = inOnArrived;
	}

	public static void FrameUpdate()
	{
		float elapsed = Time.deltaTime;
		// Walks backwards because Move can remove entries while the loop runs. The bounds check
		// covers a frame in which more than one entry has gone.
		for (int i = _orbs.Count - 1; i >= 0; i--)
		{
			if (i < _orbs.Count)
			{
				_orbs[i].Move(elapsed);
			}
		}
	}

	private void Move(float inElapsedSeconds)
	{
		// A destroyed Unity object compares equal to null, so an orb destroyed elsewhere drops out
		// of the list here.
		if (this == null)
		{
			_orbs.Remove(this);
			return;
		}
		if (_delay > 0.0f)
		{
			_delay -= inElapsedSeconds;
			return;
		}
		Vector3 position = transform.position;
		if (_following != null)
		{
			_angle += inElapsedSeconds * FOLLOW_SPEED;
			Vector3 centre = _following.transform.position;
			Vector3 wanted = new Vector3(centre.x + Mathf.Cos(_angle) * FOLLOW_DISTANCE, centre.y + Mathf.Sin(_angle) * FOLLOW_DISTANCE, position.z);
			// Closes a fraction of the remaining gap each frame; at 60 fps that is 4/60, about
			// 0.067. Clamp01 stops long frames from overshooting.
			transform.position = position + (wanted - position) * Mathf.Clamp01(inElapsedSeconds * FOLLOW_SPEED);
		}
		else if (_destination != null || _onArrived != null)
		{
			_speed += ACCELERATION * inElapsedSeconds;
			Vector3 towards = _target - position;
			float step = _speed * inElapsedSeconds;
			// Snaps onto the target when this frame's step would reach or pass it, so the orb
			// never overshoots.
			if (towards.magnitude <= step)
			{
				transform.position = _target;
				// Kept before dispose clears _onArrived, and called afterwards, so the orb is
				// already out of the list when the callback runs.
				Action onArrived = _onArrived;
				dispose();
				if (onArrived != null)
				{
					onArrived();
				}
				return;
			}
			transform.position = position + towards.normalized * step;
		}
	}

	public void dispose()
	{
		_orbs.Remove(this);
		_following = null;
		_destination = null;
		_onArrived = null;
		if (this != null)
		{
			Destroy(gameObject);
		}
	}
}
