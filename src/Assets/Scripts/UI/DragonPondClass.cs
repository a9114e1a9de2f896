/*
 * Runs the dragon realm: a dragon steered by taps flies among essences, and collecting all of them
 * zooms the camera out over the constellation. Initialise runs once, from Awake or SetPondActive.
 * It captures the camera defaults, wires the static Essence and ConstellationManager helpers, and
 * sizes the star field. SetPondActive in Add mode resets everything and makes a new dragon;
 * DisperseEssences then spawns a random number of essences. Essence's spawn event sets the total,
 * and each collection event counts up until ZoomOut starts. FrameUpdate, called from outside,
 * advances the realm clock, follows the dragon with the camera and updates every helper. The
 * static Paused flag halts both FrameUpdate and the zoom's clock.
 */
using System.Collections;
using UnityEngine;
using lib.utils;

/// <summary>
/// The dragon realm: the awakened dragon flies through space gathering the essences dispersed around it,
/// each one lighting a star of its constellation. Once all are gathered the camera zooms out over the constellation.
/// </summary>
public class DragonPondClass : MonoBehaviour
{
	public delegate void ZoomEventHandler();
	public static event ZoomEventHandler OnZoomOutStart;
	public static event ZoomEventHandler OnZoomOutComplete;

	public enum eHolder
	{
		/// <summary>
		/// The values are the keys GetHolder maps to the serialized holder objects.
		/// </summary>
		PlayerDragon = 0, Essence, Constellation, InterstellarLine, Hint, EssenceTrail
	}

	// definitive list of holders
	[SerializeField] private GameObject _playerDragonHolder;
	[SerializeField] private GameObject _essenceHolder;
	[SerializeField] private GameObject _constellationHolder;
	[SerializeField] private GameObject _interstellarLineHolder;
	[SerializeField] private GameObject _hintHolder;
	[SerializeField] private GameObject _essenceTrailHolder;

	[SerializeField] private GameObject _playerDragonPrefab;
	[SerializeField] private Camera _dragonPondCamera;
	[SerializeField] private ClickTapClass _dragonClickTap;
	[SerializeField] private DragonPondBoundaryClass _pondBoundary;
	[SerializeField] private SpaceGradient _spaceGradient;
	[SerializeField] private SpaceDistortionField _distortionField;
	[SerializeField] private SpaceDistortionEffect _distortionEffect;
	[SerializeField] private GameObject _starsHolder;

	[SerializeField] private GameObject _essencePrefab;
	[SerializeField] private GameObject _hintPrefab;
	[SerializeField] private GameObject _essenceTrailPrefab;
	[SerializeField] private GameObject _starPrefab;
	[SerializeField] private GameObject _interstellarLinePrefab;
	[SerializeField] private Transform _essenceTrailTarget;

	[SerializeField] private float _worldMoveLimit = 1500f;
	[SerializeField] private AnimationCurve _disperseCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	[SerializeField] private float _disperseMinDuration = 1f;
	[SerializeField] private float _disperseMaxDuration = 3f;
	[SerializeField] private Vector2 _firstEssenceBtmLeftBounds = new Vector2(-150f, 200f);
	[SerializeField] private Vector2 _firstEssenceTopRightBounds = new Vector2(150f, 400f);
	[SerializeField] private float _zoomOutDuration = 3f;
	[SerializeField] private float _zoomOutLineWidth = 3f;

	/// <summary>
	/// In radians.
	/// </summary>
	private const float START_ANGLE = Mathf.PI * 0.5f; // facing up the screen

	private static DragonPondClass _obj;
	private static bool _paused;
	/// <summary>
	/// Defaults used until SetDragonRealmMinMaxEssenceCounts sets other values.
	/// </summary>
	private static int _minEssences = 5;
	private static int _maxEssences = 10;

	private bool _hasInit;
	private StarsManagerClass _starsManager;
	private PlayerDragonClass _playerDragon;
	/// <summary>
	/// Milliseconds kept as a float so small frame times add up; GetCurrentTime floors it.
	/// </summary>
	private float _currentTimeMilliseconds;
	private int _numCollectedEssences;
	private int _numTotalEssences;
	/// <summary>
	/// While set, taps are ignored, the camera stops following the dragon, and a second zoom can't
	/// start.
	/// </summary>
	private bool _zoomingOut;
	/// <summary>
	/// Set by an Add activation. It decides whether a deactivation hides the realm or only pauses
	/// it.
	/// </summary>
	private bool _inRealm;
	/// <summary>
	/// Captured once, on the first Initialise. ResetRealm restores the camera to these values.
	/// </summary>
	private float _defaultOrthographicSize;
	private Vector3 _defaultCameraPosition;
	/// <summary>
	/// One Vec2 reused for every tap.
	/// </summary>
	private Vec2 _tap = new Vec2(0, 0);

	private void Awake()
	{
		Initialise();
	}

