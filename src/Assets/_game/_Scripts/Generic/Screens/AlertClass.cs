/*
 * Initialise sets the text and buttons, using a localised title for the type when none is given;
 * SetWaiting then makes the alert a waiting one. A press or Close first removes the alert from
 * AlertManager and destroys its GameObject, then runs the callback, so a callback can open another
 * alert. Update uses unscaled time, so the message swap and the timeout keep running whatever
 * Time.timeScale is.
 */
using lib.locale;
using lib.utils;
using UnityEngine;
using UnityEngine.Events;

// An alert on the alert canvas: a title, a message and its buttons. A button press (or the close
// button) takes the alert away, then runs that button's callback. The waiting-for-server alert has
// no buttons; it may alternate between two messages and run a callback when its time runs out.
public class AlertClass : MonoBehaviour
{
	public enum Type
	{
		ALERT_INFO,
		ALERT_WARNING,
		ALERT_ERROR,
		ALERT_STOP,
		ALERT_SUCCESS
	}

	private const float ALTERNATE_MESSAGE_SECONDS = 0.5f;

	private ButtonSpecifier[] _buttons;
	private UnityAction _closeCallback;
	private string _alternateMessage;
	private float _alternateSeconds;
	private BasicCallback _timeoutCallback;
	private float _timeoutSeconds;

	public string Title { get; private set; }
	public string Message { get; private set; }
	public Type AlertType { get; private set; }
	public bool HasCloseButton { get; private set; }
	public ButtonSpecifier[] Buttons { get { return _buttons; } }

	public void Initialise( string inMessage, string inTitle, Type inType, ButtonSpecifier[] inButtons, UnityAction inCloseCallback, bool inHasCloseButton )
	{
		Message = inMessage;
		Title = inTitle ?? DefaultTitle( inType );
		AlertType = inType;
		// An empty array instead of null lets code index or loop over Buttons without checking.
		_buttons = inButtons ?? new ButtonSpecifier[0];
		_closeCallback = inCloseCallback;
		HasCloseButton = inHasCloseButton;
	}

	public void SetWaiting( string inMessage, string inAlternateMessage, BasicCallback inTimeoutCallback, float inTimeoutSeconds )
	{
		Message = inMessage;
		_alternateMessage = inAlternateMessage;
		_alternateSeconds = ALTERNATE_MESSAGE_SECONDS;
		_timeoutCallback = inTimeoutCallback;
		_timeoutSeconds = inTimeoutSeconds;
	}

	public void PressButton( int inIndex )
	{
		// Read before Destroy so the callback still runs after the alert has gone.
		UnityAction callback = _buttons[inIndex].Callback;
		Destroy();
		if( callback != null )
			callback();
	}

	public void PressButton( string inLabel )
	{
		PressButton( System.Array.FindIndex( _buttons, b => b.Label == inLabel ) );
	}

	public void Close()
	{
		Destroy();
		if( _closeCallback != null )
			_closeCallback();
	}

	/// <summary>
	/// This parameterless Destroy sits beside Unity's; Destroy(gameObject) below still resolves to
	/// UnityEngine.Object.Destroy.
	/// </summary>
	public void Destroy()
	{
		AlertManager.Remove( this );
		Destroy( gameObject );
	}

	private void Update()
	{
		if( _alternateMessage != null )
		{
			_alternateSeconds -= Time.unscaledDeltaTime;
			if( _alternateSeconds <= 0f )
			{
				// Adds the interval instead of resetting it, so a long frame's overshoot carries
				// over and the 0.5 s rhythm holds.
				_alternateSeconds += ALTERNATE_MESSAGE_SECONDS;
				string shown = Message;
				Message = _alternateMessage;
				_alternateMessage = shown;
			}
		}
		// A timeout of zero or less, the field's default, means the alert never times out.
		if( _timeoutSeconds > 0f )
		{
			_timeoutSeconds -= Time.unscaledDeltaTime;
			if( _timeoutSeconds <= 0f )
			{
				// The waiting alert is hidden through AlertManager before the timeout callback
				// runs.
				AlertManager.HideWaitingForServerAlert();
				if( _timeoutCallback != null )
					_timeoutCallback();
			}
		}
	}

	private void OnDestroy()
	{
		// Also covers a GameObject destroyed by other means, such as a scene change, which never
		// goes through Destroy().
		AlertManager.Remove( this );
	}

	private static string DefaultTitle( Type inType )
	{
		switch( inType )
		{
		case Type.ALERT_WARNING:	return Loc.T( "Warning", "IDS_ALERT_WARNING" );
		case Type.ALERT_ERROR:		return Loc.T( "Error", "IDS_ALERT_ERROR" );
		case Type.ALERT_STOP:		return Loc.T( "Stop", "IDS_ALERT_STOP" );
		case Type.ALERT_SUCCESS:	return Loc.T( "Success", "IDS_ALERT_SUCCESS" );
		default:					return Loc.T( "Information", "IDS_ALERT_INFO" );
		}
	}
}
