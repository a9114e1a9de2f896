using UnityEngine;
using SimpleJSON;

public class PreyLeafClass : PreyBaseClass
{
	protected bool _isHidingNow;
	//positive number that increases as the fish gets further away
	protected float _startFadeRadius = -1;
	protected float _invisibleRadius = -1;

	protected SpriteRenderer[] allChildSpriteRenderers;

	protected virtual string defaultAnimationName
	{
		get
		{
			return _defaultAnimationName;
		}
	}

	private static string _defaultAnimationName = "LeaffishAnimation";

	private static float _predatorDetectedAnimationSpeedMultiplier = 1f;
	protected virtual float predatorDetectedAnimationSpeedMultiplier
	{
		get
		{
			return _predatorDetectedAnimationSpeedMultiplier;
		}
	}

	private static float _fatalAnimationSpeedMultiplier = 1f;
	protected virtual float fatalAnimationSpeedMultiplier
	{
		get
		{
			return _fatalAnimationSpeedMultiplier;
		}
	}

	public PreyLeafClass ()
	{
	}

	protected override void RunTimeReset ()
	{
		base.RunTimeReset ();
		InitialBehavior (5.24646f);
	}

	public override void Initialise (PondClass inPond, int inType, SimpleJSON.JSONNode inData)
	{
		base.Initialise (inPond, inType, inData);
		allChildSpriteRenderers = transform.GetComponentsInChildren<SpriteRenderer>();
	}

	//overriden to change movement behavior to seek shade
	protected override void PerformMove (float inElapsedSeconds, float inCurrentTick)
	{
		// Leafs
		PerformMoveTowardsHidingSpot (inElapsedSeconds, inCurrentTick, _hidingPlace);
	}

	/// <summary>
	/// The two radii are set from the first hiding spot seen, using -1 as "not yet set", and are
	/// never recomputed afterwards.
	/// </summary>
	protected virtual void PerformMoveTowardsHidingSpot (float inElapsedSeconds, float inCurrentTick, DecorationClass targetedHidingSpot)
	{
		// MaxValue stands for "no hiding spot", which keeps alpha at 1 further down.
		float distanceBetweenHidingSpotAndLeaf = float.MaxValue;
		if (targetedHidingSpot != null)
		{
			
			float spotToLeafX = targetedHidingSpot.x - _p.x;
			float spotToLeafY = targetedHidingSpot.y - _p.y;
			distanceBetweenHidingSpotAndLeaf = Mathf.Sqrt (spotToLeafX * spotToLeafX + spotToLeafY * spotToLeafY); 
			// Example: MaxWidthHeight 200 gives an invisible radius of 10 and a fade start radius
			// of 30.
			if (_invisibleRadius == -1)
				_invisibleRadius = (targetedHidingSpot.MaxWidthHeight)*(0.05f);

			if (_startFadeRadius == -1)
				_startFadeRadius = (targetedHidingSpot.MaxWidthHeight)*(0.15f);
		}

		// Hiding only happens while the status is not SAFE and the leaf is inside the invisible
		// radius.
		if (_status != fishDetectAND_FatalStatus.SAFE  && targetedHidingSpot != null && (distanceBetweenHidingSpotAndLeaf) < _invisibleRadius)
		{
			//if the leaf reaches the hiding state then set the move vector to zero.
			if (_v.length > 0.001)
			{
				_v.Scale(0.0000001f);//First hiding behavior leaf holds its position
			}
			// The flag makes MakeMeEdible run only when the hiding state changes, not on every
			// frame.
			if (!_isHidingNow)
			{
				_isHidingNow = true;
				MakeMeEdible(false);
			}
		}
		else //not close to a hiding spot, we're free to move
		{
			// Things that flock in the sunlight        	
			_v.x += _a.x * inElapsedSeconds;
			_v.y += _a.y * inElapsedSeconds;
			if (_isHidingNow)
			{
				_isHidingNow = false;
				MakeMeEdible(true);
			}
		}

		// Leaf fades between fish position and hiding spot, sharing some logic between hid and unhid
		float intendedAlpha = 1.0f;
		if (distanceBetweenHidingSpotAndLeaf != float.MaxValue)
		{
			// Example: distance 20, invisible 10, fade 30 gives (20 - 10) / 20 = 0.5. Inside the
			// invisible radius the alpha clamps to 0, and beyond the fade radius it clamps to 1.
			intendedAlpha = Mathf.Clamp01 ( (distanceBetweenHidingSpotAndLeaf - _invisibleRadius) / (_startFadeRadius - _invisibleRadius));
		}

		// The setter loops over every child renderer, so it is only called when the value changes.
		if(intendedAlpha != alpha)
		{
			alpha = intendedAlpha;
		}

		_speed = _v.length;


		// Movement and seek shade is agnostic to opacity or detection, just speed
		float maxSpeed = (this._status == 0) ? this._attributes.speed_normal : ((this._status == 2) ? this._attributes.speed_fastest : this._attributes.speed_fast);
		// A zero speed falls back to 50 and reports an error, so LimitSpeed never gets 0.
		if (maxSpeed == 0.0f)
		{
			maxSpeed = 50.0f;
			GameClass.HandleError ("Unset speed attribute.");
		}
		LimitSpeed (maxSpeed);
	}

	public override void FrameRender()
	{
		if (this._animation != null)
		{
			//Sets the floating animation speed
			//default speed of fish, when not near the player
			if(this._status == fishDetectAND_FatalStatus.SAFE) 
			{
				//idle floating state...
				this._animation[defaultAnimationName].speed = 1;
			}
			//above case is selected when the fish isn't near the player, we now want to have cases where the fish is near the player
			//if fish is near the player, but still not angered the player
			else if(this._status == fishDetectAND_FatalStatus.DANGER_DETECTED_DONT_HIDE) 
			{
				// Animation speed follows the ratio of the speeds. Example: speed_fast 3 and
				// speed_normal 2 give 1.5 times the multiplier.
				this._animation[defaultAnimationName].speed = (this._attributes.speed_fast/this._attributes.speed_normal) * predatorDetectedAnimationSpeedMultiplier;
			}
			//the leaf angered the player and is running away from it
			else
			{
				this._animation[defaultAnimationName].speed = (this._attributes.speed_fastest/this._attributes.speed_normal) * fatalAnimationSpeedMultiplier;
			}
		}
		base.FrameRender();
	}

	public override float alpha
	{
		get
		{
			// Reads only the first renderer. This needs Initialise to have run and at least one
			// child SpriteRenderer.
			return allChildSpriteRenderers[0].color.a;
		}
		set
		{
			for (int spriteRendererIndex = 0; spriteRendererIndex < allChildSpriteRenderers.Length; spriteRendererIndex++)
			{
				// Note: Not just setting sprite color because SpriteRenderer.color returns the color of a copy,
				// so changing the alpha component wouldn't work.
				var sprite = allChildSpriteRenderers[spriteRendererIndex];
				var color = sprite.color;
				color.a = Mathf.Clamp01 (value);
				allChildSpriteRenderers [spriteRendererIndex].color = color;
			}
		}
	}
}
