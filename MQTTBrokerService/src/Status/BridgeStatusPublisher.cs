using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MQTTBrokerService.Logging;
using MQTTBrokerService.Models;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace MQTTBrokerService.Status;

/// <summary>
/// Publishes the bridge's status messages, all retained and QoS 1:
///   - to the cloud broker: <c>remote/device/{deviceId}/up/bridge/status</c> with
///     {"type":"status","version":"1.0","timestamp":...,"online":...}
///   - to the local broker: <c>broker/down/system/remoteStatus</c> with
///     {"type":"remoteStatus","version":"1.0","timestamp":...,"online":...}
///
/// Retained so a client connecting late gets the current state.
///
/// LWT: the cloud status topic with "online":false.
/// </summary>
public sealed class BridgeStatusPublisher
{
    private readonly string _deviceId;
    private readonly IBrokerLogger _logger;

    public BridgeStatusPublisher(string deviceId, IBrokerLogger logger)
    {
        _deviceId = deviceId;
        _logger = logger;
    }

    /// <summary>
    /// Publishes the bridge status to the cloud broker. Does nothing when the cloud client
    /// is not connected; a failed publish is logged, not thrown.
    /// </summary>
    public async Task PublishCloudStatusAsync(IMqttClient cloudClient, bool online, CancellationToken stop)
    {
        // Checked before building the message so a disconnected client costs nothing; a disconnect
        // between this check and PublishAsync is caught below.
        if (!cloudClient.IsConnected) return;

        // Must stay identical to GetLwtTopic, or the will message and the live status land on
        // different retained topics and a stale "online":true could outlive a crash.
        var cloudTopic = string.Concat("remote/device/", _deviceId, "/up/bridge/status");
        var cloudPayload = BuildStatusPayload(online);

        var cloudMessage = new MqttApplicationMessageBuilder()
            .WithTopic(cloudTopic)
            .WithPayload(cloudPayload)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .WithRetainFlag(true)
            .WithContentType("application/json; charset=utf-8")
            .WithPayloadFormatIndicator(MqttPayloadFormatIndicator.CharacterData)
            .Build();

        try
        {
            // The cancellation token is passed through, so a cancelled stop surfaces as an
            // exception and is logged as a failed publish rather than propagating.
            await cloudClient.PublishAsync(cloudMessage, stop);

            _logger.Log($"[CLOUD] -> {cloudTopic} (online: {online})", "INFO");
            _logger.LogToFile($"Published bridge status to cloud: online={online}", "INFO");
        }
        catch (Exception ex)
        {
            _logger.Log($"Failed to publish bridge status to cloud: {ex.Message}", "ERROR");
        }
    }

    /// <summary>
    /// Publishes the remoteStatus message to the local broker, injected with the sender
    /// ClientId "cloud-bridge". Retained, so a local client connecting later gets the
    /// current state. A failed publish is logged, not thrown.
    /// </summary>
    public async Task PublishLocalRemoteStatusAsync(MqttServer localServer, bool online)
    {
        const string localTopic = "broker/down/system/remoteStatus";
        var localPayload = BuildRemoteStatusPayload(online);

        var localMessage = new MqttApplicationMessageBuilder()
            .WithTopic(localTopic)
            .WithPayload(localPayload)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .WithRetainFlag(true)
            .Build();

        try
        {
            // The sender id "cloud-bridge" lets local hooks and subscribers tell this message
            // apart from ones published by real local clients.
            var injected = new InjectedMqttApplicationMessage(localMessage)
            {
                SenderClientId = "cloud-bridge"
            };

            // No cancellation token is taken here, so this publish runs to completion even while
            // the service is stopping.
            await localServer.InjectApplicationMessage(injected);

            _logger.Log($"[LOCAL] -> {localTopic} (online: {online})", "INFO");
            _logger.LogToFile($"Published remoteStatus to local broker: online={online}", "INFO");
        }
        catch (Exception ex)
        {
            _logger.Log($"Failed to publish remoteStatus to local broker: {ex.Message}", "ERROR");
        }
    }

    public string GetLwtTopic() => $"remote/device/{_deviceId}/up/bridge/status";

    /// <summary>
    /// The timestamp is fixed when this is called, so the will carries the time it was built, not
    /// the time the broker sends it.
    /// </summary>
    public byte[] GetLwtPayload() => BuildStatusPayload(online: false);

    private byte[] BuildStatusPayload(bool online)
    {
        var payload = new BridgeStatusPayload
        {
            Type = "status",
            Version = "1.0",
            Timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
            Online = online
        };

        return System.Text.Encoding.UTF8.GetBytes(JsonSerializer.Serialize(payload, BrokerJsonContext.Default.BridgeStatusPayload));
    }

    private byte[] BuildRemoteStatusPayload(bool online)
    {
        var payload = new RemoteStatusPayload
        {
            Type = "remoteStatus",
            Version = "1.0",
            Timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
            Online = online
        };

        return System.Text.Encoding.UTF8.GetBytes(JsonSerializer.Serialize(payload, BrokerJsonContext.Default.RemoteStatusPayload));
    }
}
