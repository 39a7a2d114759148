using System.Security.Cryptography.X509Certificates;

namespace MQTTBrokerService.Configuration;

/// <summary>
/// Result of a certificate loading operation via the DI interface.
/// </summary>
public sealed class CertificateResult
{
    /// <summary>
    /// The certificate behind <see cref="Certificate"/>.
    /// </summary>
    private readonly X509Certificate2? _certificate;

    /// <summary>
    /// Whether the operation succeeded in loading a certificate.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// The loaded X.509 certificate (set when <see cref="Success"/> is true).
    /// </summary>
    public X509Certificate2? Certificate { get => _certificate; init => _certificate = value; }

    /// <summary>
    /// The extracted Common Name (Client ID) from the certificate subject, or an empty string if extraction failed.
    /// </summary>
    public string ClientId { get; init; } = string.Empty;

    /// <summary>
    /// An error message describing why the operation failed, or null if successful.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Creates a successful result wrapping a certificate and its derived client ID.
    /// </summary>
    /// <param name="certificate">The associated X.509 certificate.</param>
    /// <param name="clientId">The CN= value extracted from the certificate subject.</param>
    /// <returns>A successful instance of <see cref="CertificateResult"/>.</returns>
    #pragma warning disable CA1034
    public static CertificateResult CreateSuccess(X509Certificate2 certificate, string clientId) => new()
    #pragma warning restore CA1034
    {
        Success = true,
        Certificate = certificate,
        ClientId = clientId,
        ErrorMessage = null
    };

    /// <summary>
    /// Creates a failing result when certificate loading cannot proceed for any reason.
    /// </summary>
    /// <param name="errorMessage">A human-readable explanation describing the failure context.</param>
    /// <returns>A failure instance of <see cref="CertificateResult"/>.</returns>
    #pragma warning disable CA1034
    public static CertificateResult CreateError(string errorMessage) => new()
    #pragma warning restore CA1034
    {
        Success = false,
        Certificate = null,
        ClientId = string.Empty,
        ErrorMessage = errorMessage
    };
}
