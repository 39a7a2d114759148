namespace MQTTBrokerService.Configuration;

/// <summary>
/// Reads whether the device has been deactivated (quiet mode): Companion.ini in the default
/// folder of <see cref="NetworkEnvironmentConfigReader"/>, section [System], Deactivated=true.
/// A deactivated device keeps its local broker but requests no tokens and keeps the cloud link
/// down. It is read on every call, so a change takes effect at the next check.
/// </summary>
public static class DeviceActivationReader
{
    /// <summary>A missing file or key, or one that cannot be read, counts as active.</summary>
    public static bool IsDeactivated()
    {
        try
        {
            var companion = NetworkEnvironmentConfigReader.ReadIni(
                Path.Combine(NetworkEnvironmentConfigReader.DefaultFolder, "Companion.ini"));
            return bool.TryParse(companion.GetValueOrDefault("System")?.GetValueOrDefault("Deactivated"), out var deactivated)
                && deactivated;
        }
        catch
        {
            return false;
        }
    }
}
