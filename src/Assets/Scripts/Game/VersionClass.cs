/// <summary>
/// String constants describing this client build: its version, revision, server and client mode,
/// app id, and the key used for the minimum client version.
/// </summary>
public class VersionClass
{
	public const string Version			= "2.0.5";
	public const string P4V_REVISION		= "7458";
	public const string Server			= "live";
	public const string AppId				= "YOUR_FACEBOOK_APP_ID";
	
	public const string CLIENT_MODE			= "live";
	public const string MIN_CLIENT_VERSION_KEY = "minClientVersion";
}
