/// <summary>
/// Takes no arguments and returns nothing; a call only signals that the event happened.
/// </summary>
public delegate void ServiceConnectedCallback();
