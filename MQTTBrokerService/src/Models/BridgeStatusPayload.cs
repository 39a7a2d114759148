using System.Text.Json.Serialization;

namespace MQTTBrokerService.Models;

/// <summary>
/// Bridge status sent to the cloud broker (and as its last will):
/// {"type":"status","version":"1.0","timestamp":...,"online":...}.
/// </summary>
public class BridgeStatusPayload
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = string.Empty;

    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    [JsonPropertyName("timestamp")]
    public string Timestamp { get; set; } = string.Empty;

    [JsonPropertyName("online")]
    public bool Online { get; set; }
}
