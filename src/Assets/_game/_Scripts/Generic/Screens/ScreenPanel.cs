/*
 * Base for every panel the navigator registers. The first activation through SetActive runs
 * Initialise once, which wires the back button, sets up the currency and points boxes, writes
 * _headerTitle into the header and fires OnInitialise. The back handler pops the panel through the
 * navigator, StartTransition lets subclasses hand the navigator transition hooks, and Position
 * gives the horizontal offset in panel widths that the navigator animates.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using lib.utils;

public class ScreenPanelBaseClass : MonoBehaviour
{
    public enum Mode
    {
        None,       // not doing anything with the stack
        Add,        // adding to the stack
        Remove      // removing from the stack
    }
    
    /// <summary>
    /// Fired once, at the end of the first Initialise.
    /// </summary>
    public delegate void OnScreenInitialise(ScreenPanelBaseClass inScreen);
    public OnScreenInitialise OnInitialise;
    
    //
    [SerializeField]
    protected Text _headerProperties;
    
    [SerializeField]
    protected RipplingButtonClass _backButton;

    [SerializeField]
    protected HeaderDragonPointsClass _dragonPointsBox;

    [SerializeField]
    protected HeaderCurrencyBaseClass _currencyBox;
    //
    protected bool _hasInit = false;
    /// <summary>
    /// Subclasses set this before calling base.Initialise, which copies it into the header text.
    /// </summary>
    protected string _headerTitle = string.Empty;
    //
    private RectTransform _rectTransform;

    /// <summary>
    /// The object is activated before Initialise runs, so the one-time setup happens on an active
    /// object; deactivation never initialises.
    /// </summary>
    public virtual void SetActive(bool inActive, Mode inMode)
    {
        Common.OutputAppendText("ScreenPanelBaseClass.cs::SetActive(" + inActive + "):Start");

        gameObject.SetActive(inActive);

        if (inActive && !_hasInit)
        {
            Initialise();
        }

        Common.OutputAppendText("ScreenPanelBaseClass.cs::SetActive(" + inActive + "):End");
    }

    #region Base behaviors

    /// <summary>
    /// Overrides must call this base version, because it sets _hasInit; without it the setup would
    /// repeat on every activation.
    /// </summary>
    protected virtual void Initialise()
    {
        Common.OutputAppendText("ScreenPanelBaseClass.cs::Initialise:Start");
        _rectTransform = gameObject.GetComponent<RectTransform>();

        if (_backButton != null)
        {
            // The back action fires when the button's ripple ends, while onClick also calls the
            // shared click handler.
            _backButton.RippleEndEvent = BackButtonTriggeredHandler;
            _backButton.IsSquare = true; 
            _backButton.onClick.AddListener(GameController.Obj.GenericButtonClickHandler);
        }

        if (_currencyBox != null)
        {
            _currencyBox.Initialise();
        }

        if (_dragonPointsBox != null)
        {
            _dragonPointsBox.Initialise();
        }

        if (_headerProperties != null)
        {
            _headerProperties.text = _headerTitle;
        }

        if (OnInitialise != null)
        {
            OnInitialise(this);
        }
        _hasInit = true;
        Common.OutputAppendText("ScreenPanelBaseClass.cs::Initialise:End");
    }

    public HeaderCurrencyBaseClass CurrencyBox
    {
        get { return _currencyBox;  }
    }

    /// <summary>
    /// Default back behaviour is an animated pop, which does nothing when this panel is the only
    /// screen on the stack.
    /// </summary>
    public virtual void BackButtonTriggeredHandler()
    {
        GameController.Obj.screenNavigator.Pop(this);        
    }

    /// <summary>
    /// Returns no hooks by default; overrides may assign update and completion callbacks for the
    /// navigator to call.
    /// </summary>
    public virtual void StartTransition(ScreenNavigator.Direction direction, Mode inMode, ref ScreenNavigator.OnTransitionUpdate _updateCallback, ref ScreenNavigator.OnTransitionComplete _completeCallback)
    {
        _updateCallback = null;
        _completeCallback = null;
    }

    /// <summary>
    /// Horizontal offset as a fraction of the panel's width: 0 is at rest, -1 is one width to the
    /// left. Example: width 800 and x = -400 give -0.5.
    /// </summary>
    public float Position
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = gameObject.GetComponent<RectTransform>();
            }

            return (_rectTransform.anchoredPosition3D.x / _rectTransform.rect.width);
        }

        set
        {
            if (_rectTransform == null)
            {
                _rectTransform = gameObject.GetComponent<RectTransform>();                
            }

            // Setting also resets the y and z of anchoredPosition3D to 0.
            _rectTransform.anchoredPosition3D = Vector3.right * value * _rectTransform.rect.width;
        }
    }

    #endregion

}
