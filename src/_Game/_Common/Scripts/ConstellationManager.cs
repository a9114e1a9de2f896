/*
 * Builds a constellation in the dragon pond: each touched essence spawns a star at its position
 * and, after the first star, a line grows from the last activated point to it. All state is
 * static, so Init must run before any essence is touched or FrameUpdate is called. FrameUpdate
 * takes the dragon's position each frame. It re-triggers stars the dragon passes near, finishes
 * line animations, tweens line width and fires essence hints toward the last triggered star on a
 * timer. RuntimeReset returns stars and lines for reuse, and zoom-out makes the visible stars
 * twinkle.
 */
using System.Collections.Generic;
using UnityEngine;
using RandomEssenceSpawnClass = Essence;
using lib.utils;

public class ConstellationManager : MonoBehaviour 
{
	/// <summary>
	/// The most recently activated essence or dragon-touched star; every new line starts from this
	/// point.
	/// </summary>
	private static Vector2 _lastActivatedV2;

	//Trigger stars are stars dragons have touched
	private static ConstellationStar _lastTriggeredStar;
	//Persists until we've not touched it for a while. Allows us to autotrigger animations
	private static ConstellationStar _lastTriggeredStarForTimedPulse;
	/// <summary>
	/// Compared with a squared distance, so the dragon must get 100 units away from the last
	/// triggered star before that star can fire again.
	/// </summary>
	private const float MIN_RESET_LAST_TRIGGERED_SQ_MAG = 10000f;

	private static GameObject _starPrefab;
	private static Transform _holder;
	private static PrefabPool<LineRenderer> _linePool;

	/// <summary>
	/// Animation state for one growing line: where and when it started, the star it grows toward,
	/// and whether arriving plays the star's appear animation instead of a pulse.
	/// </summary>
	private struct DrawLineInfo
	{
		public readonly Vector2 Start;
		public readonly float TimeStarted;
		public readonly ConstellationStar StarAtTheEndOfLine;
		public readonly bool IsNewStar;

		public DrawLineInfo( Vector2 inStart, float inTimeStarted, ConstellationStar inStar, bool inIsNewStar )
		{
			Start = inStart;
			TimeStarted = inTimeStarted;
			StarAtTheEndOfLine = inStar;
			IsNewStar = inIsNewStar;
		}
	}

	private static List<ConstellationStar> _inactiveStars = new List<ConstellationStar>();
	private static List<ConstellationStar> _activeStars = new List<ConstellationStar>();
	private static Dictionary<LineRenderer, DrawLineInfo> _linesBeingDrawn = new Dictionary<LineRenderer, DrawLineInfo>();

	/// <summary>
	/// HintPulseInterval is used as the elapsed-time counter and HintPulseTimer as its 3-second
	/// threshold; each trigger zeroes the counter so the wait starts over.
	/// </summary>
	private static float HintPulseInterval = 3f;
	private static float HintPulseTimer = HintPulseInterval;

	private const float INTERSTELLAR_LINE_LOCAL_Z = 1f;
	/// <summary>
	/// Also compared with a squared distance, so 4000 is a trigger radius of about 63 units.
	/// </summary>
	private const int TRIGGER_RANGE = 400 * 10;

	/// <summary>
	/// Zero until the first line is taken from the pool; that line's start width is stored here and
	/// used as the base by TweenLineWidth and RuntimeReset.
	/// </summary>
	private static float _originalLineWidth = 0f;
	private static float _currentLineWidth;
	/// <summary>
	/// Null while no width tween runs; FrameUpdate clears it once the target is reached.
	/// </summary>
	private static float? _targetLineWidth = null;

	public static void Init( GameObject inStarPrefab, Transform inConstellationHolder, GameObject inInterstellarLinePrefab, Transform inInterstellarLineHolder )
	{
		// Setup main components
		_starPrefab = inStarPrefab;
		// A static subscription: each further call to Init adds another handler, and every touch
		// would then be handled that many times.
		RandomEssenceSpawnClass.OnEssenceActivated += OnEssenceTouched;

		_holder = inConstellationHolder;

		_linePool = new PrefabPool<LineRenderer>( inInterstellarLinePrefab, inInterstellarLineHolder, line => line.gameObject.activeSelf );

		DragonPondClass.OnZoomOutStart += OnZoomOutStartHandler;
	}

