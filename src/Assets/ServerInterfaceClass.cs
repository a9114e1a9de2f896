/*
 * Builds form requests for the game's PHP server scripts, sends them through URLLoader, and turns
 * the text replies into events and queue progress. Each public request method fills a URLVariables
 * set and passes it to CommonServerRequest, which either posts it at once or puts it in
 * _outgoingMessageQueue. Queued messages go out one at a time: the head is stamped with the
 * queue's sequence id, held until a second after the last reply, then posted by FrameUpdate or
 * ForceFlushNextMessage. Replies reach Common_CompleteHandler_call through _callbackLookup, and
 * only a matching reply removes the head and frees the next. GetGameStartData must come first,
 * since it creates the Hash sent by later requests and other queued messages wait for it or for
 * the pond.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using lib.utils;

/// <summary>
/// One instance owns the outgoing queue and the awaiting and offline flags that gate it; the only
/// static state is the cached root URL and app URL.
/// </summary>
public class ServerInterfaceClass
{
	// Constants
	private const bool LOSSY_NETWORK = false; // When true simulates a lossy network by discarding 50% of outgoing messages

	/// <summary>
	/// Caches the ZENKOI_ROOT_URL environment value; while the variable is unset it stays null and
	/// RootURL reads the environment again on every call.
	/// </summary>
	private static string _rootUrl = null;
	
	// Used by parameters and return types to specify a value is not initialised
	public enum Communications
	{
		Invalid,
		Off,
		On,
		/// <summary>
		/// Refreshing is what ConnectionState reports while a queued message awaits its reply, and
		/// it takes precedence over Off.
		/// </summary>
		Refreshing
	}
	
	/// <summary>
	/// Signature of the per-script response events; FireServerResponseEvent passes the parsed reply
	/// inside ServerResponseEventArgs.
	/// </summary>
	public delegate void ServerResponseEventHandler( object sender, ServerResponseEventArgs e );

	// Events
	public event EventHandler ChangeEvent;
	/// <summary>
	/// These seven events are raised only from FireServerResponseEvent, after a reply whose result
	/// starts with ok and is neither ok_databaseOffline nor ok_outdatedClient.
	/// </summary>
	public event ServerResponseEventHandler ServerResponseUpdateServerFriendsData;
	public event ServerResponseEventHandler ServerResponseGetServerFriendsData;
	public event ServerResponseEventHandler ServerResponseResetAccount;
	public event ServerResponseEventHandler ServerResponseSendSupportMessage;
	public event ServerResponseEventHandler ServerResponseGetSupportHistory;
	public event ServerResponseEventHandler ServerResponseSaveZenPond;
	public event ServerResponseEventHandler ServerResponseGetFriendsPond;

	public static string GetAppId()
	{
		return ("YOUR_FACEBOOK_APP_ID");
	}

	/// <summary>
	/// Always eVersionLive here; the constructor copies it into _serverVersion, and every debug
	/// output guarded by ServerVersion != eVersionLive depends on it.
	/// </summary>
	public static int GetServerVersion()
	{
		return (eVersionLive);
	}

	// Fields
	private string _lastMessageSent = string.Empty;
	/// <summary>
	/// These four slots keep the last two requests sent and the last two replies received;
	/// ReportErrorRequest posts them, each cut to 10240 characters, so a report shows the traffic
	/// that led up to it.
	/// </summary>
	private string _previousMessageSent = string.Empty;
	private string _lastMessageReceived = string.Empty;
	private string _previousMessageReceived = string.Empty;
	/// <summary>
	/// Set by Initialise and cleared in OnServerUpTestHandler after its single call, so the
	/// caller's handler runs at most once per Initialise.
	/// </summary>
	private URLLoader.CallbackDelegate _serverUpTestListener;
	private URLLoader _serverUpTestLoader;
	/// <summary>
	/// Maps a core event name to its success handler; SendServerRequest attaches one only when the
	/// name is a key here, so requests with a null or unlisted event name never have their replies
	/// parsed.
	/// </summary>
	private Dictionary<string, EventHandler> _callbackLookup;
	// Possible versions
	public const int eVersionLive = 1;
	public const int eVersionTest = 2;
	public const int eVersionCode = 3;
	public const int eVersionDev = 4;
	public const int eVersionDev2 = 5;
	public const int eVersionLocalHost = 6;
	private int _serverVersion = eVersionLive; // _serverVersion needs to match GameController.Version in non-testing mode
	
	// This read-only value gets set when GetGameStartData is first requested.  It is sent
	//  with every Php script so that the server can verify that we are talking with the right client.
	private string _hash = string.Empty;
	
	/// <summary>
	/// _playerPlatformUid and _playerPlatform are set by SetPlayerInfo and sent as var1 and var2 in
	/// every request; they are null until that call.
	/// </summary>
	private string _playerPlatformUid;
	private string _playerPlatform;
	
	/// <summary>
	/// Starts true, so until a first reply arrives CommonServerRequest treats the server as offline
	/// and only tries the queue head.
	/// </summary>
	private bool _serverIsOffline = true;
	
	protected HandleErrorDelegate HandleErrorFunction;
	
	/// <summary>
	/// Called with a text and a flag value, and only when ServerVersion is not eVersionLive.
	/// </summary>
	protected OutputAppendTextDelegate OutputDebugFunction;
	
	/// <summary>
	/// Created once in the constructor; it holds the queued messages in order and the current
	/// sequence id.
	/// </summary>
	private readonly ServerMessageQueueClass _outgoingMessageQueue;

	/// <summary>
	/// True from the moment the head becomes _activeQueuedServerMessage until a matching reply, an
	/// offline state or a queue reset; while true, SendFirstQueuedMessage prepares nothing.
	/// </summary>
	private bool _awaitingQueuedMessageResponse;

	/// <summary>
	/// float.MaxValue means no post is pending; SendFirstQueuedMessage sets a real time, and
	/// FrameUpdate or ForceFlushNextMessage puts it back.
	/// </summary>
	private float _nextMessageSendTime = float.MaxValue;
	/// <summary>
	/// Handle of the pending 8-second retry; while it is non-null a second retry is not started.
	/// </summary>
	private IEnumerator _retrySendFirstMessageCoroutine;
	/// <summary>
	/// Unscaled time of the last change of AwaitingQueuedMessageResponse to false; it starts at 0.
	/// </summary>
	private float _lastServerResponseRecievedTime;
	
	/// <summary>
	/// Head message prepared by SendFirstQueuedMessage but not yet posted; it returns to null once
	/// FrameUpdate or ForceFlushNextMessage posts it.
	/// </summary>
	private QueuedServerMessageClass _activeQueuedServerMessage;

// Properties
	public int ServerVersion { get { return _serverVersion; } }

	/// <summary>
	/// Returns only the scheme with its colon; callers append the // and the host.
	/// </summary>
	public static string Protocol {
		get {
			return ( "https:" );
		} // Http is an insecure protocol. It was blocked for use on Facebook after Jan 2012.
	}
	
	/// <summary>
	/// Resolution order: a ZENKOI_ROOT_URL of "offline" gives null, which skips the server test in
	/// Initialise and makes RootCDN_URL null. Any other set value is returned as given, and without
	/// one the built-in https address ending in ZK2/ is used. Script names are appended directly,
	/// so an override needs its own trailing slash: a root ending in ZK2/ plus GetGameStartData
	/// gives …/ZK2/GetGameStartData.php.
	/// </summary>
	public static string RootURL {
		get {
			if( _rootUrl == null )
				_rootUrl = Environment.GetEnvironmentVariable( "ZENKOI_ROOT_URL" ); // the host's setting: points the client at another server
			if( _rootUrl == "offline" )
				return null;
			
			if ( _rootUrl != null ) 
				return _rootUrl;
			
			String versionSuffix = "ZK2/";
			return ( Protocol + "//game-server.example/" + versionSuffix );
		}
	}
	
	/// <summary>
	/// Scans the whole queue, not only the head: it is true when any queued message reports
	/// Priority, which CommonServerRequest sets through isPriorityMessage_ for Guaranteed delivery.
	/// </summary>
	public bool WaitingForGuaranteedMessageResponse {
		get {
			for( int i = (_outgoingMessageQueue.Messages.Count - 1); i >= 0; --i ) {
				QueuedServerMessageClass qsm = _outgoingMessageQueue.Messages[i];
				if( qsm.Priority ) {
					return ( true ); // this message must be delivered before the server message queue is reset
				}
			}
			return ( false );
		}
	}
	
	/// <summary>
	/// Null whenever RootURL is null, so callers must check before building CDN paths.
	/// </summary>
	public static string RootCDN_URL {
		get {
			return ( RootURL != null ? RootURL + "CDN/" : null );
		}
	}
	
	/// <summary>
	/// When not null, Fb_appURL returns this as it stands.
	/// </summary>
	private static string _fb_appURL = null;

	//used by sharing code
	public string FullDomain {
		// Chooses a host from DeviceDetailsClass.Obj.ClientLocation: one group of location ids
		// gets the local address, a second group gets the studio site, and any other id, 0
		// included, gets null.
		get {
			uint locationId = DeviceDetailsClass.Obj.ClientLocation;
			if( locationId == 1u || locationId == 3u || locationId == 7u )
				return ( "127.0.0.1:8080" );
			else if( locationId == 2u
				|| locationId == 5u
				|| locationId == 6u 
				|| locationId == 4u
				|| locationId == 8u
				|| locationId == 9u
			)
				return ( "studio-site.example" );
			else {
				return ( null );
			}
		}
	}
	
	//used for fb:wall_post
	public string Fb_appURL {
		// A cached _fb_appURL wins; otherwise location 1 gets a local ServerCode path and every
		// other location gets an app URL built from Protocol and Fb_appNamespace.
		get {
			if( _fb_appURL != null )
				return ( _fb_appURL );
			
			uint locationId = DeviceDetailsClass.Obj.ClientLocation;
			if( locationId == 1u )
				return ( Protocol + "//127.0.0.1:8080/ServerCode/" );
			else 
				return ( Protocol + "//apps.facebook.com/" + Fb_appNamespace + "/" );
		}
	}

	public string Fb_appNamespace {
		get {
			return( "zen-koi" );
		}
	}
	
	/// <summary>
	/// Empty until GetGameStartData first runs, so requests built before then send an empty var3.
	/// </summary>
	public string Hash {
		get {
			return ( _hash );
		}
	}
	
	/// <summary>
	/// Setter only: the value is ignored and ChangeEvent is raised on every assignment, so
	/// listeners can re-read ConnectionState.
	/// </summary>
	public bool InternetReachableNow {
		set {
			if( ChangeEvent != null ) {
				ChangeEvent( this, new EventArgs() );
			}
		}
	}
	
	public bool ServerIsOffline {
		get {
			return ( _serverIsOffline );
		}
		// ChangeEvent fires only on a real change, but setting true always clears
		// AwaitingQueuedMessageResponse, even when already offline, so a lost request stops
		// blocking the queue and its head can be sent again.
		set {
			if( value != _serverIsOffline ) {
				_serverIsOffline = value;
				if( ChangeEvent != null ) {
					ChangeEvent( this, new EventArgs() );
				}
			}
			if( _serverIsOffline ) {
				AwaitingQueuedMessageResponse = false;
			}
		}
	}
	
	public bool AwaitingQueuedMessageResponse {
		get {
			return ( _awaitingQueuedMessageResponse );
		}
		// Acts only on a real change. Going to false stamps _lastServerResponseRecievedTime, which
		// holds the next post back by a second; going to true starts an 8-second retry unless one
		// is already scheduled.
		private set {
			if( AwaitingQueuedMessageResponse != value ) {
				if( value == false ) {
					_lastServerResponseRecievedTime = Time.unscaledTime;
				}
				_awaitingQueuedMessageResponse = value;
				if( ChangeEvent != null ) {
					ChangeEvent( this,new EventArgs() );
				}

				if ( _awaitingQueuedMessageResponse && ( _retrySendFirstMessageCoroutine == null ) ) {
					_retrySendFirstMessageCoroutine = CoroutineUtility.DelayCall( 8f,  RetrySendFirstQueuedMessage );
				}
			}
		}
	}

	/// <summary>
	/// Polls the queue. While a reply is still awaited, SendFirstQueuedMessage returns false, so
	/// this reschedules itself every 8 seconds. Once the flag has been cleared, for example by
	/// ErrorHandler marking the server offline, it prepares the head again, and the setter then
	/// schedules a fresh retry.
	/// </summary>
	void RetrySendFirstQueuedMessage()
	{
		// Cleared first so that both the setter and the check below are free to schedule a new
		// retry.
		_retrySendFirstMessageCoroutine = null;
		
		if ( _outgoingMessageQueue.IsEmpty ) {
			return;
		}
		
		bool sent = SendFirstQueuedMessage();
	
		// We need to call SendFirstQueuedMessage again if we were awaiting a queued message response and 8sec passed
		if (!sent && _awaitingQueuedMessageResponse && ( _retrySendFirstMessageCoroutine == null ) ) {
			_retrySendFirstMessageCoroutine = CoroutineUtility.DelayCall( 8f,  RetrySendFirstQueuedMessage );
		}
	}
	
	
	/// <summary>
	/// Must run every frame, because this is what posts a message prepared by
	/// SendFirstQueuedMessage once unscaled time passes _nextMessageSendTime. For example, a last
	/// reply at 12.3 s gives a post on the first frame after 13.3 s. Queued posts allow a single
	/// load attempt.
	/// </summary>
	public void FrameUpdate()
	{
		if (_activeQueuedServerMessage != null && (Time.unscaledTime > _nextMessageSendTime))
		{
			// Reset before posting so the same message cannot be posted on the next frame as well.
			_nextMessageSendTime = float.MaxValue;
			SendServerRequest(_activeQueuedServerMessage.ScriptVars, _activeQueuedServerMessage.CorePhpName, _activeQueuedServerMessage.CoreEventName, inMaxFailedAttempts:1, inRootUrl:_activeQueuedServerMessage.RootUrl);
			_activeQueuedServerMessage = null;
		}
	}
	
	/// <summary>
	/// Skips the one-second wait: it prepares the head if nothing is active, then posts whatever is
	/// active at once. If nothing is active and SendFirstQueuedMessage declines, nothing is posted.
	/// </summary>
	public void ForceFlushNextMessage()
	{
		if (_outgoingMessageQueue == null)
			return;
		
		if (_activeQueuedServerMessage == null)
		{
			SendFirstQueuedMessage();
		}
		if (_activeQueuedServerMessage != null)
		{
			_nextMessageSendTime = float.MaxValue;
			SendServerRequest(_activeQueuedServerMessage.ScriptVars, _activeQueuedServerMessage.CorePhpName, _activeQueuedServerMessage.CoreEventName, inMaxFailedAttempts:1, inRootUrl:_activeQueuedServerMessage.RootUrl);
			_activeQueuedServerMessage = null;
		}
	}
	
	/// <summary>
	/// Only prepares the head, and returns true after marking it active and awaited; the post
	/// happens later in FrameUpdate or ForceFlushNextMessage. It returns false with no change when
	/// a reply is awaited, the queue is empty, or the head is not GetGameStartData and the pond
	/// does not exist yet. Missing data or a wrong sequence id also returns false and leaves the
	/// head queued.
	/// </summary>
	public bool SendFirstQueuedMessage()
	{
		if ( AwaitingQueuedMessageResponse == false ) {
			QueuedServerMessageClass qsm = _outgoingMessageQueue.FirstQueuedMessage;
			if( qsm != null ) {
				// wait for GetGameStartData to complete before sending other queued messages
				if( ( qsm.CorePhpName == "GetGameStartData" ) || GameClass.Obj.IsPondCreated ) {
					if( qsm.ScriptVars == null ) {
						GameClass.HandleError( "SendFirstQueuedMessage:  queuedServerMessage.ScriptVars == null!" );
						return ( false );
					}
					else {
						if( ServerIsOffline ) {
							// Marks a request prepared while offline with an empty offline field.
							qsm.ScriptVars.AddField( "offline", "" );
						}
						
						if( ServerVersion != eVersionLive ) {
							Common.OutputAppendText( "ServerInterfaceClass: Sending message at head of queue " + qsm.CorePhpName + " data: " + qsm.ScriptVars.ToString(), 0x00400000u );
						}
						
						// Stamps the current queue id; the reply must echo this seq, or carry
						// seqReset under the head's event name, before Common_CompleteHandler_call
						// accepts it as the head's answer.
						qsm.ScriptVars.seq = _outgoingMessageQueue.SequenceId;
						if( qsm.CorePhpName == null ) {
							GameClass.HandleError( "SendFirstQueuedMessage:  CorePhpName == null!" );
							return ( false );
						}
						else if( ( qsm.ScriptVars.checkSeq != qsm.ScriptVars.seq ) ) {
							GameClass.HandleError( "SendFirstQueuedMessage:  Wrong sequenceId: " + qsm.ScriptVars.seq + ", should be: " + qsm.ScriptVars.checkSeq );
							return ( false );
						}
						else {
							_activeQueuedServerMessage = qsm;
							// The earliest post time counts from the last reply, not from now:
							// after a long idle gap the next FrameUpdate posts at once, and right
							// after a reply it waits one second (0.01 s when LOSSY_NETWORK is
							// true).
							_nextMessageSendTime = _lastServerResponseRecievedTime + (ServerInterfaceClass.LOSSY_NETWORK ? 0.01f : 1.0f);
							// Set after the message is made active, so the 8-second retry is
							// started with a message in flight.
							AwaitingQueuedMessageResponse = true;
							if( ServerVersion != eVersionLive ) {
								Common.OutputAppendText( "SendFirstQueuedMessage() returning true. _awaitingQueuedMessageResponse = " + AwaitingQueuedMessageResponse, 0x00400000u );
							}
							return ( true );
						}
					}
				}
			}
		}
		return ( false );
	}
	
	/// <summary>
	/// Event name of the queue head, or null when the queue is empty; used to accept a seqReset
	/// reply as the head's answer.
	/// </summary>
	private string FirstQueuedMessageEventName {
		get {
			QueuedServerMessageClass qsm = _outgoingMessageQueue.FirstQueuedMessage;
			return ( qsm != null ? qsm.CoreEventName : null );
		}
	}
	
	public int QueuedMessagesCount {
		get {
			return ( _outgoingMessageQueue.QueuedMessagesCount );
		}
	}
	
	/// <summary>
	/// Drops every queued message and clears the awaiting flag, which also stamps the reply time.
	/// </summary>
	public void ResetServerMessageQueue()
	{
		if( ServerVersion != eVersionLive ) {
			Common.OutputAppendText( "ServerInterfaceClass.ResetServerMessageQueue", 0x00400000u );
		}
		_outgoingMessageQueue.ResetMessageQueue();
		AwaitingQueuedMessageResponse = false;
	}
	
	/// <summary>
	/// Matches on CoreEventName; for this request the event name and the script name are both
	/// GetGameStartData.
	/// </summary>
	public bool DoesServerMessageQueueContainGetGameStartData()
	{
		bool doesContain = false;
		if( _outgoingMessageQueue != null ) {
			for( int i = _outgoingMessageQueue.Messages.Count - 1; i >= 0; --i ) {
				QueuedServerMessageClass qsm = _outgoingMessageQueue.Messages[i];
				if( qsm.CoreEventName == "GetGameStartData" ) {
					doesContain = true;
					break;
				}
			}
		}
		return ( doesContain );
	}
	
	/// <summary>
	/// Checks run in order: an awaited queued reply reports Refreshing even when the internet or
	/// the server is down; next, no internet or an offline server gives Off; otherwise On.
	/// </summary>
	public Communications ConnectionState {
		get {
			if ( AwaitingQueuedMessageResponse ) {
				return ( Communications.Refreshing );
			}
			else if( GameClass.Obj.InternetReachable == false ) {
				return ( Communications.Off );
			}
			else if( _serverIsOffline ) {
				return ( Communications.Off );
			}
			else {
				return ( Communications.On );
			}
		}
	}	

	
	/// <summary>
	/// Every script except ReportError is recorded into the sent and received slots.
	/// </summary>
	private bool MessageNeedsToBeLogged( string inPhpName )
	{
		switch( inPhpName ) {
		case "ReportError":
			return ( false ); // ReportError attempts to log the players most recent attempted communication, not the communication used to send this error
		
		default:
			return ( true );
		}
	}
	
	/// <summary>
	/// Guaranteed queues any script and marks it as priority; Normal queues only the scripts listed
	/// in MessageNeedsToBeQueued.
	/// </summary>
	public enum DeliveryType
	{
		Normal,
		Guaranteed
	}
	
	/// <summary>
	/// These scripts always go through the ordered queue, whatever DeliveryType is passed.
	/// </summary>
	private bool MessageNeedsToBeQueued( string inPhpName )
	{
		switch( inPhpName ) {
		case "CommunicationsTick":
		case "GetGameStartData":
		case "ProcessInAppPurchase":
		case "SendGiftRequest":
		case "VerifyVungleAdViewed":
		case "GetGamesMatchingSocialIDs":
		case "RestoreGameOverExistingID":
			return ( true );
		
		default:
			return ( false );
		}
	}

	
	// Methods
	public ServerInterfaceClass( 
		HandleErrorDelegate inHandleErrorFunction,
		OutputAppendTextDelegate inOutputDebugFunction
	) {
		HandleErrorFunction = inHandleErrorFunction;
		OutputDebugFunction = inOutputDebugFunction;
		
		// Each event name is added once, and Dictionary.Add throws on a duplicate. A new script
		// needs exactly one entry here and a matching _CompleteHandler.
		_callbackLookup = new Dictionary<string, EventHandler>();
		_callbackLookup.Add("GetGameStartData", GetGameStartData_CompleteHandler);
		_callbackLookup.Add("SendGiftRequest", SendGiftRequest_CompleteHandler);
		_callbackLookup.Add( "CommunicationsTick", CommunicationsTick_CompleteHandler );
		_callbackLookup.Add( "ProcessInAppPurchase", ProcessInAppPurchase_CompleteHandler );
		_callbackLookup.Add( "GetGamesMatchingSocialIDs", GetGamesMatchingSocialIDs_CompleteHandler );
		_callbackLookup.Add("UpdateServerFriendsData", UpdateServerFriendsData_CompleteHandler );
		_callbackLookup.Add("GetServerFriendsData", GetServerFriendsData_CompleteHandler);
		_callbackLookup.Add( "ResetAccount", ResetAccount_CompleteHandler );
		_callbackLookup.Add( "RestoreGameOverExistingID", RestoreGameOverExistingID_CompleteHandler );
		_callbackLookup.Add( "SendSupportMessage", SendSupportMessage_CompleteHandler );
		_callbackLookup.Add( "GetSupportHistory", GetSupportHistory_CompleteHandler );
		_callbackLookup.Add( "SaveZenPond", SaveZenPond_CompleteHandler );
		_callbackLookup.Add( "GetFriendsPond", GetFriendsPond_CompleteHandler );
	
		_serverVersion = GetServerVersion();
		
		_outgoingMessageQueue = new ServerMessageQueueClass();
	
		// Already false, so the setter does nothing here: no ChangeEvent, no time stamp and no
		// retry.
		AwaitingQueuedMessageResponse = false;
	}
	
	/// <summary>
	/// Tests the server once by loading VersionLookup.json from the CDN, with 3 attempts and a
	/// 15-second timeout. Success and failure both go to OnServerUpTestHandler, which passes the
	/// loader on. With no root URL the handler is called at once with null; with a null handler no
	/// test is made.
	/// </summary>
	public void Initialise( URLLoader.CallbackDelegate serverConnectResponseHandler )
	{
		if( RootURL != null ) {
			_serverUpTestListener = serverConnectResponseHandler;
			
			if( _serverUpTestListener != null ) {
				_serverUpTestLoader = URLLoader.Make();
				_serverUpTestLoader.LoadSucceededEvent += OnServerUpTestHandler;
				_serverUpTestLoader.LoadFailedEvent    += OnServerUpTestHandler;
				// It would be nice to load something lightweight here, but we don't seem to have a simple text
				// file in either of the servers root folders.  We can load this version file as ascii and then
				// simple check that it isn't empty.  This will not work if someone switches to a clean server
				// that would normally return an error though.
				_serverUpTestLoader.Load( RootCDN_URL + "cache/VersionLookup.json", 3, 0.0f, 15.0f, null, true );
			}
		}
		else {
			if( serverConnectResponseHandler != null )
				serverConnectResponseHandler( null );
		}
	}

	/// <summary>
	/// Creates the session hash once: 16 bytes from the cryptographic generator are written as hex
	/// without dashes in lower case (bytes 0A FF give 0aff). The resulting 32-character string is
	/// reused by all later requests.
	/// </summary>
	public QueuedServerMessageClass GetGameStartData()
	{
		if( string.IsNullOrEmpty( _hash ) ) {
			byte[] randomBytes = new byte[16];
			System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes( randomBytes );
			_hash = BitConverter.ToString( randomBytes ).Replace( "-", "" ).ToLowerInvariant();
		}
		
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", PlatformInterfaceClass.DeviceString + " ^ " + lib.locale.Loc.Language );
		scriptVars.AddField( "clientVersion", GameController.Version );
		// Local offset from UTC in seconds as text, e.g. 3600 one hour east of UTC. The two clock
		// reads are separate, so the value can carry a small fraction.
		scriptVars.AddField("var5", ((System.DateTime.Now-System.DateTime.UtcNow).TotalSeconds).ToString());

		// Always queued, since GetGameStartData is in MessageNeedsToBeQueued, and it is the one
		// message SendFirstQueuedMessage will prepare before the pond exists.
		return ( CommonServerRequest( scriptVars, "GetGameStartData", "GetGameStartData" ) );
	}
	
// CommunicationsTick inDeliveryType can be Guaranteed except when game is being shut down or when SaveGame is called (which is a shutdown substitute)
	public QueuedServerMessageClass CommunicationsTick( string inTickData, DeliveryType inDeliveryType, bool inDebug = false )
	{
		// Normal delivery still queues this, since CommunicationsTick is in
		// MessageNeedsToBeQueued; Guaranteed also marks it as priority.
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", inTickData );
		scriptVars.AddField( "var5", "live" );
		scriptVars.AddField( "clientVersion", GameController.Version );
		// The empty debug-session field is added only when inDebug is set.
		if( inDebug ) { scriptVars.AddField( "XDEBUG_SESSION_START", "" ); }

		return ( CommonServerRequest( scriptVars, "CommunicationsTick", "CommunicationsTick", inDeliveryType ) );
	}

	/// <summary>
	/// Sent with Guaranteed delivery, so it is queued and flagged as priority.
	/// </summary>
	public QueuedServerMessageClass ProcessInAppPurchase( string inPurchaseType, string inTransactionData )
	{
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", inPurchaseType );
		scriptVars.AddField( "var5", inTransactionData );
		scriptVars.AddField("clientVersion", GameController.Version);
		return ( CommonServerRequest( scriptVars, "ProcessInAppPurchase", "ProcessInAppPurchase", DeliveryType.Guaranteed ) );
	}
	
	/// <summary>
	/// Add and remove post to the same UpdateServerFriendsData script, with var6 naming the action.
	/// Add fills var5 with the friend's social id and leaves var4 empty; remove fills var4 with a
	/// uid and leaves var5 empty.
	/// </summary>
	public QueuedServerMessageClass UpdateServerFriendsDataAdd( string inFriendsFacebookId )
	{
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", "" );
		scriptVars.AddField( "var5", inFriendsFacebookId );
		scriptVars.AddField( "var6", "add" );
		scriptVars.AddField("clientVersion", GameController.Version);		
				
		return ( CommonServerRequest( scriptVars, "UpdateServerFriendsData", "UpdateServerFriendsData" ) );
	}
	
	public QueuedServerMessageClass UpdateServerFriendsDataRemove( string inFriendsUid )
	{
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", inFriendsUid );
		scriptVars.AddField( "var5", "" );
		scriptVars.AddField( "var6", "remove" );
		scriptVars.AddField("clientVersion", GameController.Version);		
				
		return ( CommonServerRequest( scriptVars, "UpdateServerFriendsData", "UpdateServerFriendsData" ) );
	}
	
	/// <summary>
	/// inFid is sent as decimal text in var5; the request is queued as a priority message.
	/// </summary>
	public QueuedServerMessageClass SendGiftRequest( string inFriendsFbid, uint inFid )
	{
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", inFriendsFbid );
		scriptVars.AddField( "var5", inFid.ToString() );
		scriptVars.AddField("clientVersion", GameController.Version);		
				
		return ( CommonServerRequest( scriptVars, "SendGiftRequest", "SendGiftRequest", DeliveryType.Guaranteed ) );
	}

	/// <summary>
	/// Not queued, so while online it is posted at once with up to 3 attempts, and its reply only
	/// raises ServerResponseGetServerFriendsData.
	/// </summary>
	public QueuedServerMessageClass GetServerFriendsData()
	{
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField("clientVersion", GameController.Version);		
		return ( CommonServerRequest( scriptVars, "GetServerFriendsData", "GetServerFriendsData" ) );
	}
	
	/// <summary>
	/// Passes a null event name, so no success handler is attached and the reply is never parsed;
	/// only a failed load has an effect, marking the server offline. var5 takes the story id and
	/// var6 the post id, the reverse of the parameter order.
	/// </summary>
	public QueuedServerMessageClass RegisterFeedsIveSent(string inPostId, string inStoryId) {
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", "register" );
		scriptVars.AddField( "var5", inStoryId );
		scriptVars.AddField( "var6", inPostId );
		
		return( CommonServerRequest(scriptVars, "RegisterFeeds", inCoreEventName:null) );
	}
	
	/// <summary>
	/// Sends var4 as 1 or 0; like RegisterFeedsIveSent, it has no event name and no clientVersion
	/// field.
	/// </summary>
	public QueuedServerMessageClass UpdateUserPermissions(bool inGranted) {
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", (inGranted)?"1":"0" );
		
		return( CommonServerRequest(scriptVars, "UpdateUserPermissions", inCoreEventName:null) );		
	}
	
	/// <summary>
	/// Not queued; the reply raises ServerResponseResetAccount.
	/// </summary>
	public QueuedServerMessageClass ResetAccount()
	{
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", "###" );

		return ( CommonServerRequest( scriptVars, "ResetAccount", "ResetAccount" ) );
	}
	
	/// <summary>
	/// Queued and guaranteed. Apart from GetGameStartData, its reply is the only one allowed to
	/// carry seqReset, which restarts the queue sequence.
	/// </summary>
	public QueuedServerMessageClass RestoreGameOverExistingID(string inUid)
	{
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", inUid);
		
		return ( CommonServerRequest( scriptVars, "RestoreGameOverExistingID", "RestoreGameOverExistingID", DeliveryType.Guaranteed ) );
	}
	
	/// <summary>
	/// Sends only the three identity fields. No public event exists for this name, so the result
	/// reaches the caller only through the returned queued message.
	/// </summary>
	public QueuedServerMessageClass GetGamesMatchingSocialIDs()
	{
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		return ( CommonServerRequest( scriptVars, "GetGamesMatchingSocialIDs", "GetGamesMatchingSocialIDs", DeliveryType.Guaranteed ) );
	}

	/// <summary>
	/// Email and message are Base64-encoded with translateCRLF_ set before they go into the form.
	/// </summary>
	public QueuedServerMessageClass SendSupportMessage( string inEmail, string inMessage ) {
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", Base64.encode( inEmail, translateCRLF_:true ) );
		scriptVars.AddField( "var5", Base64.encode( inMessage, translateCRLF_:true ) );
		scriptVars.AddField("clientVersion", GameController.Version);
		
		return ( CommonServerRequest( scriptVars, "SendSupportMessage", "SendSupportMessage" ) );
	}
	
	/// <summary>
	/// No clientVersion field is sent for this script.
	/// </summary>
	public QueuedServerMessageClass GetSupportHistory() {
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );

		return ( CommonServerRequest( scriptVars, "GetSupportHistory", "GetSupportHistory" ) );
	}

	/// <summary>
	/// inBase64encodedString is posted unchanged, and inDataVersion goes as decimal text in var4.
	/// </summary>
	public QueuedServerMessageClass SaveZenPond (int inDataVersion, string inBase64encodedString) {
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", inDataVersion.ToString() );
		scriptVars.AddField( "var5", inBase64encodedString);
		scriptVars.AddField("clientVersion", GameController.Version);
		return ( CommonServerRequest( scriptVars, "SaveZenPond", "SaveZenPond" ) );
	}

	/// <summary>
	/// Not queued; the reply raises ServerResponseGetFriendsPond.
	/// </summary>
	public QueuedServerMessageClass GetFriendsPond(string inFriendUid) {
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", inFriendUid);
		scriptVars.AddField("clientVersion", GameController.Version);
		return ( CommonServerRequest( scriptVars, "GetFriendsPond", "GetFriendsPond" ) );
	}

	/// <summary>
	/// Common.SafeSubstring cuts the error text to 4000 characters and each logged message to
	/// 10240. ReportError is never recorded itself, so var6 to var8 and var11 describe the traffic
	/// before the report. It has no event name and is not queued, so while the server is offline
	/// nothing is sent and null is returned.
	/// </summary>
	public QueuedServerMessageClass ReportErrorRequest( string inName, string inErrorText, string inLastScreenshotName, bool inSilent )
	{
		URLVariables scriptVars = new URLVariables( null );
		scriptVars.AddField( "var1", _playerPlatformUid );
		scriptVars.AddField( "var2", _playerPlatform );
		scriptVars.AddField( "var3", Hash );
		scriptVars.AddField( "var4", inName );
		scriptVars.AddField( "var5", "v=2.0.5, " + Common.SafeSubstring( inErrorText, 0, 4000 ) );
		scriptVars.AddField( "var6", Common.SafeSubstring( _lastMessageSent, 0, 10240 ) );
		scriptVars.AddField( "var7", Common.SafeSubstring( _previousMessageSent, 0, 10240 ) );
		scriptVars.AddField( "var8", Common.SafeSubstring( _lastMessageReceived, 0, 10240 ) );
		scriptVars.AddField( "var9", inLastScreenshotName );
		scriptVars.AddField( "var10", ( inSilent ? "silent" : "" ) );
		scriptVars.AddField( "var11", Common.SafeSubstring( _previousMessageReceived, 0, 10240 ) );

		return ( CommonServerRequest( scriptVars, "ReportError", inCoreEventName:null ) );
	}
	
	/// <summary>
	/// Returns the queued message so callers can wait on its reply, or null for a direct send.
	/// While offline only the queue head is tried, so an unqueued request made then is never
	/// posted, and ReportError does not even touch the queue. Online, a queued request goes through
	/// SendFirstQueuedMessage, which prepares nothing while an earlier reply is pending; an
	/// unqueued one is posted at once with up to 3 load attempts.
	/// </summary>
	private QueuedServerMessageClass CommonServerRequest( URLVariables inScriptVars, string inCorePhpName, string inCoreEventName, DeliveryType inDeliveryType = DeliveryType.Normal, string inRootUrl = null  )
	{
		QueuedServerMessageClass qsm = null;
		if( ServerVersion != eVersionLive ) {
			OutputDebugFunction( "CommonServerRequest: " + inCorePhpName + ".php?" + inScriptVars.ToString(), 0x00400000u );
		}

		bool queued = false;
		bool bGuaranteedMessage = ( inDeliveryType == DeliveryType.Guaranteed );
		
		if( MessageNeedsToBeQueued( inCorePhpName ) || bGuaranteedMessage ) {
			queued = true;
			
			QueuedServerMessageClass message = new QueuedServerMessageClass(
				inScriptVars,
				inCorePhpName,
				inCoreEventName,
			    null,
				inRootUrl_:inRootUrl,
				isPriorityMessage_:bGuaranteedMessage
			);
			_outgoingMessageQueue.QueueMessage( message );
			qsm = message;
		}
		
		// Now send the http communication either via _outgoingMessageQueue or now directly
		if( ServerIsOffline ) {
			// sending a queued message will reset _serverIsOffline to false if it succeeds
			if( inCorePhpName != "ReportError" ) {
				SendFirstQueuedMessage();
			}
		}
		else if( queued ) {
			SendFirstQueuedMessage();
		}
		else {
			if( inCorePhpName == null ) {
				GameClass.HandleError( "CommonServerRequest:  inCorePhpName == null!" );
			}
			else {
				SendServerRequest( inScriptVars, inCorePhpName, inCoreEventName, inMaxFailedAttempts:3, inRootUrl:inRootUrl );
			}
		}
		
		return ( qsm );
	}
	
	/// <summary>
	/// Builds the URL as root plus script name plus .php and posts the form. A failed load always
	/// runs ErrorHandler, marking the server offline; a success runs a _callbackLookup handler only
	/// when the event name is known.
	/// </summary>
	private void SendServerRequest( URLVariables inScriptVars, string inCorePhpName, string inCoreEventName, int inMaxFailedAttempts, string inRootUrl = null  )
	{
		if( ServerVersion != eVersionLive ) {
			Common.OutputAppendText( ( ServerIsOffline ? "Try calling" : "Calling" ) + " Php file: " + inCorePhpName + ".php data: " + inScriptVars.ToString(), 0x10400000u );
		}

		if( inRootUrl == null )
			inRootUrl = RootURL;
		URLLoader loader = URLLoader.Make();
		loader.LoadFailedEvent += ErrorHandler;
		EventHandler completeHandler;
		if( inCoreEventName != null && _callbackLookup.TryGetValue( inCoreEventName, out completeHandler ) ) {
			loader.LoadSucceededEvent += completeHandler;
		}
		// Each load gets a 30-second timeout.
		float timeoutPeriod = 30f;
		loader.Load( inRootUrl + inCorePhpName + ".php", inMaxFailedAttempts, 0f, timeoutPeriod, inScriptVars.wwwForm, false );
		
		// The record is written after Load starts, and the older record moves to
		// _previousMessageSent.
		if( MessageNeedsToBeLogged( inCorePhpName ) ) {
			_previousMessageSent = _lastMessageSent;
			_lastMessageSent = ( inRootUrl != null ? inRootUrl : string.Empty ) + inCorePhpName + ".php?" + inScriptVars.ToString();
		}
	}
	
	/// <summary>
	/// In release mode any exception from reply handling, such as uint.Parse failing on a seqReset
	/// value, is caught and reported through GameClass.HandleError; otherwise it propagates to the
	/// caller.
	/// </summary>
	private void Common_CompleteHandler( string inEventName, URLLoader inEvent )
	{
		if( DeviceDetailsClass.Obj.InReleaseMode ) {
			try {
				Common_CompleteHandler_call( inEventName, inEvent );
			}
			catch( System.Exception e ) {
				GameClass.HandleError( "[catch Common_CompleteHandler] Error " + e.GetType() + ", stacktrace:" + e.StackTrace + ", " + e.Message );
			}
		}
		else {
			Common_CompleteHandler_call( inEventName, inEvent );
		}
	}
	
	/// <summary>
	/// Any reply, whatever its content, first marks the server online. Parsing starts at the first
	/// result=. The reply is then rejected on a misplaced seqReset, a seq other than the queue's
	/// current id, or a result not starting with ok. Only an ok reply that matches the queue head
	/// removes the head and prepares the next send.
	/// </summary>
	private void Common_CompleteHandler_call( string inEventName, URLLoader loader )
	{
		if( ServerIsOffline ) {
			ServerIsOffline = false;
		}
		
		// Debug code - record this communication
		string tempPreviousMessageReceived = string.Empty;
		// Shifts the received slots before the reply is known to be valid; each rejection path
		// below undoes the shift using tempPreviousMessageReceived.
		if( MessageNeedsToBeLogged( inEventName ) ) {
			tempPreviousMessageReceived = _previousMessageReceived;
			_previousMessageReceived = _lastMessageReceived;
			_lastMessageReceived = loader.www.text;
		}
		
		string dataText = loader.www.text;
		int dataStart = dataText.IndexOf( "result=" );
		if( dataStart < 0 ) {
			// Puts the slots back: if previous was P and last was L before this reply, last
			// returns to L and previous to P; when P was empty, the rejected text stays in the
			// last slot.
			if( tempPreviousMessageReceived != string.Empty ) {
				_lastMessageReceived = _previousMessageReceived;
			}
			_previousMessageReceived = tempPreviousMessageReceived;
			GameClass.HandleError( "ServerInterfaceClass.Common_CompleteHandler_call Error: result= is missing! " + WWW.UnEscapeURL(dataText) );
		}
		else {
			// Text before result= is ignored.
			URLVariables r = new URLVariables( dataText.Substring( dataStart ) );
			string resultString = r.getSingleValue( "result", exceptionIfMissing_:true );
			// seqReset is accepted only on a GetGameStartData or RestoreGameOverExistingID reply
			// while such a message heads the queue, and it sets the queue id to the given value
			// (seqReset=5 makes 5 the current id). Any other case drops the reply with an error.
			// An accepted reply is matched to the head later through isExpectedAlternative, since
			// its seq need not equal the stamp.
			if( r.data.ContainsKey( "seqReset" ) ) {
				if( inEventName == "GetGameStartData" || inEventName == "RestoreGameOverExistingID") {
					if( _outgoingMessageQueue.IsEmpty ) {
						GameClass.HandleError( "ServerInterfaceClass::Common_CompleteHandler_call() seqReset included response, but the _outgoingMessageQueue IsEmpty: "  + r.ToString(), true );
						return;
					}
					else if( _outgoingMessageQueue.FirstQueuedMessage.CoreEventName != "GetGameStartData" && _outgoingMessageQueue.FirstQueuedMessage.CoreEventName != "RestoreGameOverExistingID" ) {
						GameClass.HandleError( "ServerInterfaceClass::Common_CompleteHandler_call() seqReset included response, but FirstQueuedMessage.CoreEventName != GetGameStartData: "  + r.ToString(), true );
						return;
					}
					_outgoingMessageQueue.ResetSequenceId( uint.Parse( r.getSingleValue( "seqReset", exceptionIfMissing_:true ) ) );
				}
				else {
					GameClass.HandleError( "ServerInterfaceClass::Common_CompleteHandler_call() seqReset included in a non-GetGameStartData and non-RestoreGameOverExistingID response: "  + r.ToString(), true );
					return;
				}
			}
			else if (r.seq != null) {
				// A reply that carries seq must equal the current queue id; a reply without seq
				// skips this check.
				if( r.seq != _outgoingMessageQueue.SequenceId || r.seq == null ) {
					if( tempPreviousMessageReceived != string.Empty ) {
						_lastMessageReceived = _previousMessageReceived;
					}
					_previousMessageReceived = tempPreviousMessageReceived;
					GameClass.HandleError( "ServerInterfaceClass::Common_CompleteHandler_call() ResponseSequence(" + r.seq + ") != _outgoingMessageQueue.SequenceId(" + _outgoingMessageQueue.SequenceId.ToString() + ")" + r.ToString() );
					return;
				}
			}
			
			// Clears the awaiting flag and hands control to GameClass.ServerResettingClient
			// without removing the head.
			if( resultString == "serverResettingClient" ) {
				AwaitingQueuedMessageResponse = false;
				GameClass.ServerResettingClient();
			}
			else if( ! resultString.StartsWith( "ok" ) ) {
				if( tempPreviousMessageReceived != string.Empty ) {
					_lastMessageReceived = _previousMessageReceived;
				}
				_previousMessageReceived = tempPreviousMessageReceived;
				GameClass.HandleError( "ServerInterfaceClass.Common_CompleteHandler_call Error: result is NOT ok " + WWW.UnEscapeURL(r.ToString()) );
			}
			else {
				Common.OutputAppendText( "ServerInterfaceClass.Common_CompleteHandler_call Received " + dataText, 0x10400000u );
				// ok_databaseOffline marks the server offline, which clears the awaiting flag and
				// leaves the head queued to be sent again; ok_outdatedClient only shows the update
				// prompt. Neither removes the head or fires an event.
				if( resultString == "ok_databaseOffline" ) {
					ServerIsOffline = true;
				}
				else if( resultString == "ok_outdatedClient" ) {
					GameClass.Obj.ShowClientNeedsToBeUpdated();
				}
				else {
					// We may not be sending this response to the request we're expecting
					if( inEventName != null ) {
						// The public event fires first, for queued and direct replies alike; names
						// without a case in FireServerResponseEvent do nothing here.
						FireServerResponseEvent( inEventName, r );
					}
					
					// Check for both possibilities
					bool isExpectedAlternative = r.data.ContainsKey( "seqReset" ) && inEventName == FirstQueuedMessageEventName;
					bool isExpectedResponse = _outgoingMessageQueue.FirstQueuedMessage != null && ( r.seq != null && r.seq == _outgoingMessageQueue.FirstQueuedMessage.ScriptVars.seq );
					
					// The head is removed only while a reply is awaited and this reply matches it,
					// so a stray or late reply cannot drop a message. Clearing the flag stamps the
					// reply time, so the next head, prepared right away, is posted about a second
					// later by FrameUpdate.
					if( AwaitingQueuedMessageResponse ) {
						if( isExpectedAlternative || isExpectedResponse ) {
							AwaitingQueuedMessageResponse = false;
							_outgoingMessageQueue.FirstQueuedMessage.FireServerResponse( r );
							_outgoingMessageQueue.RemoveFirstQueuedMessage();
							SendFirstQueuedMessage();
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Each handler only adds its fixed event name. That name must match the key in
	/// _callbackLookup, and a case in FireServerResponseEvent, for a public event to fire.
	/// </summary>
	private void GetGameStartData_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "GetGameStartData", (URLLoader)o );
	}
	
	private void UpdateServerFriendsData_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "UpdateServerFriendsData", (URLLoader)o );
	}
	
	private void SendGiftRequest_CompleteHandler( object o, EventArgs e ) {
		Common_CompleteHandler( "SendGiftRequest", (URLLoader)o );
	}
	
	private void GetServerFriendsData_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "GetServerFriendsData", (URLLoader)o );
	}
	
	private void CommunicationsTick_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "CommunicationsTick", (URLLoader)o );
	}
	
	private void ProcessInAppPurchase_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "ProcessInAppPurchase", (URLLoader)o );
	}
	
	private void ResetAccount_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "ResetAccount", (URLLoader)o );
	}
	
	private void RestoreGameOverExistingID_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "RestoreGameOverExistingID", (URLLoader)o );
	}
	
	private void GetGamesMatchingSocialIDs_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "GetGamesMatchingSocialIDs", (URLLoader)o );
	}
	
	private void SendSupportMessage_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "SendSupportMessage", (URLLoader)o );
	}
	
	private void GetSupportHistory_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "GetSupportHistory", (URLLoader)o );
	}

	private void SaveZenPond_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "SaveZenPond", (URLLoader)o );
	}
	
	private void GetFriendsPond_CompleteHandler( object o, EventArgs e )
	{
		Common_CompleteHandler( "GetFriendsPond", (URLLoader)o );
	}
	

	/// <summary>
	/// Logs the loader on non-live versions only and changes no state.
	/// </summary>
	private void OpenHandler( object o, EventArgs e )
	{
		URLLoader loader = (URLLoader)o;
		if( ServerVersion != eVersionLive ) {
			OutputDebugFunction( "OpenHandler: " + loader, 0x00000800u );
		}
	}
	
	/// <summary>
	/// Every failed load, queued or not, marks the server offline. That clears the awaiting flag,
	/// so a lost queued request is prepared again, with an offline field, by the next retry or send
	/// call.
	/// </summary>
	private void ErrorHandler( object o, EventArgs e )
	{
		URLLoader loader = (URLLoader)o;
		if( ServerVersion != eVersionLive ) {
			OutputDebugFunction( "ErrorHandler: " + loader, 0x00000800u );
		}
		ServerIsOffline = true;
	}
	
	/// <summary>
	/// Runs for either outcome of the server test: it passes the loader to the stored handler once,
	/// then unhooks both events and drops the loader, so a second call finds no listener and does
	/// nothing.
	/// </summary>
	private void OnServerUpTestHandler( object o, EventArgs e )
	{
		if( _serverUpTestListener != null ) {
			_serverUpTestListener( (URLLoader)o );
			_serverUpTestListener = null;
			_serverUpTestLoader.LoadSucceededEvent -= OnServerUpTestHandler;
			_serverUpTestLoader.LoadFailedEvent    -= OnServerUpTestHandler;
			_serverUpTestLoader = null;
		}
		else {
			// We are assuming that OnServerUpTestHandler was successfully unregistered
		}
	}
	
	
	/// <summary>
	/// A null inPlayerUid or inPlayerPlatformUid is reported, but the values are still stored;
	/// inPlayerUid itself is not kept.
	/// </summary>
	public void SetPlayerInfo( string inPlayerUid, string inPlayerPlatformUid, string inPlayerPlatform )
	{
		if( inPlayerUid == null || inPlayerPlatformUid == null ) {
			GameClass.HandleError( "ServerInterfaceClass.SetPlayerInfo received invalid data: inPlayerUid - " + inPlayerUid + " inPlayerPlatformUid - " + inPlayerPlatformUid );
		}
		_playerPlatformUid = inPlayerPlatformUid;
		_playerPlatform = inPlayerPlatform;
	}
	
	/// <summary>
	/// Each event gets the name ServerResponse plus the script name, e.g.
	/// ServerResponseSaveZenPond, along with the parsed reply. Scripts without a case, such as
	/// GetGameStartData or CommunicationsTick, raise nothing here and are answered only through
	/// their queued message.
	/// </summary>
	private void FireServerResponseEvent( string inCoreEventName, URLVariables data )
	{
		switch( inCoreEventName ) {
		case "UpdateServerFriendsData":
			if( ServerResponseUpdateServerFriendsData != null ) {
				ServerResponseUpdateServerFriendsData( this, new ServerResponseEventArgs( "ServerResponse" + inCoreEventName, data ) );
			}
			break;
			
		case "GetServerFriendsData":
			if( ServerResponseGetServerFriendsData != null ) {
				ServerResponseGetServerFriendsData( this, new ServerResponseEventArgs( "ServerResponse" + inCoreEventName, data ) );
			}
			break;
			
		case "ResetAccount":
			if( ServerResponseResetAccount != null ) {
				ServerResponseResetAccount( this, new ServerResponseEventArgs( "ServerResponse" + inCoreEventName, data ) );
			}
			break;
			
		case "SendSupportMessage":
			if ( ServerResponseSendSupportMessage != null ) {
				ServerResponseSendSupportMessage( this, new ServerResponseEventArgs( "ServerResponse" + inCoreEventName, data ) );
			}
			break;
		
		case "GetSupportHistory":
			if ( ServerResponseGetSupportHistory != null ) {
				ServerResponseGetSupportHistory( this, new ServerResponseEventArgs( "ServerResponse" + inCoreEventName, data ) );
			}
			break;
		
		case "SaveZenPond":
			if ( ServerResponseSaveZenPond != null ) {
				ServerResponseSaveZenPond( this, new ServerResponseEventArgs( "ServerResponse" + inCoreEventName, data ) );
			}
			break;
		
		case "GetFriendsPond":
			if ( ServerResponseGetFriendsPond != null ) {
				ServerResponseGetFriendsPond( this, new ServerResponseEventArgs( "ServerResponse" + inCoreEventName, data ) );
			}
			break;
		}
	}

}
