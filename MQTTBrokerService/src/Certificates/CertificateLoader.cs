/*
 * Finds a certificate by thumbprint in two store locations and turns a certificate into a
 * CertificateDetails record. GetDetails reads the private key only when one exists. Exportability
 * and a container file path are filled in only for a CSP-backed RSA key on Windows. A failure
 * while reading the key is kept as a message instead of being thrown.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MQTTBrokerService.Certificates;

public static partial class CertificateLoader
{
    /// <summary>
    /// Loads a certificate by thumbprint, searching LocalMachine first then CurrentUser.
    /// </summary>
    public static X509Certificate2? LoadByThumbprint(string thumbprint)
    {
        // A blank or whitespace thumbprint returns null without searching either store.
        if (string.IsNullOrWhiteSpace(thumbprint)) return null;

        // Try LocalMachine first (preferred for services)
        var cert = LoadByThumbprint(thumbprint, "LocalMachine");
        // A LocalMachine match wins, so CurrentUser is searched only when that lookup returns
        // null.
        if (cert is not null) return cert;

        // Fall back to CurrentUser
        return LoadByThumbprint(thumbprint, "CurrentUser");
    }

    public static CertificateDetails GetDetails(X509Certificate2 cert)
    {
        var exportable = false;
        // These defaults stay when the key is not RSA, not CSP-backed, or not on Windows; an ECDSA
        // key, for example, leaves false and this placeholder.
        var keyPath = "(unknown key container)";
        string? keyError = null;

        if (cert.HasPrivateKey)
        {
            try
            {
                // A non-RSA key yields null, which fails the pattern below; using disposes the key
                // after its container info is read.
                using var rsa = cert.GetRSAPrivateKey();
                if (rsa is RSACryptoServiceProvider csp &&
                    RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    exportable = csp.CspKeyContainerInfo.Exportable;
                    // The path is always built under the MachineKeys folder, whichever store the
                    // certificate came from.
                    keyPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                              + @"\Microsoft\Crypto\RSA\MachineKeys\"
                              + csp.CspKeyContainerInfo.UniqueKeyContainerName;
                }
            }
            catch (Exception ex)
            {
                // Details are still returned, with exportable and keyPath holding whatever was set
                // before the throw.
                keyError = ex.Message;
            }
        }

        return new CertificateDetails(
            subjectCN: cert.GetNameInfo(X509NameType.SimpleName, forIssuer: false),
            thumbprint: cert.Thumbprint,
            issuer: cert.Issuer,
            notBefore: cert.NotBefore,
            notAfter: cert.NotAfter,
            hasPrivateKey: cert.HasPrivateKey,
            isExportable: exportable,
            keyFilePath: keyPath,
            keyAccessError: keyError
        );
    }
}
