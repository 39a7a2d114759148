/*
 * Writes each message to the console and, depending on configuration settings read once in the
 * constructor, appends it to a log file and broadcasts it to WebSocket clients. The broadcaster is
 * created and started during construction, and Dispose stops and disposes it only once.
 */
using MQTTBrokerService.Configuration;

namespace MQTTBrokerService.Logging;

/// <summary>
/// Console logger with optional file and WebSocket logging capabilities.
/// </summary>
public sealed class BrokerLogger : IBrokerLogger, IDisposable
{
    private readonly string _fileLogPath;
    private readonly bool _fileLoggingEnabled;
    private readonly string _fileLogLevel;
    private readonly WebSocketLogBroadcaster? _logBroadcaster;
    private bool _disposed;

    public BrokerLogger(BrokerConfiguration config)
    {
        _fileLogPath = config.FileLogPath;
        _fileLoggingEnabled = config.FileLoggingEnabled;
        _fileLogLevel = config.FileLogLevel;

        if (config.WebSocketLoggingEnabled)
        {
            // The broadcaster reports its own messages straight to the console rather than through
            // Log, which keeps them out of the file and the broadcast.
            _logBroadcaster = new WebSocketLogBroadcaster(
                config.WebSocketPort,
                config.WebSocketMaxRecentLogs,
                msg => Console.WriteLine(msg));
            _logBroadcaster.Start();
        }
    }

    public void Log(string message, string level = "INFO")
    {
        // Always write to console
        Console.WriteLine(message);
        
        // Write to file if enabled
        LogToFile(message, level);
        
        // Broadcast to WebSocket clients if enabled
        _logBroadcaster?.Broadcast(message, level);
    }

    public void LogToFile(string message, string level = "INFO")
    {
        if (!_fileLoggingEnabled) return;

        try
        {
            var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var logEntry = $"[{timestamp}] [{level}] {message}";
            
            // Ensure directory exists
            var logDir = Path.GetDirectoryName(_fileLogPath);
            // GetDirectoryName gives an empty result for a bare file name, so this step is skipped
            // and the file is resolved against the working directory.
            if (!string.IsNullOrEmpty(logDir) && !Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            
            File.AppendAllText(_fileLogPath, logEntry + "\r\n");
        }
        catch (Exception ex)
        {
            // Don't throw on logging failure, just write to console
            Console.WriteLine($"[WARNING] Failed to write to log file: {ex.Message}");
        }
    }

    public void Dispose()
    {
        // The flag makes a second Dispose a no-op, so the broadcaster is stopped only once.
        if (_disposed) return;
        _disposed = true;

        _logBroadcaster?.Stop();
        _logBroadcaster?.Dispose();
    }
}
