/// <summary>
/// Why a rewarded video failed to load, read from the ad network's failure message.
/// </summary>
public enum AdRequestError
{
	UNKNOWN = 0,
	INTERNAL_ERROR,
	INVALID_REQUEST,
	NETWORK_ERROR,
	NO_FILL
}
