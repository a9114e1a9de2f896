/*
 * Shared show and hide behaviour for popups that live on the screen navigator. Show and StartHide
 * push or pop the popup. The navigator then calls StartTransition, which hands back
 * TransitionUpdate and TransitionComplete as callbacks and routes the In or Out direction into the
 * OnFadeIn and OnFadeOut hooks. Initialise records the title's resting and hidden Y positions and
 * then calls ResetPositionsAndAlphas, which hides everything and parks the buttons off-screen. A
 * fade-in either snaps everything into place or starts one slide coroutine per button plus tweens
 * for the title. A fade-out in Mode.Remove resets that hidden state and may unpause the pond.
 */
using System.Collections;
using System.Collections.Generic;
using lib.utils;
using UnityEngine;
using UnityEngine.UI;

/* Handles all the basic behaviours and animations for popups.
 * Sub classes should:
 *
 * - override Initialise() to setup any additional UI features, call base first
 * - override OnFadeInStart() to setup any animations for transitioning in, call base last!
 * - override OnFadeInComplete() to tweak after animations have completed, call base last!
 * - override OnFadeOutStart() to setup any animations for transitioning out, call base last!
 * - override OnFadeOutComplete() to tweak after animations have completed, call base last!
 *
 * NOTE: You should always call the base methods last, unless you are overriding OnFadeOutComplete.
 */

[RequireComponent(typeof(CanvasGroup))]
public class PopupBaseClass : ScreenPanelBaseClass {
    /// <summary>
    /// Buttons begin sliding 0.2s into the fade-in, and each later button starts 0.07s after the
    /// one before, with every slide lasting 0.4s. For example, button 2 starts at 0.2 + 0.14 =
    /// 0.34s and arrives at 0.74s.
    /// </summary>
    private const float BUTTON_SLIDE_IN_TIME = 0.4f;
    private const float BUTTON_SLIDE_IN_START = 0.2f;
    private const float BUTTON_SLIDE_IN_DELAY = 0.07f;

    /// <summary>
    /// DEFAULT_FADE_IN_TIME is used as the delay before the title tweens start; a value of 0 would
    /// send OnFadeInStart down the instant-snap branch.
    /// </summary>
    protected const float DEFAULT_FADE_IN_TIME = 0.401f;
    protected const float CHILD_FADE_OUT_TIME = 0.35f;
    protected const Common.Transitions CHILD_FADE_TRANSITION = Common.Transitions.EASE_OUT;

    /// <summary>
    /// Both texts are assigned in the inspector; _title may be left empty, since Initialise and the
    /// fade code check it for null.
    /// </summary>
    [SerializeField] protected Text _title, _subtitle;
    protected CanvasGroup _canvasGroup;
    /// <summary>
    /// Buttons that slide in from the sides: even indices from the left, odd indices from the
    /// right. The list must be filled before Initialise, because ResetPositionsAndAlphas is what
    /// adds their EasyMonoBehaviour components.
    /// </summary>
    protected List<Button> _buttonList = new List<Button>();
    private EasyMonoBehaviour _titleEasyMono;
    /// <summary>
    /// The title rests at _titleInPositionY and is hidden at _titleOutPositionY, which sits
    /// 0.041667 of the internal height above it (about 80 units on a 1920-high layout).
    /// </summary>
    private float _titleInPositionY, _titleOutPositionY;
    /// <summary>
    /// Subtracted from the button slide delays, checked by the instant-snap test in OnFadeInStart,
    /// and set back to zero whenever a fade completes.
    /// </summary>
    private float _timeProgressed;
    /// <summary>
    /// Exposed read-only through IsAdditive.
    /// </summary>
    protected bool _isAdditive;

