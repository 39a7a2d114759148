/*
 * Receives the server's enhanced-authentication results and only logs them, sending nothing back
 * to the server. Success goes to the file log at INFO and every other reason code to the general
 * log at WARN.
 */
using MQTTBrokerService.Logging;
using MQTTnet;
using MQTTnet.Protocol;

namespace MQTTBrokerService.Connection;

/// <summary>
/// MQTT v5 §4.12 enhanced-auth handler. Logs the outcome of an enhanced-auth exchange with the server.
/// </summary>
internal sealed class CustomJwtEnhancedAuthenticationHandler : IMqttEnhancedAuthenticationHandler
{
    private readonly IBrokerLogger _logger;

    public CustomJwtEnhancedAuthenticationHandler(IBrokerLogger logger) => _logger = logger;

    public Task HandleEnhancedAuthenticationAsync(MqttEnhancedAuthenticationEventArgs eventArgs)
    {
        if (eventArgs.ReasonCode == MqttAuthenticateReasonCode.Success)
        {
            _logger.LogToFile("[REAUTH] Enhanced-auth exchange completed (Success)", "INFO");
        }
        else
        {
            _logger.Log($"[REAUTH] Unexpected enhanced-auth reason code from server: {eventArgs.ReasonCode}", "WARN");
        }
        // No work is awaited, so the handler returns an already completed task.
        return Task.CompletedTask;
    }
}
