using System.Text.Json.Serialization;

namespace MQTTBrokerService.Models;

/// <summary>
/// Cloud link state sent to the local broker:
/// {"type":"remoteStatus","version":"1.0","timestamp":...,"online":...}.
/// </summary>
public sealed class RemoteStatusPayload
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
