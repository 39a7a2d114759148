using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MQTTBrokerService.Certificates;

public static class CertificateLoader
{
    /// <summary>
    /// Loads a certificate from the Windows certificate store by thumbprint.
    /// Searches specified store location (LocalMachine or CurrentUser).
    /// </summary>
    public static X509Certificate2? LoadByThumbprint(string thumbprint, string storeLocation)
    {
        // Any value other than "CurrentUser", in any case, falls back to LocalMachine.
        var location = storeLocation.Equals("CurrentUser", StringComparison.OrdinalIgnoreCase)
            ? StoreLocation.CurrentUser
            : StoreLocation.LocalMachine;

        using var store = new X509Store(StoreName.My, location);
        store.Open(OpenFlags.ReadOnly);

        // validOnly false returns expired or untrusted certificates too; only the first match is
        // used.
        var certs = store.Certificates.Find(
            X509FindType.FindByThumbprint,
            thumbprint,
            validOnly: false);

        return certs.Count > 0 ? certs[0] : null;
    }

    /// <summary>
    /// Loads a certificate by thumbprint, searching LocalMachine first then CurrentUser.
    /// </summary>
    public static X509Certificate2? LoadByThumbprint(string thumbprint)
    {
        // Blank input returns null without opening either store.
        if (string.IsNullOrWhiteSpace(thumbprint)) return null;

        // Try LocalMachine first (preferred for services)
        var cert = LoadByThumbprint(thumbprint, "LocalMachine");
        if (cert is not null) return cert;

        // Fall back to CurrentUser
        return LoadByThumbprint(thumbprint, "CurrentUser");
    }

    /// <summary>
    /// Extracts the Common Name (CN) from an X.509 certificate subject.
    /// </summary>
    public static string ExtractCNFromSubject(string subject)
    {
        var parts = subject.Split(',');
        foreach (var part in parts)
        {
            var trimmed = part.Trim();
            if (trimmed.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
            {
                // Returns the first CN found; a subject with a comma inside a quoted value is
                // split there, so such a CN comes back truncated.
                return trimmed.Substring(3).Trim();
            }
        }

        // Throws rather than returning null when no CN part exists.
        throw new InvalidOperationException($"Could not extract CN from certificate subject: {subject}");
    }

    public static CertificateDetails GetDetails(X509Certificate2 cert)
    {
        var exportable = false;
        var keyPath = "(unknown key container)";
        string? keyError = null;

        if (cert.HasPrivateKey)
        {
            try
            {
                using var rsa = cert.GetRSAPrivateKey();
                // Exportable and the key path are filled in only for a CSP-backed RSA key on
                // Windows; other key types keep the defaults without an error.
                if (rsa is RSACryptoServiceProvider csp &&
                    RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    exportable = csp.CspKeyContainerInfo.Exportable;
                    // Always builds the machine-key folder path, even for a certificate loaded
                    // from CurrentUser.
                    keyPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                              + @"\Microsoft\Crypto\RSA\MachineKeys\"
                              + csp.CspKeyContainerInfo.UniqueKeyContainerName;
                }
            }
            catch (Exception ex)
            {
                // The message is kept in the details instead of failing the whole call.
                keyError = ex.Message;
            }
        }

        return new CertificateDetails(
            Subject: cert.GetNameInfo(X509NameType.SimpleName, forIssuer: false),
            Thumbprint: cert.Thumbprint,
            Issuer: cert.Issuer,
            NotBefore: cert.NotBefore,
            NotAfter: cert.NotAfter,
            HasPrivateKey: cert.HasPrivateKey,
            Exportable: exportable,
            KeyContainerPath: keyPath,
            KeyError: keyError
        );
    }
}
