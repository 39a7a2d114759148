namespace MQTTBrokerService.Configuration;

/// <summary>
/// Default network environment provider using the existing ACC311-compatible reading mechanism.
/// Provides dependency injection capability while maintaining backward compatibility.
/// </summary>
public sealed class DefaultNetworkEnvironmentProvider : INetworkEnvironmentProvider
{
    /// <summary>
    /// Null paths are passed straight through, so the static reader resolves its own default
    /// locations.
    /// </summary>
    private readonly string? _configPath;
    private readonly string? _datFilesPath;

    /// <summary>
    /// Create a provider that reads network environment data via the static reader,
    /// optionally overriding the config or DCE file paths.
    /// </summary>
    /// <param name="configPath">Optional explicit path to Config.ini.</param>
    /// <param name="datFilesPath">Optional explicit path to DCE binary configuration files.</param>
    public DefaultNetworkEnvironmentProvider(string? configPath = null, string? datFilesPath = null)
    {
        _configPath = configPath;
        _datFilesPath = datFilesPath;
    }

    /// <summary>
    /// Read the current network environment configuration from disk via the static reader.
    /// </summary>
    /// <returns>The structured network environment result.</returns>
    public NetworkEnvironmentResult GetEnvironment()
    {
        return NetworkEnvironmentConfigReader.GetEnvironment(_configPath, _datFilesPath);
    }
}
