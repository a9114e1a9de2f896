using System;
using System.Collections.Generic;
using lib.locale;
using lib.utils;
using UnityEngine;
using UnityEngine.Events;

// Shows alerts on the alert canvas (the loading screen's while it is up, then the game's) and keeps
// the ones showing, oldest first. At most one waiting-for-server alert shows at a time.
public static class AlertManager
{
	private const float WAITING_FOR_SERVER_TIMEOUT_SECONDS = 10f;

	private static readonly List<AlertClass> _alerts = new List<AlertClass>();
	private static AlertClass _waitingForServerAlert;

	// Fired when an alert that the player must answer (one with buttons) shows.
	public static event EventHandler OnAlertWithButtonShown;

	public static List<AlertClass> Alerts { get { return _alerts; } }

	public static bool IsWaitingForServer { get { return _waitingForServerAlert != null; } }

	public static AlertClass ShowAlert( string inMessage, string inTitle, AlertClass.Type inType, ButtonSpecifier[] inButtons,
		UnityAction inCloseCallback = null, bool inHasCloseButton = true )
	{
		AlertClass alert = MakeAlert();
		alert.Initialise( inMessage, inTitle, inType, inButtons, inCloseCallback, inHasCloseButton );
		if( alert.Buttons.Length > 0 && OnAlertWithButtonShown != null )
			OnAlertWithButtonShown( alert, EventArgs.Empty );
		return alert;
	}

	public static AlertClass ShowAlertOk( string inMessage, string inTitle = null, AlertClass.Type inType = AlertClass.Type.ALERT_INFO,
		UnityAction inOkCallback = null, UnityAction inCloseCallback = null, bool inHasCloseButton = true )
	{
		return ShowAlert( inMessage, inTitle, inType, new ButtonSpecifier[] { new ButtonSpecifier( Loc.T( "Ok", "IDS_OK" ), inOkCallback ) },
			inCloseCallback, inHasCloseButton );
	}

	public static AlertClass ShowAlertYesNo( string inMessage, string inTitle, AlertClass.Type inType, UnityAction inYesCallback,
		UnityAction inNoCallback = null, UnityAction inCloseCallback = null, bool inHasCloseButton = true )
	{
		return ShowAlert( inMessage, inTitle, inType, new ButtonSpecifier[] {
				new ButtonSpecifier( Loc.T( "No", "IDS_NO" ), inNoCallback, true ),
				new ButtonSpecifier( Loc.T( "Yes", "IDS_YES" ), inYesCallback ) },
			inCloseCallback, inHasCloseButton );
	}

	public static AlertClass ShowAlertOkCancel( string inMessage, string inTitle, AlertClass.Type inType, UnityAction inOkCallback,
		UnityAction inCancelCallback = null, UnityAction inCloseCallback = null, bool inHasCloseButton = true )
	{
		return ShowAlert( inMessage, inTitle, inType, new ButtonSpecifier[] {
				new ButtonSpecifier( Loc.T( "Cancel", "IDS_CANCEL" ), inCancelCallback, true ),
				new ButtonSpecifier( Loc.T( "Ok", "IDS_OK" ), inOkCallback ) },
			inCloseCallback, inHasCloseButton );
	}

	// A null message shows the default one; when inTimeoutSeconds pass first, the alert hides and inTimeoutCallback runs.
	public static void ShowWaitingForServerAlert( string inMessage, BasicCallback inTimeoutCallback = null, float inTimeoutSeconds = WAITING_FOR_SERVER_TIMEOUT_SECONDS )
	{
		ShowWaiting( inMessage, null, inTimeoutCallback, inTimeoutSeconds );
	}

	// Shows the two messages in turn until it is hidden.
	public static void ShowWaitingForServerAlternatingMessageAlert( string inMessage, string inAlternateMessage )
	{
		ShowWaiting( inMessage, inAlternateMessage, null, 0f );
	}

	public static void HideWaitingForServerAlert()
	{
		if( _waitingForServerAlert != null )
			_waitingForServerAlert.Destroy();
	}

	public static void Remove( AlertClass inAlert )
	{
		_alerts.Remove( inAlert );
		if( _waitingForServerAlert == inAlert )
			_waitingForServerAlert = null;
	}

	private static void ShowWaiting( string inMessage, string inAlternateMessage, BasicCallback inTimeoutCallback, float inTimeoutSeconds )
	{
		if( _waitingForServerAlert == null )
		{
			_waitingForServerAlert = MakeAlert();
			_waitingForServerAlert.Initialise( null, string.Empty, AlertClass.Type.ALERT_INFO, null, null, false );
		}
		_waitingForServerAlert.SetWaiting( inMessage ?? Loc.T( "Please wait...", "IDS_WFS_PLEASE_WAIT" ), inAlternateMessage, inTimeoutCallback, inTimeoutSeconds );
	}

	private static AlertClass MakeAlert()
	{
		Canvas canvas = ScreenLoadingClass.Obj != null ? ScreenLoadingClass.Obj.LoadingScreenCanvas
			: ( GameController.Obj != null ? GameController.Obj.AlertCanvas : null );
		GameObject obj = new GameObject( "Alert" );
		if( canvas != null )
			obj.transform.SetParent( canvas.transform, false );
		AlertClass alert = obj.AddComponent<AlertClass>();
		_alerts.Add( alert );
		return alert;
	}
}
