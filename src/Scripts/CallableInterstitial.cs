/*
 * Downloads a full-screen image from the server and shows it by fading a UI group in. On a tap it
 * either logs a close, or logs a click and hands a server-supplied screen stack to StackProcessor;
 * either way it then fades out, starts the game and destroys its parent object.
 * LoadInterstitialData starts a coroutine that fills the image and moves the state to IsLoaded.
 * TryShowCallableInterstitial shows the image only in that state and otherwise destroys it. Every
 * fade goes through one reused Tween whose completion handlers drive the later states, and taps
 * are only read once the fade-in has completed.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using lib.locale;
using lib.utils;

[RequireComponent(typeof(Image))]
public class CallableInterstitial : EasyMonoBehaviour {

	public static CallableInterstitial Obj; //singleton

	public const string IN_HOUSE_INTERSTITIAL_PREFIX = "server_ihi_";
	private const float TWEEN_FADE_IN_DURATION = 0.8f;
	private const float TWEEN_FADE_OUT_DURATION = 0.6f;

	private const float LOAD_TIMEOUT_DURATION = 3f;
	private const string STATUS_KEY = "status";
	private const string FILENAME_KEY = "zkfilename";
	private const string CONTENT_LENGTH_KEY = "content-length";
	private const string STACK_KEY = "zkstack";
	private const string AD_KEY = "zkAdType";

	public static event System.EventHandler OnShow;

	[SerializeField]
	protected EasyMonoBehaviour _uiRectGroup;
	[SerializeField]
	protected GameObject _closeButton;

	private Image _uiImage;
	private Tween _tween; //the only Tween the components of this class may use, reused where and when possible
	private WWW _urlData; //to store partial or loaded data
	private Texture2D _interstitialTexture; //to cache in-house interstitial
	private InterstitialState _currentState;
	private string _url;
	private string _screenStackString;
	private string _adTypeID;
	public delegate void CallableInterstitialEventHandler();

	/// <summary>
	/// The normal order is Idle, IsLoading, IsLoaded, IsFadingIn, HasFadedInFully, IsFadingOut.
	/// Only FadeTo and its completion handlers move the state past IsLoaded.
	/// </summary>
	public enum InterstitialState {
		Idle,
		IsLoading,
		IsLoaded,
		IsFadingIn,
		HasFadedInFully,
		IsFadingOut
	}

	//------------interface methods-----------------
	//STATIC FUNCTIONS
	//returns true if there was an interstitial and it was immediately shown, false otherwise
	public static bool TryShowCallableInterstitial(bool inShowInstant = false) {
		bool result = false;
		if (Obj != null) {
			if (Obj.IsLoaded == true) {
				result = true;
				Obj.Show(inShowInstant);
			} else {
				// A call made while still loading, or after showing has begun, destroys the parent
				// at once, so this interstitial is never shown later.
				Obj.DestroySelf();
			}
		}
		return result;
	}

	//FOR GENERAL USE
	private void Awake() {
		Obj = this;
		_uiImage = GetComponent<Image>();
	}

	void Start() {
		// On a content scale factor of 2, the close button gets the double-resolution sprite.
		if ((DeviceDetailsClass.Obj != null) && (DeviceDetailsClass.Obj.ContentScaleFactor == 2)) {
			_closeButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("closeButtonUp_2x");
		}
	}

	public void LoadInterstitialData(string inUid, int inScaleFactor) {
		// The names of images already cached are sent to the server, so it can answer with a zero
		// content-length and let the client reuse its copy.
		string[] cachedFiles = NORRATRACache.GetCachedFilenamesByPrefix(IN_HOUSE_INTERSTITIAL_PREFIX, true);
		_url = ServerInterfaceClass.RootURL + "GetInterstitial.php?csf=" + inScaleFactor + "&uid=" + inUid +
			"&lng=" + Loc.Language + "&cachedFiles=" + string.Join("%7C", cachedFiles);
		if (_url != null) {
			_urlData = new WWW(_url);
			_currentState = InterstitialState.IsLoading;
			StartCoroutine(LoadImageAndStack(_urlData, LOAD_TIMEOUT_DURATION));
		}
	}

	private void DestroySelf() {
		StopAllCoroutines();
		GameObject.Destroy(transform.parent.gameObject);
	}

	/// <summary>
	/// The parent CanvasGroup is opened to input before fading, and with inInstant the tween runs
	/// with zero duration. OnShow fires when the fade starts, not when it ends.
	/// </summary>
	public void Show(bool inInstant = false) {
		CanvasGroup cg = transform.parent.GetComponent<CanvasGroup>();
		cg.interactable = true;
		cg.blocksRaycasts = true;
		float d = TWEEN_FADE_IN_DURATION;
		if (inInstant == true) {
			d = 0f;
		}
		FadeTo(1f, d, Common.Transitions.EASE_IN);
		if (OnShow != null) {
			OnShow(this, System.EventArgs.Empty);
		}
	}

	private void StartHide() {
		FadeTo(0f, TWEEN_FADE_OUT_DURATION, Common.Transitions.LINEAR);
	}

	/// <summary>
	/// Polls once per frame, and the timeout is the sum of frame times; at 60 frames per second
	/// that is about 180 frames before it gives up at 3 s. Every path that leaves failedToLoad true
	/// destroys the parent. These are a timeout, an error, a 4xx status, a missing filename header,
	/// or an image 8 pixels wide or less.
	/// </summary>
	private System.Collections.IEnumerator LoadImageAndStack(WWW inUrl, float inTimeout) {
		float secondsSinceStartedLoad = 0f;
		bool failedToLoad = true;
		while(true) {
			secondsSinceStartedLoad += Time.deltaTime;
			if (secondsSinceStartedLoad > inTimeout) {
				break;
			}
			if (inUrl.isDone == true) {
				Match m = null;
				if (inUrl.responseHeaders.ContainsKey(STATUS_KEY) == true) {
					// The status header is searched for any three-digit code starting with 4.
					// Other statuses count as success unless error is set.
					m = Regex.Match(inUrl.responseHeaders[STATUS_KEY], "4\\d\\d");
				}
				bool has4xxStatus = ((m != null) && (string.IsNullOrEmpty(m.Value) == false));
				bool hasError = ((inUrl.error != null) || (has4xxStatus));
				if (hasError == false) {
					int cl = 0;
					if (inUrl.responseHeaders.ContainsKey(CONTENT_LENGTH_KEY) == true) {
						cl = int.Parse(inUrl.responseHeaders[CONTENT_LENGTH_KEY]);
					}
					string filename = null;
					if (inUrl.responseHeaders.ContainsKey(FILENAME_KEY) == true) {
						filename = inUrl.responseHeaders[FILENAME_KEY];
						// A non-zero length means fresh image bytes. They are written to the cache
						// under the prefixed filename and used directly.
						if (cl != 0) { //actual data
							Texture2D t = inUrl.texture;
							if ((t != null) && (t.width > 8)) { //to rule out pixel interstitials
								if (string.IsNullOrEmpty(filename) == false) {
									bool success = NORRATRACache.WriteIntoNORRATRACache(IN_HOUSE_INTERSTITIAL_PREFIX + filename, inUrl.bytes);
								}
								_interstitialTexture = t;
							}
						} else { //cl == 0, the server thinks the client's cache is fresh
							if (string.IsNullOrEmpty(filename) == false) {
								Texture2D t = NORRATRACache.GenerateTexture2DFromCache(IN_HOUSE_INTERSTITIAL_PREFIX + filename);
								if ((t != null) && (t.width > 8)) { //to rule out pixel interstitials
									_interstitialTexture = t;
								}
							}
						}
						// This is the only place loading succeeds. The sprite is pivoted at its
						// centre, and the stack and ad type headers are kept for a later click.
						if (_interstitialTexture != null) {
							failedToLoad = false;
							_currentState = InterstitialState.IsLoaded;
							Rect r = new Rect(0, 0, _interstitialTexture.width, _interstitialTexture.height);
							_uiImage.sprite = Sprite.Create(_interstitialTexture, r, Vector2.one * 0.5f);
							if (inUrl.responseHeaders.ContainsKey(STACK_KEY) == true) {
								_screenStackString = inUrl.responseHeaders[STACK_KEY];
							}
							if (inUrl.responseHeaders.ContainsKey(AD_KEY) == true) {
								_adTypeID = inUrl.responseHeaders[AD_KEY];
							}
						}
					}
				}
				break;
			}
			yield return null;
		}
		if (failedToLoad == true) {
			DestroySelf();
		}
	}

	void Update() {
		if (_currentState == InterstitialState.HasFadedInFully) {
			// The first raycast hit is the topmost UI element. Taps on anything other than the
			// close button or this image are ignored, and the position is always taken from
			// Input.mousePosition.
			if (Input.touchCount > 0 || Input.GetMouseButtonDown(0)) {
				var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
				pointer.position = Input.mousePosition;
				List<UnityEngine.EventSystems.RaycastResult> hits = new List<UnityEngine.EventSystems.RaycastResult>();
				UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointer, hits);
				if (hits.Count > 0) {
					if (hits[0].gameObject == _closeButton) {
						CloseButtonTriggeredHandler();
					} else if (hits[0].gameObject == this.gameObject) {
						// A click on the image logs "1" against the ad type from the header, while
						// the close button logs "0".
						FirebaseAnalyticsClass.LogCustomEvent("Interstitial",
							_adTypeID,
							"1");
						StackProcessor.ScreenStack = _screenStackString;
						StackProcessor.TryProcessScreenStack();
						StartHide();
					}
				}
			}
		}
	}

	
	//-------------event handlers
	public void CloseButtonTriggeredHandler() {
		FirebaseAnalyticsClass.LogCustomEvent("Interstitial",
			_adTypeID,
			"0");
		StartHide();
	}


	//------------private methods
	private void FadeTo(float inAlpha, float inDuration, Common.Transitions inTransition) {
		if (_tween != null) {
			_tween.Deactivate();
			_tween.RunTimeReset(_uiRectGroup, inDuration, inTransition);
		} else {
			_tween = new Tween(_uiRectGroup, inDuration, inTransition, true);
		}
		_tween.fadeTo(inAlpha);
		switch (_currentState) {
			case InterstitialState.HasFadedInFully:
				_currentState = InterstitialState.IsFadingOut;
				_tween.OnComplete += HidingTweenCompleteHandler;
				break;
			case InterstitialState.IsLoaded:
				_currentState = InterstitialState.IsFadingIn;
				_tween.OnComplete += OnFadeInComplete;
				break;
		}
		_tween.Activate();
	}


	//------------event handlers
	//only the first time tween completes - two-way fading is possible
	private void OnFadeInComplete(System.Object sender, System.EventArgs e) {
		_tween.OnComplete -= OnFadeInComplete;
		_currentState = InterstitialState.HasFadedInFully;
	}

	/// <summary>
	/// The game is started before the parent object is destroyed.
	/// </summary>
	private void HidingTweenCompleteHandler(System.Object sender, System.EventArgs e) {
		_tween.OnComplete -= HidingTweenCompleteHandler;
		GameClass.Obj.StartGame();
		DestroySelf();
	}

	//------------getters/setters
	public bool IsLoaded {
		get { return (_currentState == InterstitialState.IsLoaded); }
	}
	public InterstitialState State {
		get {
			return _currentState;
		}
	}
}
