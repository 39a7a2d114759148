/*
 * Carries the outcome of determining the network environment. On success it holds the environment
 * name, certificate fingerprint, identity-provider host and device id; on failure it holds an
 * error type and message. The two factory methods keep the other fields consistent with Success.
 */
namespace MQTTBrokerService.GatewayOnboarding;

/// <summary>
/// Result of determining the network environment.
/// </summary>
public sealed class NetworkEnvironmentResult
{
    public bool Success { get; init; }
    public string? Environment { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// None marks success; on failure the caller supplies the type through CreateError.
    /// </summary>
    public NetworkEnvironmentErrorType ErrorType { get; init; }
    public string CertificateFingerprint { get; init; } = string.Empty;
    public string IdpHost { get; init; } = string.Empty;
    public string DeviceId { get; init; } = string.Empty;

    /// <summary>
    /// Factory method to create a successful evaluation result.
    /// </summary>
    public static NetworkEnvironmentResult CreateSuccess(
        string environment,
        string certificateFingerprint,
        string idpHost,
        string deviceId)
    {
        // A null fingerprint, host or device id becomes an empty string, but environment is stored
        // as passed, so it can still be null.
        return new NetworkEnvironmentResult
        {
            Success = true,
            Environment = environment,
            CertificateFingerprint = certificateFingerprint ?? string.Empty,
            IdpHost = idpHost ?? string.Empty,
            DeviceId = deviceId ?? string.Empty,
            ErrorMessage = null,
            ErrorType = NetworkEnvironmentErrorType.None
        };
    }

    /// <summary>
    /// Factory method to create a failed evaluation result.
    /// </summary>
    public static NetworkEnvironmentResult CreateError(
        NetworkEnvironmentErrorType errorType,
        string errorMessage)
    {
        // A failure clears every success field, leaving only ErrorType and ErrorMessage to
        // inspect.
        return new NetworkEnvironmentResult
        {
            Success = false,
            Environment = null,
            CertificateFingerprint = string.Empty,
            IdpHost = string.Empty,
            DeviceId = string.Empty,
            ErrorMessage = errorMessage,
            ErrorType = errorType
        };
    }
}
