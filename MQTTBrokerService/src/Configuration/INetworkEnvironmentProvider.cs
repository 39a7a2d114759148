namespace MQTTBrokerService.Configuration;

/// <summary>
/// Dependency injection interface for network environment reading operations.
/// Enables testability and follows SOLID principles by abstracting environment reading.
/// </summary>
public interface INetworkEnvironmentProvider
{
    /// <summary>
    /// Read the current network environment configuration from disk.
    /// </summary>
    /// <returns>Structured result containing environment data or error details.</returns>
    NetworkEnvironmentResult GetEnvironment();
}
