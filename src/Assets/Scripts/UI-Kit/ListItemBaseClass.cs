/*
 * Acts as the base for list rows. It holds the row's data, fades the row in and out through a
 * CanvasGroup alpha tween, and redraws through RunTimeReset. The first non-null value set on Data
 * initialises the row, and each new value then calls RunTimeReset, which subclasses override to
 * draw their data.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemBaseClass : EasyMonoBehaviour 
{
    #region DATA MEMBERS
    
    [SerializeField] protected RewardsPanelClass _rewardsPanel;

    protected const float FADEDELAY = 0.2f;
       
    protected ListItemDataBaseClass _data;    
    protected Button _button;
    private Tween _alphaTween;
    private bool _hasInit = false;

    #endregion DATA MEMBERS

    #region FUNCTIONALITY_FUNCTIONS
	
	public virtual void Initialise ()
    {
        // The alpha property and the fades rely on a CanvasGroup, so one is added if missing.
        CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
	
        if (canvasGroup == null)
	    {
            gameObject.AddComponent<CanvasGroup>();
	    }
	
        alpha = 0;
	
        _button = GetComponent<Button>();
	
        if (_button != null)
        {
            // Removing before adding stops repeated Initialise calls from registering the click
            // handler twice.
            _button.onClick.RemoveListener(GameController.Obj.GenericButtonClickHandler);
		    _button.onClick.AddListener(GameController.Obj.GenericButtonClickHandler);
        }
		
		_hasInit = true;
    }
	
	public virtual void RunTimeReset()
	{		
	}

	#endregion FUNCTIONALITY_FUNCTIONS

    #region GET_SET_FUNCTIONS
	
    public ListItemDataBaseClass Data
    {
        get { return _data; }
        set
        {
			// Reassigning the same object does not redraw, so after changing data in place call
			// RunTimeReset directly.
			if (value == _data)
			{
				return;
			}
			
            _data = value;
			
			// Setting null clears the reference without redrawing, so the row keeps its old
			// visuals.
			if (_data != null)
			{
				if (!_hasInit)
				{
					Initialise();
				}
				
				RunTimeReset();
			}
        }
    }

    public Button.ButtonClickedEvent ButtonEvent
    {
        get { return _button.onClick; }
    }

    #endregion GET_SET_FUNCTIONS
    #region PUBLIC_FUNCTIONALITY

    public virtual void FadeIn ()
    {
        FadeTo(1.0f);
        GetComponent<CanvasGroup>().interactable = true;
    }

    public virtual void FadeOut ()
    {
        FadeTo(0);
        GetComponent<CanvasGroup>().interactable = false;
    }

    public virtual void StopFading ()
    {
        if (_alphaTween != null)
        {
            _alphaTween.Deactivate();
        }
    }

    /// <summary>
    /// Reuses one tween per row, re-armed with the 0.2 second linear duration before each fade.
    /// </summary>
    protected void FadeTo (float inValue)
    {
        if (_alphaTween == null)
        {
            _alphaTween = new Tween(this, FADEDELAY, lib.utils.Common.Transitions.LINEAR, true);
        }
        else
        {
            _alphaTween.RunTimeReset(this, FADEDELAY, lib.utils.Common.Transitions.LINEAR);
        }

        _alphaTween.fadeTo(inValue);
        _alphaTween.Activate();
    }

    /// <summary>
    /// A disabled row ends fully transparent and non-interactive, so it must be faded in again when
    /// shown.
    /// </summary>
    protected virtual void OnDisable()
    {
        StopFading ();
        alpha = 0;
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        
        if (canvasGroup != null)
        {
            canvasGroup.interactable = false;
        }
    }

    public override float alpha
    {
        get
        {
            return base.alpha;
        }

        set
        {
            base.alpha = value;
        }
    }

    #endregion PUBLIC_FUNCTIONALITY
}
