using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MQTTBrokerService.Models;

namespace MQTTBrokerService.Configuration;

/// <summary>
/// Strongly-typed broker service configuration.
/// </summary>
public sealed class BrokerConfiguration
{
    // ── Event Grid namespace ──────────────────────────────────────────────────

    /// <summary>Fully-qualified Event Grid host name (e.g. myns.westus2.eventgrid.azure.net).</summary>
    public string NsHost { get; init; } = string.Empty;

    /// <summary>MQTT broker port (default 8883, TLS).</summary>
    public string Port { get; init; } = "8883";

    /// <summary>Event Grid REST API version used when querying client info.</summary>
    public string ApiVersion { get; init; } = "2023-12-15-preview";

    /// <summary>Local MQTT broker port.</summary>
    public int LocalBrokerPort { get; init; } = 1883;

    /// <summary>Port to listen on for MQTT over WebSockets.</summary>
    public int LocalBrokerWebSocketPort { get; init; } = 9001;

    /// <summary>How many times to retry an initial connection attempt.</summary>
    public int MaxConnectionRetries { get; init; } = 3;

    /// <summary>Seconds to wait between initial connection retry attempts.</summary>
    public int RetryDelaySeconds { get; init; } = 5;

    /// <summary>Per-attempt TCP connect timeout in seconds.</summary>
    public int ConnectTimeoutSeconds { get; init; } = 30;

    /// <summary>Polling interval (seconds) for the background connection monitor loop.</summary>
    public int ConnectionMonitorIntervalSeconds { get; init; } = 30;

    /// <summary>How many seconds before JWT expiry to proactively renew the connection.</summary>
    public int TokenRefreshMarginSeconds { get; init; } = 300;

    /// <summary>MQTT keep-alive interval in seconds.</summary>
    public int KeepAliveSeconds { get; init; } = 5;

    /// <summary>
    /// Use a clean (non-persistent) MQTT session.
    /// Default is <c>false</c> (persistent session).
    /// </summary>
    public bool CleanSession { get; init; } = false;

    /// <summary>
    /// MQTT session expiry interval in seconds.
    /// </summary>
    public int SessionExpirySeconds { get; init; } = 3600;

    /// <summary>Maximum number of messages to buffer while disconnected.</summary>
    public int MaxBufferedMessages { get; init; } = 1000;

    /// <summary>
    /// MQTT protocol version sent in the CONNECT packet.
    /// </summary>
    public string MqttProtocolVersion { get; init; } = "V500";

    // ── Logging ───────────────────────────────────────────────────────────────

    /// <summary>File log path.</summary>
    public string FileLogPath { get; init; } = string.Empty;

    /// <summary>Enable file log sink.</summary>
    public bool FileLoggingEnabled { get; init; } = true;

    /// <summary>Minimum log level: Verbose | Debug | Information | Warning | Error | Fatal.</summary>
    public string FileLogLevel { get; init; } = "Information";

    /// <summary>Enable the built-in browser log viewer.</summary>
    public bool WebSocketLoggingEnabled { get; init; } = false;

    /// <summary>HTTP port for the built-in browser log viewer.</summary>
    public int WebSocketPort { get; init; } = 5000;

    /// <summary>Maximum recent entries supplied to each new browser client on connect.</summary>
    public int WebSocketMaxRecentLogs { get; init; } = 100;

    // ── Token source mode ────────────────────────────────────────────────────

    /// <summary>
    /// Whether the worker authenticates to the broker with an access token.
    /// </summary>
    public bool UseAccessToken { get; init; } = true;

    // ── Dev mode ──────────────────────────────────────────────────────────────
    /// <summary>Token mode: "Dev" for self-signed JWTs, otherwise IdP.</summary>
    public string JwtMode { get; init; } = "Idp";

    /// <summary>"iss" claim for self-signed JWTs (e.g. the Event Grid namespace name). Required if JwtMode is Dev.</summary>
    public string DevJwtIssuer { get; init; } = string.Empty;