	private void Initialise()
	{
		// Lets Awake and SetPondActive both call this, whichever runs first.
		if (_hasInit)
		{
			return;
		}
		_hasInit = true;
		_obj = this;

		_defaultOrthographicSize = _dragonPondCamera.orthographicSize;
		_defaultCameraPosition = _dragonPondCamera.transform.position;

		Essence.Init(_hintPrefab, _hintHolder.transform, _essenceTrailPrefab, _essenceTrailHolder.transform);
		Essence.OnResetAndSpawn += OnEssencesSpawnedHandler;
		Essence.OnEssenceCollected += OnEssenceCollectedHandler;
		ConstellationManager.Init(_starPrefab, _constellationHolder.transform, _interstellarLinePrefab, _interstellarLineHolder.transform);

		// An orthographic size is half the view height. A size of 540 with aspect 16/9 gives a
		// 1920 by 1080 star field.
		float height = _defaultOrthographicSize * 2f;
		_starsManager = new StarsManagerClass();
		_starsManager.Initialise(_starsHolder, height * _dragonPondCamera.aspect, height);

		_pondBoundary.Initialise();
		_pondBoundary.RunTimeReset(0, new int[2] { Mathf.FloorToInt(_worldMoveLimit) + 10, 1068 });
	}

	public static void SetDragonRealmMinMaxEssenceCounts(int inMin, int inMax)
	{
		// (0, 3) becomes min 1, max 3. (5, 2) becomes min 5, max 5.
		_minEssences = Mathf.Max(1, inMin);
		_maxEssences = Mathf.Max(_minEssences, inMax);
	}

	public void SetPondActive(bool inActive, int inPatternIndex, int inBaseColourIndex, int inSpotColourIndex, ScreenPanelBaseClass.Mode inMode)
	{
		Initialise();

		if (inActive)
		{
			gameObject.SetActive(true);
			// Only Add starts a fresh realm. Other activating modes resume it as it was.
			if (inMode == ScreenPanelBaseClass.Mode.Add)
			{
				_inRealm = true;
				ResetRealm();
				GeneticsClass genetics = new GeneticsClass();
				genetics.InitialiseFromSkinForDragon(inPatternIndex, inBaseColourIndex, inSpotColourIndex);
				if (_playerDragon != null)
				{
					// A dragon left from an earlier visit is destroyed before the new one is made.
					Destroy(_playerDragon.gameObject);
				}
				_playerDragon = Instantiate(_playerDragonPrefab).GetComponent<PlayerDragonClass>();
				_playerDragon.Initialise(genetics, 0, 0, START_ANGLE);
				_starsManager.ShowStars();
			}
			_distortionEffect.SetActive(true);
			_distortionEffect.ToggleEffect(true);
			Paused = false;
		}
		else
		{
			Paused = true;
			// covered by a popup (the share popup shows over the zoomed out realm): stays in view, paused
			if (inMode == ScreenPanelBaseClass.Mode.Remove || !_inRealm)
			{
				_inRealm = false;
				_distortionEffect.SetActive(false);
				ResetRealm();
				gameObject.SetActive(false);
			}
		}
	}

	private void ResetRealm()
	{
		// Also stops a running ZoomOut.
		StopAllCoroutines();
		Essence.RuntimeReset_Static();
		ConstellationManager.RuntimeReset();
		_starsManager.RuntimeReset();
		_dragonClickTap.Hide();
		_numCollectedEssences = 0;
		_numTotalEssences = 0;
		_zoomingOut = false;
		_currentTimeMilliseconds = 0;
		_dragonPondCamera.orthographicSize = _defaultOrthographicSize;
		_dragonPondCamera.transform.position = _defaultCameraPosition;
		_distortionEffect.UpdateCameraSizes(_defaultOrthographicSize);
	}

	/// <summary>
	/// Scatters the essences from the dragon (called by the awakening cutscene).
	/// </summary>
	public void DisperseEssences()
	{
		// The integer Random.Range excludes its upper end, so the +1 lets max be drawn: 5 and 10
		// give 5 to 10.
		int count = Random.Range(_minEssences, _maxEssences + 1);
		Vector2 dragonV2 = _playerDragon.transform.position;
		Essence.ResetAndSpawn(count, _essencePrefab, _essenceHolder.transform, dragonV2,
			dragonV2 + _firstEssenceBtmLeftBounds, dragonV2 + _firstEssenceTopRightBounds,
			_worldMoveLimit * 0.7f, _disperseCurve, _disperseMinDuration, _disperseMaxDuration); // the spread's corners stay inside the edge
	}

	private void OnEssencesSpawnedHandler(int inNumEssences)
	{
		_numCollectedEssences = 0;
		_numTotalEssences = inNumEssences;
	}

	private void OnEssenceCollectedHandler()
	{
		_numCollectedEssences++;
		// Coroutines can't be started on an inactive object, so a collection made while hidden
		// starts no zoom.
		if (_numCollectedEssences >= _numTotalEssences && !_zoomingOut && isActiveAndEnabled)
		{
			StartCoroutine(ZoomOut());
		}
	}

