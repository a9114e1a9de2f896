/*
 * Runs the fish's ascension cutscene on top of the timed-event base class. Awake hides both this
 * object and the dragon image, then registers two timed callbacks. At 0.1 s the fish starts
 * scaling up. At 0.6 s this object is shown, parented to the pond environment and placed at the
 * fish's first child, and the fish is moved 10 units lower in z than it. Before that,
 * StartCutscene clears the fish's glows, wooing or mating, the tap hint and any egg, then sends
 * the fish swimming upward. The camera follows this object's x and y once it has a parent.
 */
using lib.utils;
using static lib.utils.Common;
using UnityEngine;

public class CutsceneAscensionClass : CutsceneBaseClass
{
	private static float SCALE_UP_FISH_START_TIME	= 0.1f;
	private static float SCALE_UP_FISH_DURATION		= 2f;
	/// <summary>
	/// Works out to 0.1 + 0.5 = 0.6 s of cutscene time, half a second after the fish begins
	/// scaling.
	/// </summary>
	private static float START_ANIMATION_TIME		= SCALE_UP_FISH_START_TIME + 0.5f;

	private PondClass							_pond;
	private CutsceneAscensionClass				_ascensionCutscene;
	private ScreenPondClass						_pondUI;
	[SerializeField] protected DragonUIRepresentation		_dragonImageClass;

	private void Awake()
	{
		_pond = PondClass.Obj;
		_pondUI = GameController.Obj.GetScreen<ScreenPondClass>();

		// Refers to this same component; it stays inactive until the animation event switches it
		// on.
		_ascensionCutscene = this;
		_ascensionCutscene.gameObject.SetActive(false);

		// Both events use the default duration, so each fires once, in the frame whose time span
		// crosses its trigger time.
		RegisterCutsceneEvent( SCALE_UP_FISH_START_TIME,	CutsceneEventScaleUpFish );
		RegisterCutsceneEvent( START_ANIMATION_TIME,		CutsceneEventStartAnimation );

		_dragonImageClass.gameObject.SetActive(false);
	}

	public override void Dispose()
	{
		// The base call clears the registered events before this object's own GameObject is
		// destroyed.
		base.Dispose();

		UnityEngine.Object.Destroy(_dragonImageClass.gameObject);
		_pond = null;
		UnityEngine.Object.Destroy(_ascensionCutscene.gameObject);
	}

	public override void StartCutscene(int inCurrentTick)
	{
		base.StartCutscene(inCurrentTick);

		// Clears both glow flags so neither is still showing while the fish ascends.
		_pond.Fish.SpeedGlowing = false;
		_pond.Fish.AgilityGlowing = false;

		_pond.StopWooingOrMating();

		PondClass.Obj.ClickTap.Hide();

		// The egg is faded out only when one exists.
		if( _pond.Egg != null )
		{
			_pond.FadeToDestroyEgg();
		}

		_pond.Fish.SwimUpward();
	}

	private void CutsceneEventScaleUpFish()
	{
		// Grows the fish to scale 1.2 over 2 seconds with ease-in.
		Tween tween = new Tween( _pond.Fish, SCALE_UP_FISH_DURATION, Transitions.EASE_IN, true );
		tween.scaleTo(1.2f);
		tween.Activate();
	}

	private void CutsceneEventStartAnimation()
	{
		_ascensionCutscene.gameObject.SetActive(true);

		_ascensionCutscene.transform.parent = _pond.Environment.transform;

		// Uses the fish's first child transform as the anchor, so the fish must have at least one
		// child.
		GameObject FishHead = _pond.Fish.transform.GetChild(0).gameObject;
		// x and y follow the anchor, while z is fixed at -200.
		_ascensionCutscene.transform.position = new Vector3( FishHead.transform.position.x, FishHead.transform.position.y, -200);

		// pull fish forward to just behind the animation - but before the powerup bits
		_pond.Fish.transform.position = new Vector3( _ascensionCutscene.transform.position.x, _ascensionCutscene.transform.position.y, _ascensionCutscene.transform.position.z - 10 );
	}

	private void CutsceneEventHideKoi()
	{
		float duration = 0.3f;
		Tween tween = new Tween( _pond.Fish, duration, Transitions.LINEAR, true );
		tween.fadeTo(0.0f);
		tween.Activate();
	}

	private void CutsceneEventShowDragon() 
	{
		GeneticsClass genetics = _pond.Fish.Genetics;
		Color dragonBase = genetics.ColourBase;
		Color dragonSpot = genetics.ColourSpot;

		_dragonImageClass.gameObject.SetActive(true);

		_dragonImageClass.gameObject.transform.SetParent(_pondUI.gameObject.transform);

		_dragonImageClass.SetColorsAndSkin( dragonBase, dragonSpot, genetics.SkinPatternIndex );
		
		_dragonImageClass.gameObject.transform.localPosition = new Vector2(-8, -1);

		_dragonImageClass.alpha = 0;

		float duration = 0.5f;

		EasyMonoBehaviour target = _dragonImageClass;
		Tween tween = new Tween( target, duration, Transitions.LINEAR, true );
		tween.fadeTo(1);
		tween.Activate();
	}


	public override Vec2 CameraTarget
	{
		get
		{
			// Returns null until this object has a parent, so the camera keeps its usual target
			// until then.
			if( _ascensionCutscene != null && _ascensionCutscene.transform.parent != null )
			{
				// Writes the position into the shared TempObjectsPool._vector2 instead of
				// allocating a new vector.
				return TempObjectsPool._vector2.Set(_ascensionCutscene.transform.position.x, _ascensionCutscene.transform.position.y);
			}
			return null;
		}
	}

	public override bool AllowFishUpdate
	{
		get
		{
			// Overrides the base default of false, so the fish keeps updating while it swims
			// upward.
			return true;
		}
	}
}
