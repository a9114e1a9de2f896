/*
 * Keeps a registry of screen and popup panels and a stack of the ones in use, and animates the
 * change between the top panel and the next. Initialise scans the serialized canvases, registers
 * each panel by its runtime type and hides it; most accessors call it lazily, but Push and
 * PushImmediate expect it to have run. Pushing and removing go through StartTransition, which
 * picks a slide or fade from the transitions table. Update then advances the tween each frame
 * until CompleteTransition sets the end values, hides the outgoing panel where needed, re-enables
 * input and fires the panels' completion hooks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using lib.utils;

public class ScreenNavigator : MonoBehaviour
{
    /// <summary>
    /// Fired at the end of Initialise, after every registered panel has been hidden and the stack
    /// emptied.
    /// </summary>
    public delegate void OnNavigatorInitialise();
    public OnNavigatorInitialise OnInitialise;
    //
    private OnTransitionUpdate _toTransitionUpdateCallback;
    private OnTransitionComplete _toTransitionCompleteCallback;
    private OnTransitionUpdate _fromTransitionUpdateCallback;
    private OnTransitionComplete _fromTransitionCompleteCallback;
    //
    public enum Direction { In, Out, IN = In }
    /// <summary>
    /// Receives the progress t, in [0, 1), once per frame from TweenTransition.
    /// </summary>
    public delegate void OnTransitionUpdate(Direction direction, float t);
    /// <summary>
    /// Called once when CompleteTransition finishes: Remove for a popped outgoing panel, Add for a
    /// pushed incoming one, otherwise None.
    /// </summary>
    public delegate void OnTransitionComplete(Direction direction, ScreenPanelBaseClass.Mode mode);
    //
    private static Dictionary<Type, ScreenPanelBaseClass> _screenLookup;
    /// <summary>
    /// Index 0 is the bottom; the last element is the active screen.
    /// </summary>
    private static List<ScreenPanelBaseClass> _screenStack;
    //
    private ScreenPanelBaseClass _transitionFromPanel;
    private ScreenPanelBaseClass _transitionToPanel;

    #region Initialise

    /// <summary>
    /// Seconds into the current transition; reset by StartTransition and advanced by Update.
    /// </summary>
    private float _elapsedTime = 0.0f;
    /// <summary>
    /// Seconds for a full slide or fade, and also how long input is disabled for a non-immediate
    /// transition.
    /// </summary>
    public const float TransitionDuration = 0.4f;

    /// <summary>
    /// The integer values index the transitions table, so the enum order and the table order must
    /// match.
    /// </summary>
    public enum TransitionType
    {
        None,
        InFromRight,
        OutToRight,
        InAlpha,
        OutAlpha
    }

    /// <summary>
    /// Start and end values for the outgoing (from) and incoming (to) panel: Position in panel
    /// widths for slides, popup alpha for fades.
    /// </summary>
    private class TransitionParameters
    {
        public TransitionType type;
        public float tweenFromStart;
        public float tweenFromEnd;
        public float tweenToStart;
        public float tweenToEnd;

        public bool IsAlpha
        {
            get { return (type == TransitionType.InAlpha || type == TransitionType.OutAlpha); }
        }

        public bool IsHorizontal
        {
            get { return (type == TransitionType.InFromRight || type == TransitionType.OutToRight); }
        }

        /// <summary>
        /// None is in neither IsPush nor IsPop, so it would give Mode.None to both panels.
        /// </summary>
        public bool IsPush
        {
            get { return (type == TransitionType.InAlpha || type == TransitionType.InFromRight); }
        }

        public bool IsPop
        {
            get { return (type == TransitionType.OutAlpha || type == TransitionType.OutToRight); }
        }
    }

    /// <summary>
    /// Non-null exactly while a transition is in progress; Update only animates while it is set.
    /// </summary>
    private TransitionParameters _transition = null;

    /// <summary>
    /// Only the direct children of these canvases are registered by Initialise.
    /// </summary>
    [SerializeField] // placeholders to collect all screen objects under
    private Canvas[] _canvases;

    /// <summary>
    /// Worked values: InFromRight moves the current panel from 0 to -1 (one width to the left)
    /// while the new one comes from 1 to 0; OutToRight mirrors this. InAlpha keeps the lower panel
    /// at alpha 1 and fades the popup in from 0; OutAlpha fades the leaving popup from 1 to 0. The
    /// None entry only fills index 0, because StartTransition never selects it.
    /// </summary>
    private TransitionParameters[] transitions = new TransitionParameters[]
    {
        new TransitionParameters {type = TransitionType.None},
        new TransitionParameters {type = TransitionType.InFromRight, tweenFromStart = 0.0f, tweenFromEnd = -1.0f, tweenToStart = 1.0f, tweenToEnd = 0.0f},
        new TransitionParameters {type = TransitionType.OutToRight, tweenFromStart = 0.0f, tweenFromEnd = 1.0f, tweenToStart = -1.0f, tweenToEnd = 0.0f},
        new TransitionParameters {type = TransitionType.InAlpha, tweenFromStart = 1.0f, tweenFromEnd = 1.0f, tweenToStart = 0.0f, tweenToEnd = 1.0f},
        new TransitionParameters {type = TransitionType.OutAlpha, tweenFromStart = 1.0f, tweenFromEnd = 0.0f, tweenToStart = 1.0f, tweenToEnd = 1.0f}
    };

    /// <summary>
    /// Rebuilds the registry and empties the stack. Each child with the Screen_ or Popup_ prefix
    /// needs a ScreenPanelBaseClass component, and no two may share a runtime type, because
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    public void Initialise()
    {
        Common.OutputAppendText("ScreenNavigator.cs::Initialise():Start");
        // make lookup
        _screenLookup = new Dictionary<Type, ScreenPanelBaseClass>();
        // look under each parent canvas...
        for (int i = 0; i < _canvases.Length; i++)
        {
            var screenCanvas = _canvases[i];
            // ...find object with ScreenPanelBaseClass script and add to lookup
            for (int j = 0; j < screenCanvas.transform.childCount; j++)
            {
                var child = screenCanvas.transform.GetChild(j);
                if (child.name.StartsWith("Screen_") || child.name.StartsWith("Popup_"))
                {
                    var panel = child.GetComponent<ScreenPanelBaseClass>();
                    _screenLookup.Add(panel.GetType(), panel);
                    // Deactivating does not run the base panel's one-time Initialise, so a panel
                    // stays uninitialised until it is first shown.
                    panel.SetActive(false, ScreenPanelBaseClass.Mode.None);
                }
            }
        }
        // Calling Initialise again drops the existing stack without hiding the panels on it.
        _screenStack = new List<ScreenPanelBaseClass>();

        if (OnInitialise != null)
        {
            OnInitialise();
        }
        Common.OutputAppendText("ScreenNavigator.cs::Initialise():End");
    }

    #endregion

    #region Accessors

    /// <summary>
    /// Returns the panel registered under exactly T, initialising first if needed. It throws when
    /// nothing is registered, for example when asked for a base class of a registered panel.
    /// </summary>
    public T GetScreen<T>() where T : ScreenPanelBaseClass
    {
        if (_screenLookup == null)
        {
            Initialise();
        }

        ScreenPanelBaseClass screen = null;
        if(!_screenLookup.TryGetValue(typeof(T), out screen))
        {
            throw(new Exception("GetScreen() Invalid Screen type: " + typeof(T).Name));
        }
        return((T)screen);
    }

    /// <summary>
    /// Non-generic form of GetScreen&lt;T&gt;, with the same lazy initialise and the same exception
    /// for an unknown type.
    /// </summary>
    public ScreenPanelBaseClass GetScreen(Type inScreenType)
    {
        if (_screenLookup == null)
        {
            Initialise();
        }

        ScreenPanelBaseClass screen = null;
        if (!_screenLookup.TryGetValue(inScreenType, out screen))
        {
            throw (new Exception("GetScreen() Invalid Screen type: " + inScreenType.Name));
        }
        return (screen);
    }

    /// <summary>
    /// Same lookup as GetScreen&lt;T&gt;, limited to popup types.
    /// </summary>
    public T GetPopup<T>() where T : PopupBaseClass
    {
        if (_screenLookup == null)
        {
            Initialise();
        }

        ScreenPanelBaseClass screen = null;
        if (!_screenLookup.TryGetValue(typeof(T), out screen))
        {
            throw (new Exception("GetPopup() Invalid Screen type: " + typeof (T).Name));
        }
        return ((T)screen);
    }

    /// <summary>
    /// The cast throws InvalidCastException if the type is registered but its panel is not a popup.
    /// </summary>
    public PopupBaseClass GetPopup(Type inScreenType)
    {
        if (_screenLookup == null)
        {
            Initialise();
        }

        ScreenPanelBaseClass screen = null;
        if (!_screenLookup.TryGetValue(inScreenType, out screen))
        {
            throw (new Exception("GetPopup() Invalid Screen type: " + inScreenType.Name));
        }
        return ((PopupBaseClass)screen);
    }

    /// <summary>
    /// Counts popups whose own GameObject is active (activeSelf), even if a parent is inactive.
    /// </summary>
    public int NumActivePopups
    {
        get
        {
            if (_screenLookup == null)
            {
                Initialise();
            }

            var result = 0;
            foreach (var screen in _screenLookup.Values)
            {
                var popup = screen as PopupBaseClass;
                if (popup != null && popup.gameObject.activeSelf)
                {
                    ++result;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Asks every active and enabled popup to run its own hide; the stack is not changed here.
    /// </summary>
    public void HideAllPopups()
    {
        if (_screenLookup == null)
        {
            Initialise();
        }

        foreach (var screen in _screenLookup.Values)
        {
            var popup = screen as PopupBaseClass;
            if (popup != null && popup.isActiveAndEnabled)
            {
                popup.StartHide();
            }
        }
    }

    /// <summary>
    /// Takes popups off the stack without animation. The popup on top is popped with an immediate
    /// transition, and any other goes through Remove. The loop iterates the lookup rather than the
    /// stack, so changing the stack does not disturb it.
    /// </summary>
    public void CloseAllPopupsImmediate()
    {
        if (_screenLookup == null)
        {
            Initialise();
        }

        foreach (var screen in _screenLookup.Values)
        {
            var popup = screen as PopupBaseClass;
            if (popup != null && popup.isActiveAndEnabled)
            {
                if (activeScreen == popup)
                {
                    Pop(popup, true);
                }
                else
                {
                    Remove(popup);
                }
            }
        }
    }

    /// <summary>
    /// Top of the stack, or null when the stack is empty or not yet created.
    /// </summary>
    public ScreenPanelBaseClass activeScreen
    {
        get
        {
            if (_screenStack == null || _screenStack.Count == 0)
            {
                return (null);
            }
            return (_screenStack[_screenStack.Count - 1]);
        }
    }

    /// <summary>
    /// Places a screen just below the active one so that a later pop reveals it, without activating
    /// it. Needs at least one screen on the stack: with an empty stack the index is -1 and
    /// List.Insert throws.
    /// </summary>
    public void InsertScreenUnderTopmost(ScreenPanelBaseClass inScreen)
    {
        _screenStack.Insert(_screenStack.Count - 1, inScreen);
    }

    /// <summary>
    /// True only when the screen directly beneath the active one has exactly this runtime type;
    /// false with fewer than two screens.
    /// </summary>
    public bool CheckPreviousScreenType(Type inType)
    {
        if (_screenStack.Count > 1)
        {
            return (_screenStack[_screenStack.Count - 2].GetType() == inType);
        }
        return (false);
    }

    #endregion

    #region Screen Navigation

    /// <summary>
    /// Resolves the type and resets the stack to that panel; throws for an unregistered type.
    /// </summary>
    public void ResetStackToScreen(Type inScreenType)
    {
        if (_screenLookup == null)
        {
            Initialise();
        }

        ScreenPanelBaseClass screen = null;
        if (!_screenLookup.TryGetValue(inScreenType, out screen))
        {
            throw (new Exception("ResetStackToScreen() Invalid Screen name"));
        }
        ResetStackToScreen(screen);
    }
	

	/// <summary>
	/// Finishes any running transition first, so its panels get their end state and callbacks
	/// before they are hidden. Every stacked panel is then deactivated with Mode.Remove, and the
	/// starting screen is pushed onto the empty stack, which shows it at once at Position 0.
	/// </summary>
	public void ResetStackToScreen(ScreenPanelBaseClass startingScreen)
    {
        Common.OutputAppendText("ScreenNavigator.cs::ResetStackToScreen():Start");
        CompleteTransition();
        // drop current stack
        // hide old screens
        foreach (var screen in _screenStack)
        {
            screen.SetActive(false, ScreenPanelBaseClass.Mode.Remove);
        }
        _screenStack.Clear();

        PushScreen(startingScreen, true);

        Common.OutputAppendText("ScreenNavigator.cs::ResetStackToScreen():End");
    }

    /// <summary>
    /// Unlike the accessors, this does not initialise lazily, so the lookup must already exist.
    /// </summary>
    public void PushImmediate(Type inScreenType)
    {
        ScreenPanelBaseClass screen = null;
        if (!_screenLookup.TryGetValue(inScreenType, out screen))
        {
            throw (new Exception("Push() Invalid Screen name" + inScreenType.Name));
        }
        PushScreen(screen, true);
    }

    /// <summary>
    /// Logs the screen type name to analytics, then pushes with an animated transition.
    /// </summary>
    public void Push(Type inScreenType)
    {
        FirebaseAnalyticsClass.LogScreen(inScreenType.Name);

        ScreenPanelBaseClass screen = null;
        if (!_screenLookup.TryGetValue(inScreenType, out screen))
        {
            throw (new Exception("Push() Invalid Screen name" + inScreenType.Name));
        }
        PushScreen(screen, false);
    }

    /// <summary>
    /// With an empty stack the screen is shown at rest straight away, with no transition and no
    /// callbacks. Otherwise the current top becomes the outgoing panel, and a non-immediate push
    /// completes later from Update.
    /// </summary>
    public void PushScreen(ScreenPanelBaseClass inScreen, bool isImmediate = false)
    {
        Common.OutputAppendText("ScreenNavigator.cs::Push():Start");

        if (_screenStack.Count == 0)
        {
            isImmediate = true;
            _screenStack.Add(inScreen);
            inScreen.Position = 0.0f;
            if (inScreen is PopupBaseClass)
            {
                var popup = (PopupBaseClass)inScreen;
                popup.alpha = 1.0f;
            }
            inScreen.SetActive(true, ScreenPanelBaseClass.Mode.Add);
            
        }
        else
        {
            // Must come before the Add: StartTransition may first complete a running transition,
            // whose hiding logic reads the stack below the top.
            StartTransition(_screenStack[_screenStack.Count - 1], inScreen, Direction.In, isImmediate);
            _screenStack.Add(inScreen);
            
            if (isImmediate)
            {
                CompleteTransition();
            }
        }

        Common.OutputAppendText("ScreenNavigator.cs::Push():End");
    }

    /// <summary>
    /// Animated by default. Returns false when nothing was removed: with fewer than two screens, or
    /// on a repeated back to the screen being returned to during a transition.
    /// </summary>
    public bool Pop(ScreenPanelBaseClass inScreen, bool isImmediate = false)
    {
        //only the top active screen is expected to acknowledge a 'back' event
        return (RemoveInternal(inScreen, isImmediate));
    }

    /// <summary>
    /// Always immediate; a top screen still goes through StartTransition but is completed at once.
    /// </summary>
    public bool Remove(ScreenPanelBaseClass inScreen)
    {
        return (RemoveInternal(inScreen, true));
    }

    /// <summary>
    /// Four cases. With fewer than two screens nothing changes and the result is false, so the
    /// bottom screen can never be removed. The top screen transitions out to the one below. The
    /// screen below the top is ignored while a transition runs. Any other screen is deactivated
    /// with Mode.Remove and dropped without animation. Example: popping C from [A, B, C] slides or
    /// fades to B and leaves [A, B].
    /// </summary>
    private bool RemoveInternal(ScreenPanelBaseClass inScreen, bool isImmediate = false)
    {
        Common.OutputAppendText("ScreenNavigator.cs::Pop():Start");

        bool result;
        
        if (_screenStack.Count < 2)
        {
            // no transition needed - one or zero screens
            result = false;
        }
        else if (inScreen == _screenStack[_screenStack.Count - 1]) // it is last
        {
            // StartTransition can complete a running transition and run its callbacks, which could
            // change the stack, so the top is checked again afterwards.
            StartTransition(_screenStack[_screenStack.Count - 1], _screenStack[_screenStack.Count - 2], Direction.Out, isImmediate);
            if (inScreen != _screenStack[_screenStack.Count - 1])
            {
                GameClass.HandleError("StartTransition has changed the stack. This should not happen");
            }
            // The removed panel stays active until CompleteTransition decides whether to hide it.
            _screenStack.Remove(inScreen);
            result = true;

            if (isImmediate)
            {
                CompleteTransition();
            }

            Common.OutputAppendText("ScreenNavigator.cs::Pop():End");
        }
        else if (_screenStack.Count >= 2 && inScreen == _screenStack[_screenStack.Count - 2] && IsInTransition)
        {
            // second 'back' pressed during transition - ignore
            result = false;
        }
        else
        {
            // somewhere in the middle of stack - gets removed immediately
            inScreen.SetActive(false, ScreenPanelBaseClass.Mode.Remove);
            // List.Remove returns false if the screen was not on the stack, even though it has
            // already been deactivated.
            result = _screenStack.Remove(inScreen);
        }
        return (result);
    }

    /// <summary>
    /// True when the screen directly under the active one is a ScreenPondClass or a subclass of it.
    /// </summary>
    public bool CanPopToPond
    {
        get
        {
            return _screenStack.Count >= 2 && (_screenStack[_screenStack.Count - 2]) is ScreenPondClass;
        }
    }

    /// <summary>
    /// Replaces the stack with the given types, first element at the bottom, with no transition and
    /// without activating or deactivating any panel. An unregistered type throws after the stack
    /// has been cleared and partly refilled.
    /// </summary>
    public void RewriteStack(params Type[] list)
    {
        if (_screenLookup == null)
        {
            Initialise();
        }

        _screenStack.Clear();
        for (int i = 0; i < list.Length; i++)
        {
            var screenType = list[i];
            ScreenPanelBaseClass screen = null;
            if (!_screenLookup.TryGetValue(screenType, out screen))
            {
                throw (new Exception("ResetStackToScreen() Invalid Screen type: " + screenType.Name));
            }
            if (screen != null)
            {
                _screenStack.Add(screen);
            }
        }
    }

    #endregion

    #region Transition

    /// <summary>
    /// Completes any transition still running, so only one is active at a time, then picks the
    /// type: a popup coming in fades in, a popup going out fades out, and anything else slides. A
    /// non-immediate transition blocks input for TransitionDuration and puts both panels at their
    /// start values. An immediate one skips that setup because the caller completes it at once.
    /// </summary>
    private void StartTransition(ScreenPanelBaseClass inFrom, ScreenPanelBaseClass inTo, Direction inDirection, bool inImmediate)
    {
        if(IsInTransition)
        {
            CompleteTransition();
        }

        if (!inImmediate)
        {
            GameController.Obj.DisableInput(TransitionDuration);
        }
        _transitionFromPanel = inFrom;
        _transitionToPanel = inTo;
        TransitionType type = TransitionType.None;
        if (inDirection == Direction.In && _transitionToPanel is PopupBaseClass)
        {
            type = TransitionType.InAlpha;
        }
        else if (inDirection == Direction.Out && _transitionFromPanel is PopupBaseClass)
        {
            type = TransitionType.OutAlpha;

        }
        else
        {
            type = inDirection == Direction.In ? TransitionType.InFromRight : TransitionType.OutToRight;
        }
        // The cast to int indexes the table, which relies on the enum order.
        _transition = transitions[(int)type];

        PopupBaseClass popupFrom = _transitionFromPanel as PopupBaseClass;
        PopupBaseClass popupTo = _transitionToPanel as PopupBaseClass;

        if (_transition.IsAlpha && !inImmediate)
        {
            // Fades keep both panels in place.
            _transitionFromPanel.Position = 0.0f;
            _transitionToPanel.Position = 0.0f;

            if (popupFrom != null && popupFrom.alpha != _transition.tweenFromStart)
            {
                popupFrom.alpha = _transition.tweenFromStart;
            }
            if (popupTo != null && popupTo.alpha != _transition.tweenToStart)
            {
                popupTo.alpha = _transition.tweenToStart;
            }
        }

        if (_transition.IsHorizontal && !inImmediate)
        {
            _transitionFromPanel.Position = _transition.tweenFromStart;
            _transitionToPanel.Position = _transition.tweenToStart;

            // A popup that takes part in a slide is drawn fully opaque.
            if (popupFrom != null && popupFrom.alpha != 1.0f)
            {
                popupFrom.alpha = 1.0f;
            }
            if (popupTo != null && popupTo.alpha != 1.0f)
            {
                popupTo.alpha = 1.0f;
            }
        }

        _elapsedTime = 0.0f;

        // Every type chosen here is either a push or a pop, so exactly one side gets a non-None
        // mode: Add for the incoming panel on a push, Remove for the outgoing one on a pop.
        ScreenPanelBaseClass.Mode popMode = _transition.IsPop ? ScreenPanelBaseClass.Mode.Remove : ScreenPanelBaseClass.Mode.None;
        ScreenPanelBaseClass.Mode pushMode = _transition.IsPush ? ScreenPanelBaseClass.Mode.Add : ScreenPanelBaseClass.Mode.None;
        // The outgoing panel is reactivated if it was hidden, so it stays visible while it slides
        // or fades away.
        if(!_transitionFromPanel.isActiveAndEnabled)
        {
            _transitionFromPanel.SetActive(true, popMode);
        }
        // The incoming panel is always activated; its first activation also runs its one-time
        // Initialise.
        _transitionToPanel.SetActive(true, pushMode);

        // Cleared so that a panel which assigns no hooks keeps none from the previous transition.
        _toTransitionUpdateCallback = null;
        _toTransitionCompleteCallback = null;
        _fromTransitionUpdateCallback = null;
        _fromTransitionCompleteCallback = null;

        // Each panel may store its hooks through the ref arguments; TweenTransition and
        // CompleteTransition call them.
        _transitionFromPanel.StartTransition(Direction.Out, popMode, ref _fromTransitionUpdateCallback, ref _fromTransitionCompleteCallback);
        _transitionToPanel.StartTransition(Direction.In, pushMode, ref _toTransitionUpdateCallback, ref _toTransitionCompleteCallback);
    }

    /// <summary>
    /// Advances the running transition by at most 0.05 s per frame, so a long frame cannot skip
    /// ahead and a tween always takes at least 8 frames. Example: at 60 fps each frame adds about
    /// 0.0167 s, giving t ≈ 0.042 after one frame and completion after about 24 frames.
    /// </summary>
    void Update()
    {
        if (_transition != null)
        {
            _elapsedTime += Mathf.Min(Time.deltaTime, 0.05f);
            var t = _elapsedTime / TransitionDuration;
            // At t >= 1 no tween frame runs; CompleteTransition applies the exact end values
            // instead.
            if (t < 1.0f)
            {
                TweenTransition(t);
            }
            else
            {
                CompleteTransition();
            }
        }
    }

    /// <summary>
    /// True from StartTransition until CompleteTransition clears _transition.
    /// </summary>
    public bool IsInTransition
    {
        get { return _transition != null; }        
    }

    /// <summary>
    /// Applies progress t. Fades use t squared, so alpha changes slowly at first; slides use
    /// smootherstep, 6t^5 - 15t^4 + 10t^3, which starts and ends with zero speed. Example for
    /// InFromRight at t = 0.25: t2 ≈ 0.104, so the incoming panel sits at Position ≈ 0.896 and the
    /// outgoing one at ≈ -0.104; at t = 0.5 both are exactly halfway.
    /// </summary>
    private void TweenTransition(float t)
    {
        if (_transition.IsAlpha)
        {
            var alphaEase = (t * t);
            var popupFrom = _transitionFromPanel as PopupBaseClass;
            var popupTo = _transitionToPanel as PopupBaseClass;
            if (popupFrom != null)
            {
                var fromAlpha = Mathf.Lerp(_transition.tweenFromStart, _transition.tweenFromEnd, alphaEase);
                if (popupFrom.alpha != fromAlpha)
                {
                    popupFrom.alpha = fromAlpha;
                }
            }
            if (popupTo != null)
            {
                var toAlpha = Mathf.Lerp(_transition.tweenToStart, _transition.tweenToEnd, alphaEase);
                if (popupTo.alpha != toAlpha)
                {
                    popupTo.alpha = toAlpha;
                }
            }
        }

        if (_transition.IsHorizontal)
        {
            float t2 = t*t*t*(t*(6.0f*t - 15.0f) + 10.0f);
            _transitionFromPanel.Position = Mathf.Lerp(_transition.tweenFromStart, _transition.tweenFromEnd, t2);
            _transitionToPanel.Position = Mathf.Lerp(_transition.tweenToStart, _transition.tweenToEnd, t2);
        }

        // Panel hooks run after this frame's positions and alpha have been set.
        if (_fromTransitionUpdateCallback != null)
        {
            _fromTransitionUpdateCallback(Direction.Out, t);
        }
        if (_toTransitionUpdateCallback != null)
        {
            _toTransitionUpdateCallback(Direction.In, t);
        }
    }

    /// <summary>
    /// Linear scan from the top down; true if the panel is anywhere on the stack.
    /// </summary>
    public bool IsInStack(ScreenPanelBaseClass inScreen)
    {
        for (int i = _screenStack.Count - 1; i >= 0; i--)
        {
            if (_screenStack[i] == inScreen)
            {
                return(true);
            }
        }
        return(false);
    }

    /// <summary>
    /// Does nothing when no transition runs, so StartTransition and ResetStackToScreen can call it
    /// freely. Otherwise it sets both panels to their end values, decides whether the outgoing
    /// panel is hidden, re-enables input, clears all transition state and only then runs the
    /// completion hooks.
    /// </summary>
    private void CompleteTransition()
    {
        if (_transition != null)
        {
            var popupFrom = _transitionFromPanel as PopupBaseClass;
            var popupTo = _transitionToPanel as PopupBaseClass;

            if (_transition.IsAlpha)
            {
                if (_transitionFromPanel != null && _transitionFromPanel.Position != 0.0f)
                {
                    _transitionFromPanel.Position = 0.0f;
                }
                if (_transitionToPanel != null && _transitionToPanel.Position != 0.0f)
                {
                    _transitionToPanel.Position = 0.0f;
                }

                if (popupFrom != null && popupFrom.alpha != _transition.tweenFromEnd)
                {
                    popupFrom.alpha = _transition.tweenFromEnd;
                }
                if (popupTo != null && popupTo.alpha != _transition.tweenToEnd)
                {
                    popupTo.alpha = _transition.tweenToEnd;
                }
            }
            if (_transition.IsHorizontal)
            {
                if (_transitionFromPanel != null)
                {
                    _transitionFromPanel.Position = _transition.tweenFromEnd;
                }
                if (_transitionToPanel != null)
                {
                    _transitionToPanel.Position = _transition.tweenToEnd;
                }
            }

            ScreenPanelBaseClass.Mode popMode = _transition.IsPop ? ScreenPanelBaseClass.Mode.Remove : ScreenPanelBaseClass.Mode.None;
            ScreenPanelBaseClass.Mode pushMode = _transition.IsPush ? ScreenPanelBaseClass.Mode.Add : ScreenPanelBaseClass.Mode.None;

            // An additive popup pushed on top leaves everything beneath it visible.
            if (_transition.IsPush && popupTo != null && popupTo.IsAdditive)
            {
                // 2 popups open. don't hide the first one
            }
            else if (_transition.IsPush && popupFrom != null && popupFrom.IsAdditive)
            {
                // can have multiple popups open. don't hide until screen is reached
                for (int i = _screenStack.Count - 2; i >= 0; i--)
                {
                    // Walks down from the panel just below the new top, hiding each additive
                    // popup, then hides the first non-additive panel and stops. Example: pushing
                    // Screen2 onto [Screen, PopupA, PopupB] with both popups additive hides
                    // PopupB, PopupA and Screen.
                    var popup = _screenStack[i] as PopupBaseClass;
                    if (popup != null && popup.IsAdditive)
                    {
                        popup.SetActive(false, ScreenPanelBaseClass.Mode.None);
                    }
                    else
                    {
                        _screenStack[i].SetActive(false, ScreenPanelBaseClass.Mode.None);
                        break;
                    }
                }
            }
            else if (_transition.IsPop && ((popupTo != null && popupTo.IsAdditive) || (popupFrom != null && popupFrom.IsAdditive)))
            {
                // multiple popups - could be swallowing the touch so need to fully remove
            }
            else
            {
                // Default case: the outgoing panel is hidden, with Mode.Remove after a pop and
                // Mode.None after a push.
                _transitionFromPanel.SetActive(false, popMode);
            }

            // Pairs with the DisableInput in StartTransition; it also runs after immediate
            // transitions, which did not disable input.
            GameController.Obj.EnableInput();

            // cache callbacks because there is no guarantee the callback functions below won't trigger another StartTransition() 
            // and overwrite the callbacks
            var fromCallback = _fromTransitionCompleteCallback;
            var toCallback = _toTransitionCompleteCallback;
            _fromTransitionUpdateCallback = null;
            _toTransitionUpdateCallback = null;
            _fromTransitionCompleteCallback = null;
            _toTransitionCompleteCallback = null;
            _transitionToPanel = null;
            _transitionFromPanel = null;
            // Clearing _transition before the hooks run means a hook that starts a new transition
            // does not have it completed at once.
            _transition = null;
            if (fromCallback != null)
            {
                // The outgoing panel's hook runs before the incoming panel's.
                fromCallback(Direction.Out, popMode);
            }
            if (toCallback != null)
            {
                toCallback(Direction.In, pushMode);
            }
        }
    }
    
    #endregion

    /// <summary>
    /// Shows a localised OK alert about the failed connection and passes inCallback on to it.
    /// </summary>
    public void ShowNoInternetReachabilityAlert(UnityAction inCallback = null)
    {
        var message = lib.locale.Loc.T("Cannot connect to game server. Please check your internet connection and retry.", "IDS_GAMESTART_CONNECT_SERVER");
        AlertManager.ShowAlertOk(message, lib.locale.Loc.T("Connection failed", "IDS_CONNECTION_FAILED"), AlertClass.Type.ALERT_INFO, inCallback);
    }

    #region Android Back Button Handling

    /// <summary>
    /// Handles the platform back button. When the top screen's object name contains MainMenu it
    /// asks whether to quit; otherwise the top screen handles it, which by default pops that
    /// screen.
    /// </summary>
    public void ProcessAndroidBackButtonPress()
    {
        if (_screenStack != null)
        {
            if (activeScreen.name.Contains("MainMenu"))
            {
                ShowQuitAlert();
            }
            else
            {
                activeScreen.BackButtonTriggeredHandler();
            }
        }
    }

    public void ShowQuitAlert()
    {
        AlertManager.ShowAlertYesNo(lib.locale.Loc.T("Do you want to exit Zen Koi 2?", "IDS_QUIT_GAME_MESSAGE", "Zen Koi 2"),
                                    lib.locale.Loc.T("Quit Game?", "IDS_QUIT_GAME_TITLE"), 
                                    AlertClass.Type.ALERT_WARNING, QuitGameAlertCloseHandler);
    }

    /// <summary>
    /// Handler given to the yes/no quit alert; quits the application.
    /// </summary>
    private void QuitGameAlertCloseHandler()
    {
        Application.Quit();
    }

    #endregion
}
