using System.Security.Cryptography.X509Certificates;

namespace MQTTBrokerService.Certificates;

/// <summary>
/// X.509 certificate discovery and CN extraction for CIPP-CAIRN-MQTT.
/// </summary>
/// <remarks>
/// <para>
/// <b>Discovery (<see cref="LoadByThumbprint(string, string)"/>)</b> - unconditional
/// scan of LocalMachine\My and, as a fallback, CurrentUser\My. The thumbprint
/// itself is the identity gate: whoever writes the isolation env file (#39) is
/// authoritative, so we search every store the cert could live in rather than
/// rejecting based on the cert's OU value. (Originally issue #26: the OU allow-
/// list was removed because legacy ACC311-era agents wrote
/// <c>OU = "Windows IoT Agent"</c> before the Companion/Cairn rebrand, which
/// silently rejected valid leaf certs every time the broker polled the store.)
/// </para>
/// <para>
/// <b>CN extraction (<see cref="ExtractCNFromSubject(string)"/>)</b> parses an
/// RFC 2253 distinguished name and returns the <c>CN=</c> value. The legacy
/// agent service (HttpsBridge.Service) embeds a JSON object
/// (<c>{reg_namespace, reg_status, reg_timestamp, device_id, reg_guid}</c>) as
/// the single space-free token following <c>CN=</c>. When such a JSON blob is
/// seen, the value is returned verbatim. Otherwise the value continues until the
/// next separator (<c>, ; + =</c>), which matches Go and .NET framework
/// behaviour. (Originally issue #35 - CN parser previously assumed the JSON
/// contained a comma.)
/// </para>
/// </remarks>
public static partial class CertificateLoader
{
    /// <summary>
    /// Scan cert stores for an mTLS certificate matching
    /// <paramref name="thumbprint"/> (up to 40 hex characters / 20 bytes, spaces
    /// ignored, case-insensitive).
    /// </summary>
    /// <param name="thumbprint">Cert thumbprint from <c>CertThumbprint</c> field.</param>
    /// <param name="storeLocation">Preferred store hint (<c>"LocalMachine"</c> or <c>"CurrentUser"</c>).</param>
    /// <returns>Matching certificate (a valid one first, otherwise an expired one or one without private key); <c>null</c> when missing or the thumbprint is invalid.</returns>
    public static X509Certificate2? LoadByThumbprint(string? thumbprint, string storeLocation)
    {
        if (string.IsNullOrWhiteSpace(thumbprint))
        {
            return null;
        }

        // Thumbprint is canonically 40 hex chars (SHA-1 / 20 bytes).
        // Longer input is rejected.
        var expectedLength = 40;

        // Spaces are removed and the value is upper-cased so that pasted thumbprints such as "ab
        // cd ..." still match.
        var normalized = thumbprint.Replace(" ", string.Empty).ToUpperInvariant();
        // Only overlong input is rejected here. A shorter string goes on to the scan and can only
        // match a thumbprint of equal length.
        if (normalized.Length > expectedLength)
        {
            return null;
        }

        // Any hint other than exactly "CurrentUser" searches LocalMachine first.
        var primary = storeLocation == "CurrentUser"
            ? StoreLocation.CurrentUser
            : StoreLocation.LocalMachine;
        var secondary = primary == StoreLocation.LocalMachine
            ? StoreLocation.CurrentUser
            : StoreLocation.LocalMachine;

        // Issue #26: no OU allow-list. thumbprint alone identifies the cert.
        return TryLoad(thumbprint, normalized, primary) ?? TryLoad(thumbprint, normalized, secondary);
    }

