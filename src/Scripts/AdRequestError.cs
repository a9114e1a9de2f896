// Why a rewarded video failed to load, read from the ad network's error message.
public enum AdRequestError
{
	UNKNOWN,
	INTERNAL_ERROR,
	INVALID_REQUEST,
	NETWORK_ERROR,
	NO_FILL
}
