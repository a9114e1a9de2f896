using lib.utils;

// A request to the game server that waits in the outgoing queue until the server has answered it.
public class QueuedServerMessageClass
{
	/// <summary>
	/// Subscribers receive this message as sender.
	/// </summary>
	public delegate void ServerResponseEventHandler( object sender, ServerResponseEventArgs e );

	// Fired once, with the server's answer, when this message leaves the queue.
	public event ServerResponseEventHandler ServerResponseForQueuedMessage;

	public URLVariables ScriptVars { get; }
	public string CorePhpName { get; }
	public string CoreEventName { get; }
	public string RootUrl { get; }
	// A guaranteed delivery: it must reach the server before the queue may be reset.
	public bool Priority { get; }

	public QueuedServerMessageClass( URLVariables inScriptVars, string inCorePhpName, string inCoreEventName,
		ServerResponseEventHandler inResponseHandler_, string inRootUrl_ = null, bool isPriorityMessage_ = false )
	{
		ScriptVars = inScriptVars;
		CorePhpName = inCorePhpName;
		CoreEventName = inCoreEventName;
		// Null when no root URL is given.
		RootUrl = inRootUrl_;
		Priority = isPriorityMessage_;
		// With no handler the event stays empty and FireServerResponse does nothing.
		if( inResponseHandler_ != null )
			ServerResponseForQueuedMessage += inResponseHandler_;
	}

	public void FireServerResponse( URLVariables inData )
	{
		// The event name passed on is "ServerResponse" followed by CoreEventName.
		if( ServerResponseForQueuedMessage != null )
			ServerResponseForQueuedMessage( this, new ServerResponseEventArgs( "ServerResponse" + CoreEventName, inData ) );
	}
}
