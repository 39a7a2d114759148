/*
 * Carries a snapshot of one certificate's identity, validity window and private-key status; the
 * constructor copies every argument into a get-only property, so values cannot change afterwards,
 * and record equality compares all nine of them.
 */
using System.Security.Cryptography.X509Certificates;

namespace MQTTBrokerService.Certificates;

/// <summary>
/// Details of an X.509 certificate and its private key.
/// </summary>
public record CertificateDetails
{
    public CertificateDetails(
        string subjectCN,
        string thumbprint,
        string issuer,
        DateTime notBefore,
        DateTime notAfter,
        bool hasPrivateKey,
        bool isExportable,
        string? keyFilePath,
        string? keyAccessError)
    {
        SubjectCN = subjectCN;
        Thumbprint = thumbprint;
        Issuer = issuer;
        NotBefore = notBefore;
        NotAfter = notAfter;
        HasPrivateKey = hasPrivateKey;
        IsExportable = isExportable;
        KeyFilePath = keyFilePath;
        KeyAccessError = keyAccessError;
    }

    public string SubjectCN { get; }
    public string Thumbprint { get; }
    public string Issuer { get; }
    public DateTime NotBefore { get; }
    public DateTime NotAfter { get; }
    public bool HasPrivateKey { get; }
    public bool IsExportable { get; }
    /// <summary>
    /// These two values may be null; the constructor stores them as given, without checks.
    /// </summary>
    public string? KeyFilePath { get; }
    public string? KeyAccessError { get; }
}
