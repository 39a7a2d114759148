using MQTTBrokerService.Certificates;

namespace MQTTBrokerService.Configuration;

/// <summary>
/// Default certificate provider using the existing ACC311-compatible certificate loading mechanism.
/// Provides dependency injection capability while maintaining backward compatibility with static Certificate Loader.
/// </summary>
public sealed class DefaultCertificateProvider : ICertificateProvider
{
    /// <summary>
    /// Load a certificate by thumbprint from the specified store location.
    /// </summary>
    /// <param name="thumbprint">The hex-encoded SHA-1 certificate thumbprint.</param>
    /// <param name="storeLocation">Store hint: "LocalMachine" or "CurrentUser".</param>
    /// <returns>Certificate result containing the certificate and extracted client ID.</returns>
    public CertificateResult LoadCertificate(string thumbprint, string storeLocation = "LocalMachine")
    {
        // A null result covers a blank thumbprint, an overlong thumbprint and no match in either
        // store. All three map to the same error message.
        var cert = CertificateLoader.LoadByThumbprint(thumbprint, storeLocation);
        if (cert is null)
        {
            return CertificateResult.CreateError($"Could not load certificate with thumbprint {thumbprint}");
        }
        // A subject with no usable CN gives an empty ClientId; the certificate is still loaded,
        // as X.509 mode can take its client id from Dev:ClientId.
        var clientId = CertificateLoader.ExtractCNFromSubject(cert.Subject) ?? string.Empty;
        return CertificateResult.CreateSuccess(cert, clientId);
    }
}
