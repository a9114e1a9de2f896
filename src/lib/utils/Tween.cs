/*
 * Build a Tween with the constructor or RunTimeReset, add end values with moveTo, scaleTo and
 * fadeTo, then call Activate. Activate starts a coroutine on CoroutineUtility that calls Advance
 * with each frame's deltaTime. Advance eases every animated property from the value it had when
 * the delay ended towards its end value. At each cycle end, Advance restarts for a repeat or
 * finishes and raises OnComplete once. _runId ties each coroutine to one activation, so Deactivate
 * or a reset stops an old coroutine on its next frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using lib.utils;

// Animates an EasyMonoBehaviour's position, scale and alpha over the engine's frames.
// currentTime runs from -delay to the duration; each repeat restarts it at -repeatDelay.
public class Tween
{
	private enum Property
	{
		X,
		Y,
		SCALE_X,
		SCALE_Y,
		ALPHA
	}

	private class Animated
	{
		public Property property;
		/// <summary>
		/// NaN means the start is not captured yet. It is read from the target on the first frame
		/// after the delay, so changes made during the delay become the start.
		/// </summary>
		public float start = float.NaN;
		public float end;
	}

	public event EventHandler OnComplete;
	public event EventHandler OnUpdate;
	public object[] OnCompleteArgs;

	public int repeatCount;		// 0 repeats for ever
	public float repeatDelay;
	public bool reverse;		// every second cycle runs backwards

	private EasyMonoBehaviour _target;
	private float _totalTime;
	private float _currentTime;
	private float _delay;
	private float _progress;
	/// <summary>
	/// Starts at -1 and becomes 0 on the first frame past the delay; each repeat adds 1. With
	/// reverse, odd cycles run from end back to start.
	/// </summary>
	private int _cycle;
	private Common.Transitions _transition;
	private readonly List<Animated> _animated = new List<Animated>();
	private bool _active;
	/// <summary>
	/// Each Activate and Deactivate bumps this, so only the newest coroutine keeps running.
	/// </summary>
	private int _runId;

	public Tween(EasyMonoBehaviour inTarget, float inDuration, Common.Transitions inTransition = Common.Transitions.LINEAR, bool inAutoStart = false)
	{
		RunTimeReset(inTarget, inDuration, inTransition);
		if (inAutoStart)
		{
			Activate();
		}
	}

	public EasyMonoBehaviour Target
	{
		get { return _target; }
	}

	public float currentTime
	{
		get { return _currentTime; }
	}

	public float progress
	{
		get { return _progress; }
	}

	public bool isComplete
	{
		// True only after the last cycle has ended; a tween that repeats for ever never completes.
		get { return _currentTime >= _totalTime && repeatCount == 1; }
	}

	public float delay
	{
		get { return _delay; }
		set
		{
			// Shifts the clock by the change in delay: at time 0 with no delay, setting 0.5 moves
			// it to -0.5, so animation waits half a second.
			_currentTime = _currentTime + _delay - value;
			_delay = value;
		}
	}

	public void RunTimeReset(EasyMonoBehaviour inTarget, float inDuration, Common.Transitions inTransition)
	{
		Deactivate();
		_target = inTarget;
		// A floor on the duration keeps the ratio below from dividing by zero.
		_totalTime = Mathf.Max(0.0001f, inDuration);
		_transition = inTransition;
		_currentTime = 0f;
		_delay = 0f;
		_progress = 0f;
		_cycle = -1;
		repeatCount = 1;
		repeatDelay = 0f;
		reverse = false;
		// Drops old subscribers so a reused tween does not call the previous user's handlers.
		OnComplete = null;
		OnUpdate = null;
		OnCompleteArgs = null;
		_animated.Clear();
	}

	public void moveTo(float inX, float inY)
	{
		moveX(inX);
		moveY(inY);
	}

	public void moveX(float inX)
	{
		Animate(Property.X, inX);
	}

	public void moveY(float inY)
	{
		Animate(Property.Y, inY);
	}

	public void scaleTo(float inScale)
	{
		Animate(Property.SCALE_X, inScale);
		Animate(Property.SCALE_Y, inScale);
	}

	public void fadeTo(float inAlpha)
	{
		Animate(Property.ALPHA, inAlpha);
	}

	public void Activate()
	{
		if (!_active)
		{
			_active = true;
			_runId++;
			// Run yields before its first Advance, so the target first moves on the frame after
			// Activate.
			CoroutineUtility.StartCoroutineImmediate(Run(_runId));
		}
	}

	public void Deactivate()
	{
		_active = false;
		_runId++;
	}

	private void Animate(Property inProperty, float inEnd)
	{
		// A later call for the same property replaces the earlier end value.
		_animated.RemoveAll(a => a.property == inProperty);
		_animated.Add(new Animated { property = inProperty, end = inEnd });
	}

	private IEnumerator Run(int inRunId)
	{
		while (true)
		{
			yield return null;
			if (inRunId != _runId)
			{
				yield break;
			}
			// Unity's null check also catches a destroyed target, which ends the tween without
			// OnComplete.
			if (_target == null)
			{
				Deactivate();
				yield break;
			}
			Advance(Time.deltaTime);
		}
	}

	private void Advance(float inSeconds)
	{
		// A finished single-run tween ignores further time.
		if (inSeconds <= 0f || (repeatCount == 1 && _currentTime >= _totalTime))
		{
			return;
		}
		float previousTime = _currentTime;
		// Time beyond this cycle's end: at 0.9 of a 1 s tween, a 0.3 s frame leaves 0.2 s for the
		// next cycle. During a delay it is 0, since the whole duration still lies ahead.
		float carryOver = Mathf.Max(0f, inSeconds - (_totalTime - _currentTime));
		_currentTime = Mathf.Min(_totalTime, _currentTime + inSeconds);
		// Still inside the delay: nothing moves and no events fire.
		if (_currentTime <= 0f)
		{
			return;
		}
		if (_cycle < 0 && previousTime <= 0f)
		{
			_cycle++;
		}
		float ratio = _currentTime / _totalTime;
		bool reversed = reverse && _cycle % 2 == 1;
		// Eased progress from 0 to 1, or 1 to 0 on reversed cycles; back easing can exceed 1, so
		// values overshoot the end.
		_progress = Common.Transition(reversed ? 1f - ratio : ratio, 0f, 1f, 1f, _transition);
		foreach (Animated a in _animated)
		{
			if (float.IsNaN(a.start))
			{
				a.start = Get(a.property);
			}
			Set(a.property, a.start + (a.end - a.start) * _progress);
		}
		if (OnUpdate != null)
		{
			OnUpdate(this, EventArgs.Empty);
		}
		// Reached only on the frame that crosses the end, so each cycle ends once.
		if (previousTime < _totalTime && _currentTime >= _totalTime)
		{
			if (repeatCount != 1)
			{
				// The next cycle starts from the captured start values; without reverse the target
				// jumps back to them.
				_currentTime = -repeatDelay;
				_cycle++;
				if (repeatCount > 1)
				{
					// Counts down towards 1, so repeatCount 3 gives three cycles, and 0 is never
					// decremented.
					repeatCount--;
				}
			}
			else
			{
				// Deactivated before the handler runs, so a handler can call RunTimeReset and
				// Activate to start a new run.
				Deactivate();
				if (OnComplete != null)
				{
					OnComplete(this, EventArgs.Empty);
				}
				return;
			}
		}
		if (carryOver > 0f)
		{
			// Spends the leftover time on the next cycle in the same frame, so a long frame can
			// cross several short cycles.
			Advance(carryOver);
		}
	}

	private float Get(Property inProperty)
	{
		switch (inProperty)
		{
			case Property.X: return _target.x;
			case Property.Y: return _target.y;
			case Property.SCALE_X: return _target.scaleX;
			case Property.SCALE_Y: return _target.scaleY;
			// ALPHA is the only remaining case, so it is the default.
			default: return _target.alpha;
		}
	}

	private void Set(Property inProperty, float inValue)
	{
		switch (inProperty)
		{
			case Property.X: _target.x = inValue; break;
			case Property.Y: _target.y = inValue; break;
			case Property.SCALE_X: _target.scaleX = inValue; break;
			case Property.SCALE_Y: _target.scaleY = inValue; break;
			// Mirrors Get: every property in the enum has a branch here.
			default: _target.alpha = inValue; break;
		}
	}
}
