using System.IdentityModel.Tokens.Jwt;
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.IdentityModel.Tokens;
using MQTTBrokerService.GatewayOnboarding;

namespace MQTTBrokerService.Auth;

/// <summary>
/// Self-signed JWT provider for local debugging without IdP.
/// Signs tokens with a local private key (RS256).
/// Issuer, Subject, and Audience are all required; pass the appropriate values for the environment.
/// </summary>
public static class SelfSignedJwtTokenProvider
{
    /// <summary>
    /// Mint a self-signed RS256 JWT suitable for local debugging against MQTT brokers that accept development tokens.
    /// </summary>
    /// <param name="issuer">Required issuer claim value (e.g., configuration-defined issuer identifier).</param>
    /// <param name="subject">Required subject claim value representing the device client identifier to assert.</param>
    /// <param name="namespaceHost">Fully-qualified hostname of the MQTT broker that will validate the token (required).</param>
    /// <param name="kid">Key identifier matching the signing key used for RS256 JWT signing.</param>
    /// <param name="privateKeyPath">Absolute file path to the RSA private key in PKCS#8 PEM format.</param>
    /// <param name="tokenLifeSeconds">Token lifetime in seconds (minimum 60; defaults to 3600).</param>
    /// <param name="includeTrailingSlashAudience">Whether the audience claim should include a trailing slash variant of the namespace host (default true).</param>
    /// <returns>A structured token result containing the JWT string, client identifier, audience, and expiration timestamp.</returns>
    public static JwtAccessTokenResult Generate(
        string issuer,
        string subject,
        string namespaceHost,
        string kid,
        string privateKeyPath,
        int tokenLifeSeconds = 3600,
        bool includeTrailingSlashAudience = true)
    {
        // All string inputs are checked before any file is read, so a blank argument fails fast
        // with ArgumentException.
        if (string.IsNullOrWhiteSpace(issuer)) throw new ArgumentException("Issuer is required.", nameof(issuer));
        if (string.IsNullOrWhiteSpace(subject)) throw new ArgumentException("Subject is required.", nameof(subject));
        if (string.IsNullOrWhiteSpace(namespaceHost)) throw new ArgumentException("NamespaceHost is required.", nameof(namespaceHost));
        if (string.IsNullOrWhiteSpace(kid)) throw new ArgumentException("kid is required.", nameof(kid));
        if (string.IsNullOrWhiteSpace(privateKeyPath)) throw new ArgumentException("PrivateKeyPath is required.", nameof(privateKeyPath));

        // Lifetimes below 60 seconds are raised to 60 instead of rejected. There is no upper cap
        // here, though the loader clamps to 86400.
        if (tokenLifeSeconds < 60) tokenLifeSeconds = 60;

        // Load RSA private key (expect PKCS#8 PEM). We intentionally do NOT support the old "RSA_PRIVATE_KEY_B64" env var path
        // to prevent accidental or malicious in-memory redirection.
        var pem = File.ReadAllText(privateKeyPath);
        // The RSA key is disposed on return, after WriteToken has signed. Signature providers are
        // not cached, so a later call never reuses one that holds this disposed key.
        using var rsa = RSA.Create();
        rsa.ImportFromPem(pem);

        var key = new RsaSecurityKey(rsa) { KeyId = kid };
        var creds = new SigningCredentials(key, SecurityAlgorithms.RsaSha256)
        {
            CryptoProviderFactory = new CryptoProviderFactory { CacheSignatureProviders = false }
        };

        var now = DateTimeOffset.UtcNow;
        var exp = now.AddSeconds(tokenLifeSeconds);

        var payload = new JwtPayload
        {
            { "iss", issuer },
            { "sub", subject },
            { "iat", now.ToUnixTimeSeconds() },
            { "nbf", now.ToUnixTimeSeconds() },
            { "exp", exp.ToUnixTimeSeconds() }
        };

        // Azure requires NamespaceHost as audience match
        if (includeTrailingSlashAudience)
        {
            // Provide both variants
            payload.Add("aud", new[] { namespaceHost, namespaceHost + "/" });
        }
        else
        {
            payload.Add("aud", namespaceHost);
        }

        var header = new JwtHeader(creds);
        // The kid is set explicitly, in addition to the KeyId on the signing key, so the header
        // always carries the configured value.
        header["kid"] = kid;

        var token = new JwtSecurityToken(header, payload);
        var handler = new JwtSecurityTokenHandler();
        var jwt = handler.WriteToken(token);

        // The returned expiry is the exact exp time. It still holds sub-seconds that were dropped
        // from the claim.
        return new JwtAccessTokenResult(jwt, subject, namespaceHost, exp);
    }

}
