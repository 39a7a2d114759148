using System.Text.Json.Serialization;

namespace MQTTBrokerService.Models;

[JsonSerializable(typeof(BridgeStatusPayload))]
[JsonSerializable(typeof(RemoteStatusPayload))]
public partial class BrokerJsonContext : JsonSerializerContext
{
}