	private static ConstellationStar GetStar()
	{
		ConstellationStar star;

		int numInactive = _inactiveStars.Count;

		// Reuses the last inactive star and reactivates it; a new instance is made from the prefab
		// only when the inactive list is empty.
		if (numInactive == 0)
		{
			star = GameObject.Instantiate( _starPrefab ).GetComponent<ConstellationStar>();
		}
		else
		{
			//grab the most recent star ( the one last in the list )
			star = _inactiveStars[ numInactive - 1 ];
			star.gameObject.SetActive( true );
			_inactiveStars.Remove( star );
		}

		// Every star handed out stays in the active list until RuntimeReset moves it back.
		_activeStars.Add( star );

		return star;
	}

	private static ConstellationStar SpawnStar( Vector2 inPosition )
	{
		ConstellationStar star = GetStar();
		
		star.transform.SetParent( _holder.transform );
		star.transform.localPosition = inPosition;
		
		return star;
	}

	/// <summary>
	/// Sets both trackers. _lastTriggeredStar blocks re-triggering until the dragon moves away,
	/// while the timed-pulse star stays set until RuntimeReset and keeps the hints firing.
	/// </summary>
	private static void TriggerStar( ConstellationStar inStar )
	{
		_lastTriggeredStar = inStar;
		_lastTriggeredStarForTimedPulse = inStar;
	}

	private static void OnEssenceTouched(RandomEssenceSpawnClass inEssence)
    {
		Vector2 essenceV2 = inEssence.transform.position;
		ConstellationStar newStar = SpawnStar( essenceV2 ); 
		TriggerStar( newStar );

		// Check if it is the first star connected.
		if ( _activeStars.Count == 1)
        {
			newStar.PlayAppearAnim();
        }
		else
        {
			// If not the first star to be connected draw a line to the new star.
			AddLineToDraw( newStar, true );
		}

		// Updated after AddLineToDraw, so the new line starts at the previously activated point
		// and grows toward this star.
		_lastActivatedV2 = essenceV2;

		// Restarts the hint counter, so the next timed pulse comes a full interval after these
		// immediate hints.
		HintPulseInterval = 0f;

		//Make other essences want to move towards it
		RandomEssenceSpawnClass.FireEssenceHints( essenceV2 );

		AudioClass.Play( "Zen_SFX_Essence_PickUp" , 0 );
    }

	private static void AddLineToDraw( ConstellationStar inStar, bool inIsNewStar )
	{
		var currentLine = _linePool.Get();

		// Captured once, from the first line ever drawn; later lines may already carry a tweened
		// width.
		if (_originalLineWidth == 0f)
		{
			_originalLineWidth = currentLine.startWidth;
		}
		
		currentLine.transform.localPosition = Vector3.zero;

		currentLine.gameObject.SetActive( true );
		currentLine.positionCount = 2;

		// Same start & end pos, until the anim completes
		Vector3 activeV3 = _lastActivatedV2;
		// Both ends start at the last activated point, with z offset 1 from the line's parent,
		// giving a zero-length line that FrameUpdate extends.
		activeV3.z = currentLine.transform.parent.position.z + INTERSTELLAR_LINE_LOCAL_Z;

		currentLine.SetPosition( 0, activeV3 );
		currentLine.SetPosition( 1, activeV3 );

		// Dictionary.Add throws on a duplicate key, so the pool must not return a line that is
		// still animating.
		_linesBeingDrawn.Add( currentLine, new DrawLineInfo( _lastActivatedV2, Time.time, inStar, inIsNewStar ) );
	}

