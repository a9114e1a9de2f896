using System.Collections.Generic;

// The messages waiting to be sent to the game server, first in first out. Only the head is sent; it
// carries SequenceId, which moves on when the server has answered the head (or is set anew by the server).
public class ServerMessageQueueClass
{
	private readonly List<QueuedServerMessageClass> _messages = new List<QueuedServerMessageClass>();
	private uint _sequenceId;

	public List<QueuedServerMessageClass> Messages { get { return _messages; } }

	public QueuedServerMessageClass FirstQueuedMessage { get { return _messages.Count > 0 ? _messages[0] : null; } }

	public uint SequenceId { get { return _sequenceId; } }

	public int QueuedMessagesCount { get { return _messages.Count; } }

	public bool IsEmpty { get { return _messages.Count == 0; } }

	public void QueueMessage( QueuedServerMessageClass inMessage )
	{
		_messages.Add( inMessage );
	}

	public void RemoveFirstQueuedMessage()
	{
		if( _messages.Count == 0 )
			return;
		_messages.RemoveAt( 0 );
		// Nothing is removed from an empty queue and SequenceId stays as it is; otherwise each
		// removal moves SequenceId on by exactly one.
		++_sequenceId;
	}

	public void ResetMessageQueue()
	{
		// SequenceId is left as it is; only RemoveFirstQueuedMessage and ResetSequenceId change
		// it.
		_messages.Clear();
	}

	// The server names the sequence id of the message it has just answered (the head of the queue).
	public void ResetSequenceId( uint inSequenceId )
	{
		_sequenceId = inSequenceId;
	}
}
