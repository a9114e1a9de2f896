using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup share class.
/// </summary>
public class PopupShareClass : PopupBaseClass {
	[SerializeField]
	private RipplingButtonClass _shareButton = null;

	[SerializeField]
	private RipplingButtonClass _continueButton = null;

	[SerializeField]
	private Text _continueText = null;
	
	[SerializeField]
	private Image _raycastBlocker = null;
	
	[SerializeField]
	private Image _footerBar = null;
	private float _defaultFooterAlpha;

	protected override void Initialise() {
		base.Initialise();
		// Additive: shown on top of the running game instead of pausing it, as PopupWillPauseGame
		// explains.
		_isAdditive = true;
		_continueText.text = lib.locale.Loc.T("Continue", "IDS_CONTINUE", new string[0]);
		// The footer alpha from the prefab is captured once so every Show can restore it after
		// callers change FooterAlphaValue.
		_defaultFooterAlpha = _footerBar.color.a;
	}

	public override void Show() {
		base.Show();
		// Each Show turns the raycast blocker back on, whatever a caller set before.
		ShouldBlockRaycast = true;
		FooterAlphaValue = _defaultFooterAlpha;
	}

	/// <summary>
	/// By default pause unity is invoked, meaning all tick and animations are paused (saloon shuts down)
	/// To openup more complex features, like popup readwall sharepost is messaged, we need the game to
	/// be navigate-able, for example, when new sharepost comes in refresh needs to occur, that
	/// only works while in unity is running, hence we use an additive pop up that leverages the current
	/// game state.
	/// </summary>
	protected override void PopupWillPauseGame() {}
	
  public bool ShouldBlockRaycast {
    set {
			// The object is touched only when the value differs from its current state.
			if (_raycastBlocker.gameObject.activeSelf != value) {
				_raycastBlocker.gameObject.SetActive(value);
			}
    }
  }
	
	public float FooterAlphaValue {
		set {
			if (_footerBar.color.a != value) {
				Color c = _footerBar.color;
				c.a = value;
				_footerBar.color = c;
			}
		}
	}

  public UnityEngine.Events.UnityAction OnShare {
    set {
      // Assignment keeps only the last handler set, for this button and for the continue button.
      _shareButton.RippleEndEvent = value;
    }
  }

  public UnityEngine.Events.UnityAction OnContinue {
    set {
      _continueButton.RippleEndEvent = value;
    }
  }
}