	public static void FrameUpdate( Vector2 inDragonV2 )
	{
		// Check if we're touching stars
		for ( int i = _activeStars.Count - 1; i >= 0; i-- )
		{
			// Don't trigger it again if we've done so recently
			ConstellationStar star = _activeStars[ i ];
			Vector2 starV2 = star.transform.position;

			// Skips the star triggered last, so hovering over it does not retrigger it every
			// frame.
			if ( star != _lastTriggeredStar )
			{
				float sqDist = ( inDragonV2 - starV2 ).sqrMagnitude;
				// Example: a dragon 50 units from a star gives 2500 < 4000, which triggers; at 70
				// units, 4900 does not.
				if ( sqDist < TRIGGER_RANGE )
				{
					// A line is added only once there are two or more stars and no active line
					// already covers both the last point and this star; the line ends in a pulse,
					// not an appear.
					if ( _activeStars.Count >= 2 && !DoesConnectionExist( _lastActivatedV2, starV2 ) )
					{
						AddLineToDraw( star, false );
					}

					star.PlayDragonTouchedAnim();
					// The touched star becomes the start point for the next line.
					_lastActivatedV2 = starV2;
					TriggerStar( star );

					HintPulseInterval = 0f;

					//Make other essences want to move towards it
					RandomEssenceSpawnClass.FireEssenceHints( starV2 );

					AudioClass.Play( "Zen_SFX_Essence_PickUp" , 0 );
				}
			}
		}

		// Animate any lines being drawn
		List<LineRenderer> linesToRemove = new List<LineRenderer>();
		// Finished lines are only collected here and removed after the loop, because a dictionary
		// cannot be modified while its keys are enumerated.
		foreach ( var line in _linesBeingDrawn.Keys )
		{
			DrawLineInfo info = _linesBeingDrawn[ line ];

			float drawAnimTime = 0.4f;
			// Lines grow over 0.4 s. For example, 0.2 s after starting pct is 0.5 and the end sits
			// halfway, and the end follows the star's current position each frame.
			float pct = Mathf.Clamp01( ( Time.time - info.TimeStarted ) / drawAnimTime );
			Vector3 v3 = Vector2.Lerp( info.Start, info.StarAtTheEndOfLine.transform.position, pct );
			v3.z = line.transform.parent.position.z + INTERSTELLAR_LINE_LOCAL_Z;
			line.SetPosition( 1, v3 );
			// Clamp01 returns exactly 1 once 0.4 s have passed, so this equality ends the
			// animation.
			if ( pct == 1f )
			{
				linesToRemove.Add( line );

				ConstellationStar starAtEndOfLine = info.StarAtTheEndOfLine;

				if ( info.IsNewStar )
				{
					// Destination now reached, play appear animation
					starAtEndOfLine.PlayAppearAnim();
					// A new star becomes the last triggered star again when its line arrives,
					// which moves the distance check below onto it.
					TriggerStar( starAtEndOfLine );
				}
				else
				{
					// Destination now reached, play pulse animation
					starAtEndOfLine.PlayLineTouchedAnim();
				}
			}
		}

		for ( int i = linesToRemove.Count - 1; i >= 0; i-- )
		{
			_linesBeingDrawn.Remove( linesToRemove[ i ] );
		}

		// Tween the width of all lines
		if ( _targetLineWidth.HasValue )
		{
			bool complete = false;

			// Grows by 0.1 per frame, regardless of frame time: from 0.5 to 1.0 takes about five
			// frames. A target below the start width is reached on the first frame.
			_currentLineWidth += 0.1f;

			if ( _currentLineWidth >= _targetLineWidth )
			{
				_currentLineWidth = _targetLineWidth.Value;

				complete = true;
			}

			foreach ( LineRenderer line in _linePool )
			{
				// Only lines shown right now are resized; inactive pooled lines keep their width.
				if ( line.gameObject.activeInHierarchy )
				{
					line.startWidth = _currentLineWidth;
					line.endWidth = _currentLineWidth;
				}
			}

			if ( complete )
				_targetLineWidth = null;
		}

		// Check if the constellation trigger position has moved far enough away that we can trigger that star again
		if ( _lastTriggeredStar != null )
		{
			Vector2 lastStarV2 = _lastTriggeredStar.transform.position;
			float sqDist = ( inDragonV2 - lastStarV2 ).sqrMagnitude;

			// At 100 units or more from the last triggered star, that star can be triggered again.
			if ( sqDist >= MIN_RESET_LAST_TRIGGERED_SQ_MAG )
			{
				_lastTriggeredStar = null;
			}
		}

		// UnityEngine.Object converts to false when null or destroyed.
		if ( _lastTriggeredStarForTimedPulse )
		{
			// Every 3 s of counted time, hints fire toward this star and the counter restarts; the
			// counter only advances while such a star exists.
			if ( HintPulseInterval > HintPulseTimer )
			{
				HintPulseInterval = 0f;
				RandomEssenceSpawnClass.FireEssenceHints( _lastTriggeredStarForTimedPulse.transform.position );
			}
			else
			{
				HintPulseInterval += Time.deltaTime;
			}
		}
	}

	public static void TweenLineWidth( float inTargetLineWidth )
	{
		// Each tween restarts from the captured original width, not the current one; before any
		// line is drawn, that base is 0.
		_currentLineWidth = _originalLineWidth;
		_targetLineWidth = inTargetLineWidth;
	}

