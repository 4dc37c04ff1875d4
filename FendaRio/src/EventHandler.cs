/// <summary>
/// Parameterless, void-returning callback type declared in the global namespace.
/// </summary>
public delegate void EventHandler();
