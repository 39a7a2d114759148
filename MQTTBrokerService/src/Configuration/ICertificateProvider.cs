namespace MQTTBrokerService.Configuration;

/// <summary>
/// Dependency injection interface for certificate loading operations.
/// Enables testability and follows SOLID principles by abstracting certificate loading.
/// </summary>
public interface ICertificateProvider
{
    /// <summary>
    /// Load a certificate by thumbprint from the specified store location.
    /// </summary>
    /// <param name="thumbprint">The hex-encoded SHA-1 certificate thumbprint.</param>
    /// <param name="storeLocation">Store location: "LocalMachine" (default) or "CurrentUser".</param>
    /// <returns>Certificate result with loaded certificate and extracted client ID.</returns>
    CertificateResult LoadCertificate(string thumbprint, string storeLocation = "LocalMachine");
}