    /// <summary>Optional <c>kid</c> JWT header value for RS256 (empty = omit).</summary>
    public string DevJwtKid { get; init; } = string.Empty;

    /// <summary>PEM path of the RS256 signing key.</summary>
    public string DevJwtPrivateKeyPath { get; init; } = string.Empty;

    /// <summary>Self-signed JWT lifetime in seconds.</summary>
    public int DevJwtTokenLifetimeSeconds { get; init; } = 3600;

    /// <summary>If true, aud = broker origin + "/"; else origin only.</summary>
    public bool DevJwtAudienceIncludeTrailingSlash { get; init; } = true;

    // ── IDP / client-credentials (Event Grid MQTT) ────────────────────────────
    /// <summary>OAuth token endpoint for the client-credentials flow.</summary>
    public string TokenUrl { get; init; } = string.Empty;

    /// <summary>OAuth scope requested from the token endpoint.</summary>
    public string TokenScope { get; init; } = "eventgrid:*.read";

    /// <summary>SHA-1 thumbprint of the certificate used at the token endpoint.</summary>
    public string TokenCertThumbprint { get; init; } = string.Empty;
    /// <summary>Certificate store location: CurrentUser or LocalMachine.</summary>
    public string TokenCertStoreLocation { get; init; } = "LocalMachine";
    /// <summary>
    /// Upper bound, in seconds, for a token request; it is an int like the other timeouts, so a
    /// fractional value in configuration will not bind.
    /// </summary>
    public int TokenTimeoutSeconds { get; init; } = 60;
    /// <summary>
    /// Defaults to false, so token requests keep normal TLS validation unless configuration sets
    /// this explicitly.
    /// </summary>
    public bool TokenInsecure { get; init; } = false;

    // ── DeviceProvisioned (true) vs AgentInstalled (false) ─────────────────
    /// <summary>
    /// True for device-provisioned installs (default); false for agent-installed ones.
    /// </summary>
    public bool DeviceProvisioned { get; init; } = true;

    /// <summary>
    /// Whether reading the environment settings succeeded.
    /// </summary>
    public bool EnvironmentReadSucceeded { get; init; } = true;

    /// <summary>
    /// Event Grid client certificate SHA-1 thumbprint.
    /// </summary>
    public string CertThumbprint { get; init; } = string.Empty;

    /// <summary>
    /// Event Grid bridge MQTT client ID (device ID).
    /// </summary>
    public string ClientId { get; init; } = string.Empty;

    /// <summary>Resolved Event Grid host, when discovered.</summary>
    public string? ResolvedNsHost { get; set; }

    /// <summary>Effective EG host: the resolved host if set, else <see cref="NsHost"/>.</summary>
    public string EffectiveHost => ResolvedNsHost ?? NsHost;

    /// <summary>Alias for ClientId.</summary>
    public string DeviceId => ClientId;

    /// <summary>
    /// Topic filters to subscribe to.
    /// </summary>
    public List<TopicSubscription> SubscriptionTopics { get; init; } = new();

    /// <summary>
    /// Network environment name (default Production).
    /// </summary>
    public string NetworkEnvironment { get; init; } = "Production";

    /// <summary>
    /// Backing field for the write-only EnvironmentCertificateFingerprint property. It starts as an
    /// empty string, so a configuration without that key leaves it empty rather than null.
    /// </summary>
    private readonly string _environmentCertificateFingerprint = string.Empty;

    /// <summary>Identity provider host.</summary>
    public string IdpHost { get; init; } = string.Empty;

    /// <summary>
    /// Init-only setter with no getter, so configuration binding and object initializers can supply
    /// the value, but other classes cannot read it back through this property. Only code inside
    /// this class sees the stored fingerprint. This is also why the value does not appear when the
    /// configuration object is serialized.
    /// </summary>
    public string EnvironmentCertificateFingerprint {
        init => _environmentCertificateFingerprint = value;
    }
}