    /// <summary>
    /// Extract the Common Name (CN=) value from an X.509 certificate subject DN.
    /// </summary>
    /// <remarks>
    /// <para>
    /// RFC 2253 escapes embedded delimiters in DN values, so a naive
    /// <c>Split[',']</c> produces truncated fields on JSON-bearing or other
    /// comma-containing CNs. Legacy ACC311-era certs carry
    /// <c>{"reg_namespace":"cipp_cairn_mqtt",...}</c> as the CN value and the
    /// naive parser silently failed to find those certs. Mirrors the Go Main
    /// parser at <c>tools/iotdevice/pkg/store/store_windows.go:67-89</c> and
    /// the .NET framework parser at
    /// <c>tools/iotclienttest/Certificates.cs:65-82</c>. (Issue #35.)
    /// </para>
    /// <para>
    /// If the token following <c>CN=</c> spans an embedded JSON object
    /// (<c>{...}</c>), the JSON is returned verbatim. That preserves the
    /// ACC311-style clientId claim and lets downstream code read
    /// <c>.device_id</c> when it needs independent clientId vs deviceKey
    /// surfacing. Otherwise the CN value terminates at the first unescaped
    /// separator (<c>, ; + =</c>).
    /// </para>
    /// </remarks>
    /// <param name="subject">RFC 2253 subject string from <c>X509Certificate2.Subject</c>.</param>
    internal static string? ExtractCNFromSubject(string? subject)
    {
        if (string.IsNullOrWhiteSpace(subject))
        {
            return null;
        }

        const string marker = "CN=";
        // The search is case-insensitive and finds the first "CN=" anywhere in the string,
        // including inside another attribute's value.
        var idx = subject.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
        if (idx < 0)
        {
            return null;
        }

        var value = subject[(idx + marker.Length)..];

        // A value holding a separator or a quote, such as a JSON object, is presented quoted with
        // its inner quotes doubled. The text up to the closing quote, undoubled, is the value.
        if (value.Length > 0 && value[0] == '"')
        {
            var quote = 1;
            while ((quote = value.IndexOf('"', quote)) >= 0 && quote + 1 < value.Length && value[quote + 1] == '"')
            {
                quote += 2;
            }
            // An unclosed quote or an empty quoted value returns null.
            return quote > 1 ? value[1..quote].Replace("\"\"", "\"") : null;
        }

        // If the value begins with a JSON object (legacy ACC311-style certs
        // embed {"reg_namespace":"cipp_cairn_mqtt",...} as the CN), trust the
        // brace-balanced substring and return it verbatim. This also keeps
        // the brace matcher symmetric with the npm/netfx parsers.
        if (value.Length > 0 && value[0] == '{')
        {
            var close = TryFindClosingBrace(value, 0);
            // An unbalanced brace returns null rather than a partial value.
            return close >= 0 ? value[..(close + 1)] : null;
        }

        // Stop at the next RFC-2253 separator (comma, semicolon, plus, equals).
        // Backslash-escaped '\,' / '\;' / '\+' / '\=' inside values stay intact.
        const string delimiters = ",;+=";
        var end = -1;
        for (var i = 0; i < value.Length; i++)
        {
            var c = value[i];
            if (c == '\\')
            {
                // Skipping the escaped character keeps a backslash-escaped separator such as "\,"
                // inside the value. The backslash itself is kept in the returned text.
                i++; // skip escaped char
                continue;
            }

            if (delimiters.IndexOf(c) >= 0)
            {
                end = i;
                break;
            }
        }

        var raw = end < 0 ? value : value[..end];
        // An empty value, such as "CN=," or a bare "CN=" at the end, returns null.
        return raw.Length == 0 ? null : raw;
    }

    private static X509Certificate2? TryLoad(string thumbprintRaw, string thumbprintNormalized, StoreLocation location)
    {
        // The store is opened read-only and disposed at the end of the scan. A store the platform
        // does not offer (LocalMachine\My off Windows) holds nothing.
        using var store = new X509Store(StoreName.My, location);
        try
        {
            store.Open(OpenFlags.ReadOnly);
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            return null;
        }

        // Set a flag if we found a matching thumbprint in this store
        var foundMatchingThumbprint = false;

        foreach (var cert in store.Certificates)
        {
            var normalizedCertThumbprint = cert.Thumbprint.Replace(" ", string.Empty).ToUpperInvariant();
            if (!string.Equals(normalizedCertThumbprint, thumbprintNormalized, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            foundMatchingThumbprint = true;

            // A certificate counts as usable only if it has a private key and has not expired. The
            // first usable match is returned.
            if (cert.HasPrivateKey && cert.NotAfter.ToUniversalTime() > DateTime.UtcNow)
            {
                return cert;
            }
        }

        // If no valid cert found and we found a matching thumbprint earlier,
        // check if any match was expired
        if (foundMatchingThumbprint)
        {
            // Re-scan to find and report expiry/private key issues
            foreach (var expiredCert in store.Certificates)
            {
                var normalizedCertThumbprint = expiredCert.Thumbprint.Replace(" ", string.Empty).ToUpperInvariant();
                if (!string.Equals(normalizedCertThumbprint, thumbprintNormalized, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!expiredCert.HasPrivateKey)
                {
                    Console.Error.WriteLine($"[CertificateLoader] WARNING: Found certificate '{thumbprintRaw}' in {store.Name} but it has no associated private key.");
                }
                else if (expiredCert.NotAfter.ToUniversalTime() <= DateTime.UtcNow)
                {
                    Console.Error.WriteLine($"[CertificateLoader] WARNING: Found certificate '{thumbprintRaw}' in {store.Name} but it expired on {expiredCert.NotAfter.ToUniversalTime():u}.");
                }

                // Return the expired cert (or the one without private key) so the caller
                // gets actionable information rather than null
                return expiredCert;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the index of the brace that balances the one at openAt, or -1 if it is never closed.
    /// Braces inside JSON strings, including escaped quotes, are not counted.
    /// </summary>
    private static int TryFindClosingBrace(string json, int openAt)
    {
        var depth = 0;
        var inString = false;
        var escaped = false;

        for (var i = openAt; i < json.Length; i++)
        {
            var c = json[i];

            if (escaped)
            {
                escaped = false;
                continue;
            }

            if (inString)
            {
                if (c == '\\')
                {
                    escaped = true;
                    continue;
                }

                if (c == '"')
                {
                    inString = false;
                }

                continue;
            }

            if (c == '"')
            {
                inString = true;
                continue;
            }

            if (c == '{')
            {
                depth++;
                continue;
            }

            if (c == '}')
            {
                depth--;
                if (depth == 0)
                {
                    return i;
                }
            }
        }

        return -1;
    }
}
