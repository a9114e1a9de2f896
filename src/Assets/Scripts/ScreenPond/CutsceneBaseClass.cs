/*
 * Base for timed cutscenes. Subclasses register callbacks with trigger times in seconds. Each
 * FrameUpdate turns the tick difference since StartCutscene into seconds and fires the callbacks
 * that fall due. StartCutscene must run before FrameUpdate so the start tick is set. Completion is
 * signalled through a static event shared by every cutscene.
 */
using System.Collections.Generic;
using lib.utils;
using static lib.utils.Common;
using UnityEngine;


public class CutsceneBaseClass : MonoBehaviour {


	public delegate void AscendComplete();
	/// <summary>
	/// Static, so all cutscene instances raise the same event and every subscriber hears each
	/// completion.
	/// </summary>
	public static event AscendComplete OnCompleted;

	protected delegate void CallbackFunction();

	/// <summary>
	/// A timed event registered by a cutscene
	/// </summary>
	private class CutsceneEventData
	{
		public float					triggerTime;
		public CallbackFunction			eventCallback;
		public float					eventDuration;
	}

	protected int						_startTick;
	protected float						_elapsedTime;
	private List< CutsceneEventData >	_cutsceneEvents = new List< CutsceneEventData >();

	public virtual void Dispose()
	{
		_cutsceneEvents.Clear();
	}

	public virtual void StartCutscene(int inCurrentTick)
	{
		_startTick = inCurrentTick;
		_elapsedTime = 0f;
	}

	public virtual void FrameUpdate(float inElapsedSeconds, int inCurrentUpdateTick)
	{
		// Treats ticks as milliseconds, so a start of 5000 and a current tick of 6200 give 1.2 s.
		_elapsedTime = (inCurrentUpdateTick - _startTick)/1000.0f;

		// Estimates the previous frame's time: 1.2 - 0.016 = 1.184, so a one-shot at 1.19 fires in
		// this frame and in no later one.
		float lastFrameTimeElapsed = _elapsedTime - inElapsedSeconds;

		CheckAndFireCutsceneEvents(lastFrameTimeElapsed);
	}

	public float ElapsedTime
	{
		get
		{
			return _elapsedTime;
		}
	}

 	public virtual Vec2 CameraTarget
	{
		get
		{
			return null;
		}
	}

	public virtual bool AllowFishUpdate
	{
		get
		{
			return false;
		}
	}

	protected void RegisterCutsceneEvent(float inTriggerTime, CallbackFunction inEventCallback, float inEventDuration = -1)
	{
		CutsceneEventData cutsceneEvent = new CutsceneEventData();
		cutsceneEvent.triggerTime		= inTriggerTime;
		cutsceneEvent.eventCallback		= inEventCallback;
		cutsceneEvent.eventDuration		= inEventDuration;

		_cutsceneEvents.Add(cutsceneEvent);
	}

	private void CheckAndFireCutsceneEvents( float inLastFrameTime )
	{
		// Walks backwards, so events registered later fire first when several fall due in the same
		// frame.
		for (int eventIt = _cutsceneEvents.Count-1; eventIt >= 0; eventIt--)
		{
			CutsceneEventData eventData	= _cutsceneEvents[eventIt];
			
			float triggerTime		= eventData.triggerTime;
			float eventDuration		= eventData.eventDuration;
			CallbackFunction eventCallback	= eventData.eventCallback;

			// Only a positive duration takes the windowed path; the default of -1 and zero both
			// fire once.
			if( eventDuration > 0 )
			{
				// Fire callback for each update in the duration
				if( _elapsedTime >= triggerTime && _elapsedTime < triggerTime + eventDuration )
				{
					eventCallback();
				}
			}
			else
			{
				// Fire callback once
				if( _elapsedTime >= triggerTime && triggerTime > inLastFrameTime )
				{
					eventCallback();
				}
			}
		}
	}

	/// <summary>
	/// Call to fire AscendComplete event.
	/// </summary>
	protected void CutsceneCompleted()
	{
		// Needs at least one subscriber to OnCompleted when this is called.
		OnCompleted();
	}
}
