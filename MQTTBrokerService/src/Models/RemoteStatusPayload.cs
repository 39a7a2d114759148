namespace MQTTBrokerService.Models;

/// <summary>
/// Cloud link state sent to the local broker:
/// {"type":"remoteStatus","version":"1.0","timestamp":...,"online":...}.
/// </summary>
public sealed class RemoteStatusPayload : BridgeStatusPayload
{
}
