namespace MQTTBrokerService.Logging;

/// <summary>
/// Logging interface that decouples broker components from the concrete logging backends.
/// Supports file, console, and WebSocket logging backends.
/// </summary>
public interface IBrokerLogger
{
    /// <summary>
    /// Log a message to the configured logging backends (WebSocket and file).
    /// </summary>
    /// <param name="text">Message text.</param>
    /// <param name="level">Log level (defaults to "INFO").</param>
    /// <remarks>Use this method for runtime logging that should appear in WebSocket broadcasts and file output.</remarks>
    void Log(string text, string level = "INFO");

    /// <summary>
    /// Log a message only to the file or console backend, bypassing WebSocket broadcast.
    /// </summary>
    /// <param name="text">Message text.</param>
    /// <param name="level">Log level (defaults to "INFO").</param>
    /// <remarks>Use this method for file-only logging where WebSocket broadcast is not needed (e.g., startup diagnostics, credential warnings).</remarks>
    void LogToFile(string text, string level = "INFO");
}
