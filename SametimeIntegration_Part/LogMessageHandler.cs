/// <summary>
/// Signature for a callback that takes a single log message string.
/// </summary>
internal delegate void LogMessageHandler(string message);