    protected override void Initialise() {
        _hasInit = true;

        if (_currencyBox != null) {
            _currencyBox.Initialise();
        }

        if (_title != null) {
            _titleEasyMono = _title.GetComponent<EasyMonoBehaviour>();
            if (_titleEasyMono == null) {
                _titleEasyMono = _title.gameObject.AddComponent<EasyMonoBehaviour>();
            }
            // The resting Y must be read before ResetPositionsAndAlphas moves the title to its
            // hidden position, otherwise the hidden Y would be captured as the resting one.
            _titleInPositionY = _titleEasyMono.y;
            _titleOutPositionY = _titleInPositionY + (DeviceDetailsClass.Obj.InternalHeight * 0.041667f);
        }

        if (_backButton != null) {
            // The ripple end closes the popup, while onClick also forwards to GameController's
            // generic button click handler.
            _backButton.RippleEndEvent = CloseButtonHandler;
            _backButton.onClick.AddListener(GameController.Obj.GenericButtonClickHandler);
        }

        // Runs last, because it needs _titleOutPositionY and the title component set up above.
        ResetPositionsAndAlphas();
    }

    /// <summary>
    /// The ref parameters give the navigator this popup's own update and complete callbacks before
    /// the matching start hook runs. Only the fade-in hook receives the mode.
    /// </summary>
    public override void StartTransition(ScreenNavigator.Direction direction, Mode inMode, ref ScreenNavigator.OnTransitionUpdate _updateCallback, ref ScreenNavigator.OnTransitionComplete _completeCallback) {
        _updateCallback = TransitionUpdate;
        _completeCallback = TransitionComplete;

        switch (direction) {
            case ScreenNavigator.Direction.In: OnFadeInStart(inMode); break;
            case ScreenNavigator.Direction.Out: OnFadeOutStart(); break;
        }
    }
    /// <summary>
    /// The progress value t is not passed on; the two hooks are empty here and exist to be
    /// overridden.
    /// </summary>
    protected virtual void TransitionUpdate(ScreenNavigator.Direction direction, float t) {
        switch (direction) {
            case ScreenNavigator.Direction.In: OnFadeInUpdate(); break;
            case ScreenNavigator.Direction.Out: OnFadeOutUpdate(); break;
        }
    }

    /// <summary>
    /// Only the fade-out hook receives the mode, which is how it tells a removal apart from other
    /// exits.
    /// </summary>
    protected virtual void TransitionComplete(ScreenNavigator.Direction direction, Mode inMode) {
        switch (direction) {
            case ScreenNavigator.Direction.In: OnFadeInComplete(); break;
            case ScreenNavigator.Direction.Out: OnFadeOutComplete(inMode); break;
        }
    }

    protected virtual void OnFadeInUpdate() {}
    protected virtual void OnFadeOutUpdate() {}

    /// <summary>
    /// Sets the CanvasGroup alpha and the title to zero, and moves the title to its hidden Y. Each
    /// button is offset by one full internal width, so on a width of 1080, button 0 sits at -1080
    /// and button 1 at 1080. A missing EasyMonoBehaviour is added on the fly.
    /// </summary>
    private void ResetPositionsAndAlphas() {
        alpha = 0f;

        if (_titleEasyMono != null) {
            _titleEasyMono.alpha = 0f;
            _titleEasyMono.y = _titleOutPositionY;
        }

        // i holds the button count once, and j walks the indices.
        for (int i = _buttonList.Count, j = 0; j < i; j++) {
            EasyMonoBehaviour easyComponent = _buttonList[j].GetComponent<EasyMonoBehaviour>();
            if (easyComponent == null) {
                easyComponent = _buttonList[j].gameObject.AddComponent<EasyMonoBehaviour>();
            }
            easyComponent.x = j % 2 == 0 ? -DeviceDetailsClass.Obj.InternalWidth : DeviceDetailsClass.Obj.InternalWidth;
        }
    }

    /// <summary>
    /// Virtual so a subclass can check its data before calling base.Show, as the daily rewards
    /// popup does; ShowImmediate passes true to PushScreen instead of false.
    /// </summary>
    public virtual void Show() {
        GameController.Obj.screenNavigator.PushScreen(this, false);
    }

    public void ShowImmediate() {
        GameController.Obj.screenNavigator.PushScreen(this, true);
    }

