/*
 * Gets an OAuth2 client-credentials access token by posting a form to a token endpoint over TLS,
 * presenting a client certificate taken from the personal (My) certificate store, then decodes the
 * returned JWT to read its sub, first aud and exp values. RequestAccessTokenAsync checks the
 * request and then calls LoadCertificate, which filters candidates through SafeHasPrivateKey and
 * HasClientAuthEku. It then builds a per-call HttpClient around the chosen certificate and turns
 * the JSON response into a JwtAccessTokenResult. Invalid requests throw; a missing certificate,
 * transport errors, timeouts, non-success statuses and unusable tokens are written to the optional
 * log callback and return null.
 */
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.IdentityModel.Tokens.Jwt;

namespace MQTTBrokerService.GatewayOnboarding;

/// <summary>
/// Url and ClientId must be non-blank, and at least one of Thumbprint or SubjectContains must be
/// set, or RequestAccessTokenAsync throws ArgumentException.
/// </summary>
public sealed class JwtAccessTokenRequest
{
    public string Url { get; init; } = string.Empty;
    public string ClientId { get; init; } = string.Empty;
    /// <summary>
    /// A null or blank Scope leaves the scope parameter out of the form body entirely.
    /// </summary>
    public string? Scope { get; init; } = string.Empty;

    // Client certificate location
    public string? Thumbprint { get; init; }
    /// <summary>
    /// Used only when Thumbprint is blank; it is matched case-insensitively as a substring of the
    /// certificate Subject, so a short value can match several certificates.
    /// </summary>
    public string? SubjectContains { get; init; }
    /// <summary>
    /// Any value other than LocalMachine, compared case-insensitively, selects CurrentUser,
    /// including misspellings.
    /// </summary>
    public string StoreLocation { get; init; } = "LocalMachine"; // or CurrentUser

    /// <summary>
    /// Becomes HttpClient.Timeout for the POST; HttpClient rejects zero or negative values with an
    /// exception when the timeout is assigned.
    /// </summary>
    public int TimeoutSeconds { get; init; } = 60;

    // Diagnostics only: if true, disables server cert validation
    public bool Insecure { get; init; } = false;
}

/// <summary>
/// Username is the JWT sub claim, Audience its first aud value or empty, and ExpiresAt comes from
/// exp or a ten-minute fallback.
/// </summary>
public sealed class JwtAccessTokenResult
{
    public string AccessToken { get; }
    public string Username { get; }
    public string Audience { get; }
    public DateTimeOffset ExpiresAt { get; }
    public JwtAccessTokenResult(string accessToken, string username, string audience, DateTimeOffset expiresAt)
    {
        AccessToken = accessToken;
        Username = username;
        Audience = audience;
        ExpiresAt = expiresAt;
    }
}

