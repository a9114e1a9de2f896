/*
 * Plant made of a base sprite plus middle and top layers that sway independently. Initialise
 * parents the base under the plant holder and sets each layer's z from the depth gaps between the
 * holders. Each FrameUpdate advances a separate timer for each layer. When a timer runs out, the
 * layer gets a new random target and a 2–3 second duration; otherwise it eases from its last
 * position toward that target. Alpha is applied to all three sprites.
 */
using static lib.utils.Common;
using UnityEngine;

public class DecorationThreeLayerPlantClass : DecorationClass
{
	[SerializeField] GameObject middle;			// three layers
	[SerializeField] GameObject top;

	private EasyMonoBehaviour	_middle;
	private EasyMonoBehaviour	_top;

	private float _topTargetX;
	private float _topTargetY;
	private float _midTargetX;
	private float _midTargetY;

	private float _topSourceX;
	private float _topSourceY;
	private float _midSourceX;
	private float _midSourceY;

	private float _topElapsed;
	private float _midElapsed;
	private float _topDuration;
	private float _midDuration;

	private float _swayVarience;

	public override void Initialise()
	{
		Transform baseLayer = PondClass.Obj.GetHolder( PondClass.eHolder.Plant ).transform;
		Transform midLayer = PondClass.Obj.GetHolder( PondClass.eHolder.MiddlePlant ).transform;
		Transform topLayer = PondClass.Obj.GetHolder( PondClass.eHolder.TopPlant ).transform;

		transform.SetParent( baseLayer );
		base.Initialise();

		_middle						= middle.AddComponent< EasyMonoBehaviour >();
		_top						= top.AddComponent< EasyMonoBehaviour >();

		// Middle z is the gap between the middle and base holders, and top z is the gap between
		// the top and middle holders.
		_middle.z = midLayer.localPosition.z - baseLayer.localPosition.z;
		_top.z = topLayer.localPosition.z - midLayer.localPosition.z;

		// Example: scaleX 0.5 gives a variance of 30, so sway offsets fall within ±15.
		_swayVarience = 15 / scaleX;
	}

	public override void RunTimeReset( DecoratorPlacementClass inPlacement )
	{
		base.RunTimeReset( inPlacement );

		// Zeroing the durations makes the next FrameUpdate pick fresh targets for both layers at
		// once.
		_topTargetX = 0;
		_topTargetY = 0;
		_midTargetX = 0;
		_midTargetY = 0;

		_topSourceX = 0;
		_topSourceY = 0;
		_midSourceX = 0;
		_midSourceY = 0;

		_topElapsed = 0;
		_midElapsed = 0;
		_topDuration = 0;
		_midDuration = 0;
	}

	public void FrameUpdate(float inElapsedSeconds, int inCurrentTick)
	{
		// A plant at the origin is skipped entirely.
		if( x == 0 && y == 0 )
		{
			// retired or placholder
			return;
		}

		if( isActiveAndEnabled == false )
		{
			return;
		}

		_topElapsed += inElapsedSeconds;
		_midElapsed += inElapsedSeconds;

		// On the frame a new target is chosen, the layer does not move; the source is its current
		// position, so the next ease starts without a jump.
		if( _topElapsed >= _topDuration )
		{
			_topSourceX = _top.x;
			_topSourceY = _top.y;

			_topTargetX = GetTweenLocation();
			_topTargetY = GetTweenLocation();
			_topElapsed = 0;
			_topDuration = GetTweenDuration();
		}
		else
		{
			_top.x = Transition( _topElapsed, _topSourceX, _topTargetX, _topDuration, Transitions.EASE_IN_OUT );
			_top.y = Transition( _topElapsed, _topSourceY, _topTargetY, _topDuration, Transitions.EASE_IN_OUT );
		}

		if( _midElapsed >= _midDuration )
		{
			_midSourceX = _middle.x;
			_midSourceY = _middle.y;

			_midTargetX = GetTweenLocation();
			_midTargetY = GetTweenLocation();
			_midElapsed = 0;
			_midDuration = GetTweenDuration();
		}
		else
		{
			_middle.x = Transition( _midElapsed, _midSourceX, _midTargetX, _midDuration, Transitions.EASE_IN_OUT );
			_middle.y = Transition( _midElapsed, _midSourceY, _midTargetY, _midDuration, Transitions.EASE_IN_OUT );
		}
	}

	private float GetTweenDuration()
	{
		// Returns a duration between 2 and 3 seconds.
		return Random.value + 2.0f;
	}

	private float GetTweenLocation()
	{ 
		// Returns an offset within plus or minus half of _swayVarience.
		return (Random.value - 0.5f ) * _swayVarience;
	}

	public override float alpha 
	{
		get
		{
			return _renderer.color.a;
		}
		set
		{
			Color temp = _renderer.color;
			temp.a = Mathf.Clamp01(value);
			_renderer.color = temp;

			temp = middle.GetComponent<SpriteRenderer>().color;
			temp.a = Mathf.Clamp01(value);
			middle.GetComponent<SpriteRenderer>().color = temp;

			temp = top.GetComponent<SpriteRenderer>().color;
			temp.a = Mathf.Clamp01(value);
			top.GetComponent<SpriteRenderer>().color = temp;
		}
	}

}