	private IEnumerator ZoomOut()
	{
		_zoomingOut = true;
		_dragonClickTap.Hide();
		if (OnZoomOutStart != null)
		{
			OnZoomOutStart();
		}
		ConstellationManager.TweenLineWidth(_zoomOutLineWidth);

		Vector3 startPosition = _dragonPondCamera.transform.position;
		Vector3 endPosition = new Vector3(transform.position.x, transform.position.y, startPosition.z);
		float startSize = _dragonPondCamera.orthographicSize;
		// Never zooms in. A start size of 540 with a limit of 1500 ends at 1500.
		float endSize = Mathf.Max(startSize, _worldMoveLimit);
		float elapsed = 0;
		while (elapsed < _zoomOutDuration)
		{
			// While paused, frames keep coming but elapsed doesn't grow, so the zoom holds still.
			if (!Paused)
			{
				elapsed += Time.deltaTime;
			}
			float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / _zoomOutDuration));
			_dragonPondCamera.transform.position = Vector3.Lerp(startPosition, endPosition, t);
			_dragonPondCamera.orthographicSize = Mathf.Lerp(startSize, endSize, t);
			_distortionEffect.UpdateCameraSizes(_dragonPondCamera.orthographicSize);
			yield return null;
		}

		if (OnZoomOutComplete != null)
		{
			OnZoomOutComplete();
		}
	}

	public void FrameUpdate(float inElapsedSeconds, int inTicks)
	{
		if (!isActiveAndEnabled || Paused || _playerDragon == null)
		{
			return;
		}

		_currentTimeMilliseconds += inElapsedSeconds * 1000f;
		int currentTime = GetCurrentTime();

		// Stays null when there is no press or during the zoom, and the dragon gets no target
		// then.
		Vec2 tap = null;
		if (!_zoomingOut && (Input.touchCount > 0 || Input.GetMouseButton(0)))
		{
			Vector3 world = _dragonPondCamera.ScreenToWorldPoint(Input.mousePosition);
			// The tap goes to the dragon in the player-dragon holder's local space.
			Vector3 local = _playerDragonHolder.transform.InverseTransformPoint(world);
			tap = _tap.Set(local.x, local.y);
			_dragonClickTap.Show(world.x, world.y);
		}

		_playerDragon.FrameUpdate(inElapsedSeconds, currentTime, tap, null);
		_dragonClickTap.FrameUpdate(currentTime);

		Vector2 dragonV2 = _playerDragon.transform.position;
		// During the zoom, ZoomOut moves the camera instead.
		if (!_zoomingOut)
		{
			Vector3 cameraPosition = _dragonPondCamera.transform.position;
			cameraPosition.x = dragonV2.x;
			cameraPosition.y = dragonV2.y;
			_dragonPondCamera.transform.position = cameraPosition;
		}

		// Falls back to the dragon's own position when no trail target is set.
		Vector2 trailTarget = _essenceTrailTarget != null ? (Vector2)_essenceTrailTarget.position : dragonV2;
		Essence.FrameUpdate_Static(dragonV2, trailTarget);
		ConstellationManager.FrameUpdate(dragonV2);

		_starsManager.FrameUpdate(dragonV2.x, dragonV2.y, inElapsedSeconds);
		_spaceGradient.FrameUpdate(inElapsedSeconds, inTicks, dragonV2);
		_distortionField.FrameUpdate(inElapsedSeconds, inTicks, dragonV2.x, dragonV2.y, _playerDragon.RotationDegreesZ);
	}

	/// <summary>
	/// Milliseconds the realm has run, not counting the time it was paused.
	/// </summary>
	public int GetCurrentTime()
	{
		return Mathf.FloorToInt(_currentTimeMilliseconds);
	}

	public GameObject GetHolder(eHolder inKey)
	{
		switch (inKey)
		{
		case eHolder.PlayerDragon:
			return _playerDragonHolder;
		case eHolder.Essence:
			return _essenceHolder;
		case eHolder.Constellation:
			return _constellationHolder;
		case eHolder.InterstellarLine:
			return _interstellarLineHolder;
		case eHolder.Hint:
			return _hintHolder;
		case eHolder.EssenceTrail:
			return _essenceTrailHolder;
		default:
			return null;
		}
	}

	public static bool Paused
	{
		get { return _paused; }
		set { _paused = value; }
	}

	public static DragonPondClass Obj { get { return _obj; } }

	public PlayerDragonClass PlayerDragon { get { return _playerDragon; } }

	public Camera DragonPondCamera { get { return _dragonPondCamera; } }

	public ClickTapClass DragonClickTap { get { return _dragonClickTap; } }

	public float WorldMoveLimit { get { return _worldMoveLimit; } }

	public int NumCollectedEssences { get { return _numCollectedEssences; } }

	public int NumTotalEssences { get { return _numTotalEssences; } }
}