public static class JwtAccessTokenClient
{
    // Throws on an invalid request; otherwise returns null on failure and logs details via log callback
    public static async Task<JwtAccessTokenResult?> RequestAccessTokenAsync(
        JwtAccessTokenRequest request,
        Action<string>? log = null,
        CancellationToken cancellationToken = default)
    {
        // Argument checks run before any store or network access, so a malformed request fails
        // with an exception instead of the null used for runtime failures.
        if (string.IsNullOrWhiteSpace(request.Url))
            throw new ArgumentException("Token endpoint URL is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.ClientId))
            throw new ArgumentException("ClientId is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.Thumbprint) && string.IsNullOrWhiteSpace(request.SubjectContains))
            throw new ArgumentException("Either Thumbprint or SubjectContains must be provided to locate the client certificate.", nameof(request));

        // LoadCertificate has already logged the specific reason; this message restates the filter
        // that was applied.
        X509Certificate2? cert = LoadCertificate(request, log);
        if (cert is null)
        {
            log?.Invoke("[JwtAccessTokenClient] Client certificate not found in the specified store with a private key and Client Authentication EKU.");
            return null;
        }

        log?.Invoke($"[JwtAccessTokenClient] Using cert Subject: {cert.Subject}");
        log?.Invoke($"[JwtAccessTokenClient] Thumbprint: {cert.Thumbprint}");
        log?.Invoke($"[JwtAccessTokenClient] Store: {request.StoreLocation}\\My");

        // ClientCertificateOption.Manual makes the handler offer only the certificate added below,
        // and only TLS 1.2 and 1.3 are negotiated.
        var handler = new HttpClientHandler
        {
            SslProtocols = System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13,
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            // IMPORTANT: use explicit client cert from store
            ClientCertificateOptions = ClientCertificateOption.Manual,
        };

        handler.ClientCertificates.Add(cert);

        // Only when Insecure is set does the handler accept any server certificate, and the
        // warning makes such runs visible in the log.
        if (request.Insecure)
        {
            handler.ServerCertificateCustomValidationCallback = static (_, __, ___, ____) => true;
            log?.Invoke("[JwtAccessTokenClient] INSECURE: Skipping server certificate validation.");
        }

        // The client and its handler are created per call and disposed when the method returns, so
        // every request opens a new connection.
        using var http = new HttpClient(handler)
        {
            Timeout = TimeSpan.FromSeconds(request.TimeoutSeconds)
        };

        // Keep requests on HTTP/1.1, like a "normal" HTTP/1.1 POST.
        http.DefaultRequestVersion = new Version(1, 1);
        // Pairing version 1.1 with RequestVersionOrLower prevents an upgrade to HTTP/2 or HTTP/3.
        http.DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrLower;

        // The form is built by hand with each value URL-encoded; for ClientId "gw 01" and no Scope
        // the body is grant_type=client_credentials&client_id=gw+01.
        var formBuilder = new StringBuilder();
        formBuilder.Append("grant_type=client_credentials");
        formBuilder.Append("&client_id=").Append(WebUtility.UrlEncode(request.ClientId));
        if (!string.IsNullOrWhiteSpace(request.Scope))
        {
            formBuilder.Append("&scope=").Append(WebUtility.UrlEncode(request.Scope));
        }

        string formBody = formBuilder.ToString();
        using var content = new StringContent(formBody, Encoding.UTF8, "application/x-www-form-urlencoded");

        HttpResponseMessage resp;
        try
        {
            log?.Invoke($"[JwtAccessTokenClient] POST {request.Url}");
            log?.Invoke($"[JwtAccessTokenClient] Request body: {formBody}");

            // Cancellation by the caller propagates as an exception, because the catch below
            // filters it out; only the HttpClient timeout is turned into null.
            resp = await http.PostAsync(request.Url, content, cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            // DNS, connection and TLS handshake failures end up here; the message, the inner
            // exception and any status are logged before returning null.
            log?.Invoke($"[JwtAccessTokenClient] HttpRequestException: {ex.Message}");
            if (ex.InnerException is not null)
                log?.Invoke($"[JwtAccessTokenClient] Inner Exception: {ex.InnerException.GetType().Name}: {ex.InnerException.Message}");
            if (ex.StatusCode is not null)
                log?.Invoke($"[JwtAccessTokenClient] StatusCode: {ex.StatusCode}");

            // TLS problems show their real reason in the Inner Exception line above.
            return null;
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // HttpClient.Timeout elapsed; a cancellation by the caller still reaches the caller.
            log?.Invoke($"[JwtAccessTokenClient] Token endpoint did not answer within {request.TimeoutSeconds} s.");
            return null;
        }

        // The body is read before the status check so that error responses can be logged verbatim.
        string body = await resp.Content.ReadAsStringAsync(cancellationToken);

        log?.Invoke($"[JwtAccessTokenClient] HTTP {(int)resp.StatusCode} {resp.ReasonPhrase}");

        // Any non-2xx status returns null after logging the body; there is no retry.
        if (!resp.IsSuccessStatusCode)
        {
            log?.Invoke("[JwtAccessTokenClient] Token endpoint returned non-success response:");
            log?.Invoke(body);
            return null;
        }

        // Extract access_token from response
        try
        {
            // A JSON syntax error, a non-string access_token or a malformed JWT throws inside this
            // try, and the final catch turns it into a logged null.
            using var doc = JsonDocument.Parse(body);
            // The root must be a JSON object; any other root makes TryGetProperty throw, which the
            // outer catch also handles.
            if (!doc.RootElement.TryGetProperty("access_token", out var accessTokenElement))
            {
                log?.Invoke("[JwtAccessTokenClient] access_token not found in response.");
                return null;
            }

            string? accessTokenStr = accessTokenElement.GetString();
            if (string.IsNullOrWhiteSpace(accessTokenStr))
            {
                log?.Invoke("[JwtAccessTokenClient] access_token is empty.");
                return null;
            }

            // Parse JWT and extract sub claim (username) and other details
            var tokenHandler = new JwtSecurityTokenHandler();
            // ReadJwtToken only decodes the header and payload without checking the signature or
            // lifetime, so the claims are used exactly as the endpoint sent them.
            var token = tokenHandler.ReadJwtToken(accessTokenStr);

            // Detailed diagnostic logging for JWT
            log?.Invoke($"[JwtAccessTokenClient] ===== Decoded JWT Payload =====");
            log?.Invoke($"[JwtAccessTokenClient]   iss (Issuer):    {token.Issuer ?? "(not set)"}");
            log?.Invoke($"[JwtAccessTokenClient]   sub (Subject):   {token.Subject ?? "(not set)"}");
            log?.Invoke($"[JwtAccessTokenClient]   aud (Audience):  {string.Join(", ", token.Audiences)}");

            var clientIdClaim = token.Claims.FirstOrDefault(c => c.Type == "client_id");
            if (clientIdClaim is not null)
            {
                log?.Invoke($"[JwtAccessTokenClient]   client_id:       {clientIdClaim.Value}");
            }

            // exp claim (expiration time)
            DateTimeOffset expiresAt = DateTimeOffset.UtcNow.AddMinutes(10); // fallback
            var expClaim = token.Claims.FirstOrDefault(c => c.Type == "exp");
            // exp holds seconds since the Unix epoch; a missing or non-numeric exp keeps the
            // fallback of ten minutes from now.
            if (expClaim is not null && long.TryParse(expClaim.Value, out long expUnix))
            {
                expiresAt = DateTimeOffset.FromUnixTimeSeconds(expUnix);
                log?.Invoke($"[JwtAccessTokenClient]   exp (Expires):   {expiresAt:u} ({expClaim.Value})");
            }

            // iat claim (issued at)
            var iatClaim = token.Claims.FirstOrDefault(c => c.Type == "iat");
            // iat is only logged and does not affect the result.
            if (iatClaim is not null && long.TryParse(iatClaim.Value, out long iatUnix))
            {
                var iatTime = DateTimeOffset.FromUnixTimeSeconds(iatUnix);
                log?.Invoke($"[JwtAccessTokenClient]   iat (Issued At): {iatTime:u} ({iatClaim.Value})");
            }

            // jti claim (JWT ID)
            var jtiClaim = token.Claims.FirstOrDefault(c => c.Type == "jti");
            if (jtiClaim is not null)
            {
                log?.Invoke($"[JwtAccessTokenClient]   jti (JWT ID):    {jtiClaim.Value}");
            }

            // scope claim
            var scopeClaim = token.Claims.FirstOrDefault(c => c.Type == "scope");
            if (scopeClaim is not null)
            {
                log?.Invoke($"[JwtAccessTokenClient]   scope:           {scopeClaim.Value}");
            }

            // Header information
            if (token.Header.TryGetValue("kid", out var kid))
            {
                log?.Invoke($"[JwtAccessTokenClient]   kid (Key ID):    {kid}");
            }
            log?.Invoke($"[JwtAccessTokenClient]   alg (Algorithm): {token.SignatureAlgorithm}");
            log?.Invoke($"[JwtAccessTokenClient] ===================================");

            // sub is required because it becomes the result's Username, so a token without it is
            // rejected even though the endpoint issued it.
            string username = token.Subject;
            if (string.IsNullOrWhiteSpace(username))
            {
                log?.Invoke("[JwtAccessTokenClient] ERROR: JWT is missing 'sub' claim required by Azure Event Grid.");
                log?.Invoke("[JwtAccessTokenClient] Contact IDP team to add 'sub' claim to JWT tokens.");
                return null;
            }

            // Extract audience from JWT claims
            string audience = token.Audiences.FirstOrDefault() ?? string.Empty;
            // Only the first aud value is kept; a missing audience produces a warning rather than
            // a failure and leaves Audience empty.
            if (string.IsNullOrWhiteSpace(audience))
            {
                log?.Invoke("[JwtAccessTokenClient] WARNING: JWT is missing 'aud' claim. Event Grid host will need to be configured separately.");
            }

            return new JwtAccessTokenResult(accessTokenStr, username, audience, expiresAt);
        }
        catch (Exception ex)
        {
            log?.Invoke($"[JwtAccessTokenClient] Exception while parsing JWT: {ex.GetType().Name}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Opens the My store of the chosen location read-only and selects candidates by normalized
    /// thumbprint or by subject substring. It returns the qualifying candidate with the latest
    /// NotAfter, or null. OpenExistingOnly makes a missing store throw instead of being created,
    /// and that exception is not caught here.
    /// </summary>
    private static X509Certificate2? LoadCertificate(JwtAccessTokenRequest request, Action<string>? log)
    {
        var location = request.StoreLocation.Equals("LocalMachine", StringComparison.OrdinalIgnoreCase)
            ? StoreLocation.LocalMachine
            : StoreLocation.CurrentUser;

        using var store = new X509Store(StoreName.My, location);
        store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);

        X509Certificate2Collection found;

        // The thumbprint takes precedence when both selectors are set.
        if (!string.IsNullOrWhiteSpace(request.Thumbprint))
        {
            string tp = NormalizeThumbprint(request.Thumbprint!);
            // validOnly false keeps expired or untrusted certificates as candidates; only the
            // private-key and EKU filters below narrow the set.
            found = store.Certificates.Find(X509FindType.FindByThumbprint, tp, validOnly: false);
        }
        else if (!string.IsNullOrWhiteSpace(request.SubjectContains))
        {
            string match = request.SubjectContains!;
            var col = store.Certificates
                .Where(c => c.Subject.IndexOf(match, StringComparison.OrdinalIgnoreCase) >= 0);
            found = new X509Certificate2Collection(col.ToArray());
        }
        else
        {
            log?.Invoke("[JwtAccessTokenClient] No thumbprint or subject configured for token client certificate lookup.");
            return null;
        }

        // Only certs that:
        //  - actually have the private key
        //  - include Client Authentication EKU (1.3.6.1.5.5.7.3.2)
        // The one that expires last wins.
        var best = found
            .Where(ct => SafeHasPrivateKey(ct) && HasClientAuthEku(ct))
            .OrderByDescending(c => c.NotAfter)
            .FirstOrDefault();

        if (best is null)
        {
            log?.Invoke("[JwtAccessTokenClient] No certificate in store satisfied: has private key + Client Authentication EKU.");
            return null;
        }

        // Of two qualifying matches, one expiring next month and one next year, the one expiring
        // next year is returned.
        return best;
    }

    /// <summary>
    /// Reading HasPrivateKey can throw for some certificates; any exception counts as having no
    /// key, so one bad entry does not stop the search.
    /// </summary>
    private static bool SafeHasPrivateKey(X509Certificate2 c)
    {
        try { return c.HasPrivateKey; }
        catch { return false; }
    }

    /// <summary>
    /// Gathers the OIDs from every enhanced key usage extension and requires the client
    /// authentication OID. A certificate with no EKU extension is rejected, and any exception
    /// counts as false.
    /// </summary>
    private static bool HasClientAuthEku(X509Certificate2 c)
    {
        try
        {
            var ekus = c.Extensions.OfType<X509EnhancedKeyUsageExtension>()
                .SelectMany(x => x.EnhancedKeyUsages.Cast<System.Security.Cryptography.Oid>())
                .Select(o => o?.Value);

            return ekus.Any(v => v == "1.3.6.1.5.5.7.3.2");
        }
        catch { return false; }
    }

    /// <summary>
    /// Strips spaces and colons and upper-cases the rest, so "ab:cd 12" becomes "ABCD12"; all other
    /// characters pass through unchanged.
    /// </summary>
    private static string NormalizeThumbprint(string s)
    {
        var sb = new StringBuilder(s.Length);
        foreach (char ch in s)
        {
            if (ch is ' ' or ':') continue;
            sb.Append(char.ToUpperInvariant(ch));
        }
        return sb.ToString();
    }
}
