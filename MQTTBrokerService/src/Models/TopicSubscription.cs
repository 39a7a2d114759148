namespace MQTTBrokerService.Models;

/// <summary>
/// Represents an MQTT topic subscription with permissions.
/// </summary>
public class TopicSubscription
{
    public string Topic { get; set; } = string.Empty;
    /// <summary>
    /// Stored as text, so any value is accepted until it is parsed elsewhere.
    /// </summary>
    public string QoS { get; set; } = "AtLeastOnce";
    public bool Enabled { get; set; } = true;
    public string Description { get; set; } = string.Empty;
}
