/*
 * Drives a scarab prey whose Animator state follows the danger status. Status 2 withdraws it: it
 * becomes inedible, its turn rate drops to 0 and its speed is limited to 0.01. Status 0 brings it
 * back, restoring edibility and the turn rate saved in Initialise. While it swims, speed follows
 * the animation phase along a curve that rises from 0.6 to 1 by phase 0.08 and falls back to 0.6
 * by the end of the cycle.
 */
using UnityEngine;
using SimpleJSON;
using lib.utils;

public class PreyScarabClass : PreyBaseClass
{
	private static bool _isStaticClassMembersInitialised = false;
	private static float _angleInRadiansOfVisionCone;
	private Animator _animator;
	private bool _isWithDrawn = false;
	private static int WITHDRAW_ANIM_TRIGGER = Animator.StringToHash("withdraw");
	private static int RETURN_ANIM_TRIGGER = Animator.StringToHash("return");
	private float _originalTurnRate;
	protected static float[] SpeedCurvePosition = new float[] {
		0, 0.08f, 1
	};
	protected static float[] SpeedCurveFactors = new float[] {
		0.6f, 1f, 0.6f
	};
	
	public PreyScarabClass()
	{
	}
		
	public override void Initialise(PondClass inPond, int inType, JSONNode inData)
	{
		base.Initialise(inPond, inType, inData);
		_ableToChangeDirectionInDanger = true;
		// Saved once so that returning from a withdrawal can restore the turn rate, which
		// withdrawing sets to 0.
		_originalTurnRate = _attributes.RawAttributes.turn_rate;
		if (_animator == null)
		{
			_animator = GetComponent<Animator>();
		}
	
		if (!PreyScarabClass._isStaticClassMembersInitialised)
		{
			PreyScarabClass._isStaticClassMembersInitialised = true;
			_angleInRadiansOfVisionCone = inData["angle_in_radians_of_vision_cone"].AsFloat;
		}
	}

	protected override void RunTimeReset()
	{
		base.RunTimeReset();
		InitialBehavior(_angleInRadiansOfVisionCone);
		this._isWithDrawn = false;
		// Clears both triggers so a pending trigger from before the reset does not fire.
		this._animator.ResetTrigger(WITHDRAW_ANIM_TRIGGER);
		this._animator.ResetTrigger (RETURN_ANIM_TRIGGER);
	}

	public override void FrameRender()
	{
		switch(this._status)
		{
		case 0:
			this._animator.speed =  1f;
			if (this._isWithDrawn)
			{
				this.MakeMeEdible(true);
				// The opposite trigger is cleared before setting the new one, so a trigger that
				// has not been used yet cannot replay the last transition.
				this._animator.ResetTrigger(WITHDRAW_ANIM_TRIGGER);
				this._animator.SetTrigger (RETURN_ANIM_TRIGGER);
				this._isWithDrawn = false;
				this._attributes.RawAttributes.turn_rate = this._originalTurnRate;
			}
				
			break;
		// Status 1 only speeds up the animation. A scarab that is already withdrawn stays
		// withdrawn until the status returns to 0.
		case 1:
			this._animator.speed = 1.6f;
			break;
		case 2:
			if (!this._isWithDrawn)
			{
				this.MakeMeEdible(false);
				this._animator.ResetTrigger(RETURN_ANIM_TRIGGER);
				this._animator.SetTrigger (WITHDRAW_ANIM_TRIGGER);
				this._isWithDrawn = true;
				this._attributes.RawAttributes.turn_rate = 0;
			}
			break;
		default:
			this._animator.speed = 1f;
			break;
		}

		if (this._isWithDrawn)
		{
			// hide
			LimitSpeed (0.01f);
		}
		else
		{
			// swimming
			float attribute = (this._status == 0) ? this._attributes.speed_normal : ((this._status == 2) ? this._attributes.speed_fastest : this._attributes.speed_fast);
			if (attribute != 0f) {
				float speed = CurrentSpeedFactor () * attribute;
				SetSpeed (speed);
			}
		}
		base.FrameRender ();
	}
		
	//Matches relative speed based on current normalized animation 
	private float CurrentSpeedFactor()
	{
		// Same interpolation as the jelly's speed curve. At phase 0.04 the index stops at 1: t =
		// 0.04 / 0.08 = 0.5, so the factor is 0.6 + 0.5 * 0.4 = 0.8.
		int index = 0;
		while (this._animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1 > SpeedCurvePosition [index]) {
			index++;
		}

		float lastTime = SpeedCurvePosition [(index == 0) ? index : index - 1];
		float currentTime = SpeedCurvePosition [index];
		float t = (currentTime <= lastTime) ? 0f : (this._animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1 - lastTime) / (currentTime - lastTime);

		float lastFactor = SpeedCurveFactors [(index == 0) ? index : index - 1];
		float currentFactor = lastFactor + (t * (SpeedCurveFactors [index] - lastFactor));

		return currentFactor;
	}
}
