/// <summary>
/// Callback type that passes one FriendDataEventArgs to its listener.
/// </summary>
public delegate void FriendDataEvent(FriendDataEventArgs e);