    public virtual void OnFadeInStart(Mode inMode) {
        // Only Mode.Add starts any animation; in any other mode the popup is left exactly as it
        // is.
        if (inMode == Mode.Add) {
            // Kick off animations
            float fadeInTime = PopupBaseClass.DEFAULT_FADE_IN_TIME;

            // Pauses the pond if needed, then logs the popup's GameObject name as a screen view.
            PopupWillPauseGame();

            FirebaseAnalyticsClass.LogScreen(name, null);

            // Instant end to fade
            if (fadeInTime == 0f || (_timeProgressed != 0f && alpha >= 1f)) {
                StopAllCoroutines();
                alpha = 1f;

                if (_titleEasyMono != null) {
                    _titleEasyMono.y = _titleInPositionY;
                    _titleEasyMono.alpha = 1f;
                }

                for (int i = _buttonList.Count - 1; i >= 0; i--) {
                    // Relies on ResetPositionsAndAlphas having added EasyMonoBehaviour to every
                    // button.
                    _buttonList[i].GetComponent<EasyMonoBehaviour>().x = 0f;
                }
                OnFadeInComplete();
            }

            // Handle fading in
            else if (alpha < 1f) {
                StopAllCoroutines();

                // Slide in buttons
                for (int i = 0; i < _buttonList.Count; i++) {
                    StartCoroutine(AnimateInButtons(
                        _buttonList[i],
                        i,
                        BUTTON_SLIDE_IN_START + (BUTTON_SLIDE_IN_DELAY * i),
                        BUTTON_SLIDE_IN_TIME
                    ));
                }

                // The title is only animated while it is fully transparent, so re-entering
                // mid-fade does not restart its tweens. Both tweens wait 0.401s and then last
                // 0.3s, ending at about 0.701s.
                if (_titleEasyMono != null && _titleEasyMono.alpha == 0f) {
                    EasyMonoBehaviour easyComponent = _title.GetComponent<EasyMonoBehaviour>();

                    Tween alphaCrossFadeTween = new Tween(easyComponent, 0.3f, Common.Transitions.EASE_IN, true);
                    alphaCrossFadeTween.delay = fadeInTime;
                    alphaCrossFadeTween.fadeTo(1f);
                    alphaCrossFadeTween.Activate();

                    Tween movementTween = new Tween(easyComponent, 0.3f, Common.Transitions.LINEAR, true);
                    movementTween.delay = fadeInTime;
                    movementTween.moveY(_titleInPositionY);
                    movementTween.Activate();
                }
            }
        }
    }

    /// <summary>
    /// The pond is paused only when the active screen is the pond screen and the navigator reports
    /// at least one active popup.
    /// </summary>
    protected virtual void PopupWillPauseGame() {
        // If we are on the pond screen and adding a popup, pause the game
        if (GameController.Obj.screenNavigator.activeScreen is ScreenPondClass && GameController.Obj.screenNavigator.NumActivePopups > 0) {
            PondClass.Paused = true;
        }
    }

    public virtual void StartHide() {
        GameController.Obj.screenNavigator.Pop(this, false);
    }

    /// <summary>
    /// Stops any slide-in coroutines still running so they do not keep moving buttons during the
    /// exit.
    /// </summary>
    protected virtual void OnFadeOutStart() {
        StopAllCoroutines();
    }

    public void HideImmediate() {
        GameController.Obj.screenNavigator.Pop(this, true);
    }

    protected virtual void CloseButtonHandler() {
        StartHide();
    }

    protected virtual void OnFadeInComplete() {
        // Reset so if we fade in while fading out, we assume we are already faded out and fade back in
        _timeProgressed = 0f;
    }

    /// <summary>
    /// Only a removal resets the popup to its hidden state. The pond is unpaused only when it is
    /// the active screen and no popups remain.
    /// </summary>
    protected virtual void OnFadeOutComplete(Mode inMode) {
        // If we are to remove this popup, reset its alpha when its fully faded out
        if (inMode == Mode.Remove) {
            // Reset so if we fade in while fading out, we assume we are already faded out and fade back in
            _timeProgressed = 0f;

            ResetPositionsAndAlphas();

            // Un-pause the game
            if (GameController.Obj.screenNavigator.activeScreen is ScreenPondClass && GameController.Obj.screenNavigator.NumActivePopups == 0) {
                PondClass.Paused = false;
            }
        }
    }

