using System;
using lib.utils;

// What the game server answered to one request: the event's type and the answer's variables.
public class ServerResponseEventArgs : EventArgs
{
	public readonly string type;
	public readonly URLVariables data;

	/// <summary>
	/// Both fields are readonly, so they are set here once.
	/// </summary>
	public ServerResponseEventArgs( string inType, URLVariables inData )
	{
		type = inType;
		data = inData;
	}
}
