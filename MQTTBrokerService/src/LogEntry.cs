/*
 * Defines the JSON shape of one log line; LogJsonContext registers LogEntry for System.Text.Json
 * source generation, so it can be serialized without reflection.
 */
using System.Text.Json.Serialization;

/// <summary>
/// One log line as WebSocketLogBroadcaster sends it to viewers:
/// {"timestamp":...,"level":...,"message":...,"sequence":...}.
/// </summary>
public sealed class LogEntry
{
    /// <summary>
    /// Each string property starts out empty rather than null, so an entry that is not filled in
    /// still writes every field as a string.
    /// </summary>
    [JsonPropertyName("timestamp")]
    public string Timestamp { get; set; } = string.Empty;

    [JsonPropertyName("level")]
    public string Level { get; set; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    [JsonPropertyName("sequence")]
    public long Sequence { get; set; }
}

[JsonSerializable(typeof(LogEntry))]
public partial class LogJsonContext : JsonSerializerContext
{
}