    /// <summary>
    /// The delay is reduced by _timeProgressed; any overshoot past zero also shortens the duration,
    /// down to a minimum of 0. For example, delay 0.2 with 0.3 progressed gives delay -0.1 and a
    /// duration of 0.4 - 0.1 = 0.3. Time.unscaledTime keeps the slide independent of
    /// Time.timeScale.
    /// </summary>
    protected IEnumerator AnimateInButtons(Button inButton, int inButtonIndex, float inDelay, float inTransitionDuration) {
        inDelay -= _timeProgressed;
        if (inDelay < 0f) {
            inTransitionDuration += inDelay;
            if (inTransitionDuration < 0f) {
                inTransitionDuration = 0f;
            }
        }

        float start = Time.unscaledTime;
        float delayedStart = start + inDelay;
        float end = delayedStart + inTransitionDuration;
        float now = start;

        // Expects the EasyMonoBehaviour that ResetPositionsAndAlphas adds.
        EasyMonoBehaviour easyComponent = inButton.GetComponent<EasyMonoBehaviour>();

        // Each frame eases x from the button's off-screen side towards 0 once delayedStart has
        // passed. If the adjusted end is not after start, the loop is skipped and the button jumps
        // straight to 0.
        while (now < end) {
            now = Time.unscaledTime;

            if (now > delayedStart) {
                float progress = now - delayedStart;
                float slideInFromX = inButtonIndex % 2 == 0 ? -DeviceDetailsClass.Obj.InternalWidth : DeviceDetailsClass.Obj.InternalWidth;
                easyComponent.x = Common.Transition(progress, slideInFromX, 0f, inTransitionDuration, Common.Transitions.EASE_OUT);
            }

            yield return null;
        }

        easyComponent.x = 0f;
    }

    /// <summary>
    /// Mirrors AnimateInButtons: it uses the same delay adjustment and slides from 0 out to the
    /// side matching the index parity, so a button leaves the way it came in.
    /// </summary>
    protected IEnumerator AnimateOutButtons(Button inButton, int inButtonIndex, float inDelay, float inTransitionDuration) {
        inDelay -= _timeProgressed;
        if (inDelay < 0f) {
            inTransitionDuration += inDelay;
            if (inTransitionDuration < 0f) {
                inTransitionDuration = 0f;
            }
        }

        float start = Time.unscaledTime;
        float delayedStart = start + inDelay;
        float end = delayedStart + inTransitionDuration;
        float now = start;

        EasyMonoBehaviour easyComponent = inButton.GetComponent<EasyMonoBehaviour>();
        if (easyComponent == null) {
            easyComponent = inButton.gameObject.AddComponent<EasyMonoBehaviour>();
        }

        while (now < end) {
            now = Time.unscaledTime;

            if (now > delayedStart) {
                float progress = now - delayedStart;
                float slideOutToX = inButtonIndex % 2 == 0 ? -DeviceDetailsClass.Obj.InternalWidth : DeviceDetailsClass.Obj.InternalWidth;
                easyComponent.x = Common.Transition(progress, 0f, slideOutToX, inTransitionDuration, Common.Transitions.EASE_OUT);
            }

            yield return null;
        }

        // Guarantee it ends up in the right place
        float endSlideOutToX = inButtonIndex % 2 == 0 ? -DeviceDetailsClass.Obj.InternalWidth : DeviceDetailsClass.Obj.InternalWidth;
        easyComponent.x = endSlideOutToX;
    }

    public RipplingButtonClass CloseButton { get { return _backButton; } }
    public bool IsAdditive { get { return _isAdditive; } }
    /// <summary>
    /// The CanvasGroup (required by the attribute on the class) is fetched lazily on the first get
    /// or set, so alpha works before Initialise. Subclasses override the setter to fade extra
    /// visuals.
    /// </summary>
    public virtual float alpha { get { if (_canvasGroup == null) { _canvasGroup = GetComponent<CanvasGroup>(); } return _canvasGroup.alpha; } set { if (_canvasGroup == null) { _canvasGroup = GetComponent<CanvasGroup>(); } _canvasGroup.alpha = value; } }
}
