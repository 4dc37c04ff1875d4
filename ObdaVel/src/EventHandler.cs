/// <summary>
/// Same parameterless, void-returning callback type, declared globally for this project.
/// </summary>
public delegate void EventHandler();
