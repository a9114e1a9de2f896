/// <summary>
/// Told when a rewarded video could not be loaded, with the ad network's reason.
/// </summary>
public delegate void VideoFailedToLoadHandler(AdRequestError inError);
