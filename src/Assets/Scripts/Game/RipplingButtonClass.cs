/*
 * A button that plays a scale-and-fade ripple image over itself on each click and raises
 * RippleEndEvent when the ripple finishes. Start builds the ripple child and its tween once.
 * TriggerRipple runs the tween and locks input for RippleTime. The completion handler unlocks
 * input and fires the event. A static field tracks the one button whose ripple is playing, so a
 * new click cancels any other ripple first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using lib.utils;
using AssetBundles;


public class RipplingButtonClass : Button {
	/// <summary>
	/// Shared by all instances; at most one ripple plays at a time.
	/// </summary>
	static RipplingButtonClass CurrentRipplingButton = null;

	public Vector2 RippleImageOffset = Vector2.zero;
	public float RippleTime = 0.3f;
	public float RippleScale = 1.3f;
	public string RippleImageName;

	[SerializeField]
	public UnityAction RippleEndEvent;

	Tween _rippleTween;
	RectTransform _rippleRect;
	const Common.Transitions RIPPLE_TRANSITION_TYPE = Common.Transitions.EASE_OUT;
	bool _isSquare;

	protected override void Start() {
		base.Start();

		if (Application.isPlaying) {
			onClick.AddListener(TriggerRipple);

			// Remove-then-add keeps the generic handler from being registered twice. Buttons that
			// carry a gem-crafting or info-panel controller are left without it.
			if (GetComponent<GemCraftingButtonControllerClass>() == null && GetComponent<InfoPanelControllerClass>() == null) {
				onClick.RemoveListener(GameController.Obj.GenericButtonClickHandler);
				onClick.AddListener(GameController.Obj.GenericButtonClickHandler);
			}

			RectTransform baseRect = GetComponent<RectTransform>();
			// The ripple image is a new UI image parented to the button; its sprite stays the
			// default when RippleImageName is null.
			_rippleRect = PrefabInstantiator.Obj.MakeUiImage().GetComponent<RectTransform>();
			if (RippleImageName != null) {
				_rippleRect.GetComponent<Image>().sprite = AssetBundleManager.LoadSprite("zkassets", RippleImageName);
			}
			_rippleRect.transform.SetParent(transform);
			// z is forced to 0 so the ripple sits in the button's plane.
			Vector3 depth = _rippleRect.anchoredPosition3D;
			depth.z = 0;
			_rippleRect.anchoredPosition3D = depth;

			// Stretch anchors make the ripple fill the button, before the offsets below.
			_rippleRect.anchorMax = Vector2.one;
			_rippleRect.anchorMin = Vector2.zero;
			_rippleRect.pivot = baseRect.pivot;

			// IsSquare must be set before Start runs, or no adjustment is made. The shorter side
			// is grown to match the longer. For 200x100: size = (200-100) * -0.5 = -50, adjustment
			// = (0, -50), offsetMin.y = -50 and offsetMax.y = +50, giving 200x200.
			Vector2 adjustment = Vector2.zero;
			if(_isSquare) {
				if (baseRect.sizeDelta.x > baseRect.sizeDelta.y) {
					float size = (baseRect.sizeDelta.x - baseRect.sizeDelta.y) * -0.5f;
					adjustment = Vector2.up * size;
				}
				else {
					float size = (baseRect.sizeDelta.y - baseRect.sizeDelta.x) * -0.5f;
					adjustment = Vector2.right * size;
				}
			}

			_rippleRect.offsetMax = adjustment * -1 + RippleImageOffset;
			_rippleRect.offsetMin = adjustment + RippleImageOffset;

			// The target starts at alpha 0, so the ripple stays invisible until the first click.
			_rippleTween = new Tween(_rippleRect.gameObject.GetComponent<EasyMonoBehaviour>(), RippleTime, RIPPLE_TRANSITION_TYPE, false);
			_rippleTween.Target.alpha = 0;
		}
	}

	public void TriggerRipple() {
		GameController.Obj.DisableInput(RippleTime);

		// Another button's running ripple is stopped and hidden before this one starts.
		if (CurrentRipplingButton != null) {
			Tween onGoingTween = CurrentRipplingButton.GetTween;
			onGoingTween.Deactivate();
			onGoingTween.Target.alpha = 0;
		}

		// Each click restarts from alpha 1 and scale 1, then tweens to RippleScale while fading to
		// 0.
		_rippleTween.RunTimeReset(_rippleRect.gameObject.GetComponent<EasyMonoBehaviour>(), RippleTime, RIPPLE_TRANSITION_TYPE);
		_rippleTween.scaleTo(RippleScale);
		_rippleTween.fadeTo(0);
		_rippleTween.OnComplete += DestroyRippleObject;
		_rippleTween.Target.alpha = 1;
		_rippleTween.Target.scaleXY = 1;
		_rippleTween.Activate();

		CurrentRipplingButton = this;
	}

	/// <summary>
	/// Despite its name this destroys nothing; it clears the current-ripple marker, re-enables
	/// input and fires the end event.
	/// </summary>
	void DestroyRippleObject (object sender, System.EventArgs e) {
		CurrentRipplingButton = null;

		GameController.Obj.EnableInput();

		if (RippleEndEvent != null) {
			RippleEndEvent();
		}
	}

	/// <summary>
	/// Fires the end event at once, with no animation and no input lock.
	/// </summary>
	public void TriggerWithoutRippleEffect() {
		if (RippleEndEvent != null) {
			RippleEndEvent();
		}
	}

	public Tween GetTween {
		get {
			return _rippleTween;
		}
	}

	/// <summary>
	/// Write-only; it is read only in Start.
	/// </summary>
	public bool IsSquare {
		set {
			_isSquare = value;
		}
	}
}