	private static bool IsTooCloseToOtherStars( Vector2 inV2 )
	{
		bool tooClose = false;

		for( int i = _activeStars.Count - 1; i >= 0; --i )
		{
			var star = _activeStars[ i ];

			Vector2 starV2 = star.transform.position;
			float sqDist = ( starV2 - inV2 ).sqrMagnitude;

			if ( sqDist < 1000 )
			{
				tooClose = true;
				break;
			}
		}

		return tooClose;
	}

	/// <summary>
	/// Uses the cross product of AB and BC, which is near zero when all three points lie on one
	/// line. Example: A(0,0), B(1,1), C(2,2) gives 1*1 - 1*1 = 0.
	/// </summary>
	private static bool ArePointsCollinear( Vector2 inA, Vector2 inB, Vector2 inC )
	{
		// The tolerance is absolute, so on long segments even a small sideways offset exceeds it.
		const float epsilon = 0.01f;

		// Determinant of a 3x3 matrix containing coordinates of points A, B and C.
		bool collinear = Mathf.Abs( ( ( inB.y - inA.y ) * ( inC.x - inB.x ) ) - ( ( inC.y - inB.y ) * ( inB.x - inA.x ) ) ) < epsilon;

		return collinear;
	}

	/// <summary>
	/// Axis-aligned box test, inclusive at the edges; the z of inPoint is ignored.
	/// </summary>
	private static bool IsPointBoundedByCorners( Vector2 inCornerA, Vector2 inCornerB, Vector3 inPoint )
	{
		float xMin = Mathf.Min( inCornerA.x, inCornerB.x );
		float xMax = Mathf.Max( inCornerA.x, inCornerB.x );
		float yMin = Mathf.Min( inCornerA.y, inCornerB.y );
		float yMax = Mathf.Max( inCornerA.y, inCornerB.y );

		return inPoint.x >= xMin && inPoint.x <= xMax &&
			inPoint.y >= yMin && inPoint.y <= yMax;
	}

	/// <summary>
	/// True when some active two-point line has both points collinear with it and inside its box,
	/// so segment A-B lies along an existing line in either direction. Lines still growing are
	/// tested with their current partial end.
	/// </summary>
	private static bool DoesConnectionExist( Vector3 inPointA, Vector3 inPointB )
	{
		bool connectionExists = false;

		foreach( var line in _linePool )
		{
			if ( line.gameObject.activeSelf )
			{
				bool doesLineHaveTwoPositions = line.positionCount == 2;

				if ( doesLineHaveTwoPositions )
				{
					Vector3 linePositionA = line.GetPosition( 0 );
					Vector3 linePositionB = line.GetPosition( 1 );

					bool collinear = ArePointsCollinear( linePositionA, linePositionB, inPointA ) && ArePointsCollinear( linePositionA, linePositionB, inPointB );
					bool withinBoundary = IsPointBoundedByCorners( linePositionA, linePositionB, inPointA) && IsPointBoundedByCorners( linePositionA, linePositionB, inPointB );

					if ( collinear && withinBoundary )
					{
						connectionExists = true;
						break;
					}
				}
			}
		}

		return connectionExists;
	}

	private static bool AreV2Equal( Vector2 inA, Vector2 inB )
	{
		bool eq = inA.x == inB.x && inA.y == inB.y;

		return eq;
	}

	public static void RuntimeReset()
	{
		// Hides every pooled line and restores the captured width, undoing any tween; widths are
		// left alone if no line was ever drawn.
		foreach (var line in _linePool)
		{
			line.gameObject.SetActive(false);

			if (_originalLineWidth > 0)
			{
				line.startWidth = _originalLineWidth;
				line.endWidth = _originalLineWidth;
			}
		}

		_linesBeingDrawn.Clear();

		// Each active star resets itself, which deactivates it, and then joins the inactive list
		// for GetStar to reuse.
		for ( int i = _activeStars.Count - 1; i >= 0; i -- )
		{
			ConstellationStar star = _activeStars[ i ];
			star.RuntimeReset();
			_inactiveStars.Add( star );
		}

		_activeStars.Clear();
		
		_lastTriggeredStar = null;
		_lastTriggeredStarForTimedPulse = null;
	}

	private static void OnZoomOutStartHandler()
	{
		for (int i = _activeStars.Count - 1; i >= 0; i--)
		{
			ConstellationStar star = _activeStars[i];

			// Only stars active in the hierarchy start a twinkle, since a coroutine cannot start
			// on an inactive object.
			if (star.gameObject.activeInHierarchy)
			{
				star.Twinkle();
			}
		}
	}
}
