/// <summary>
/// Callback for loading progress: the current loading phase and its progress value.
/// </summary>
public delegate void LoadingScreenEventHandler(LoadingPhase inPhase, float inProgress);
