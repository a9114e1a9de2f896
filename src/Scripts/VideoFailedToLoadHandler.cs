/// <summary>
/// Callback type receiving the AdRequestError for a video that failed loading.
/// </summary>
public delegate void VideoFailedToLoadHandler(AdRequestError inError);
