/*
 * Builds one BrokerConfiguration from an IConfiguration together with a network environment
 * provider and a certificate provider, and Validate reports soft warnings on the result. Load
 * reads the environment first. It then reads numeric, boolean and string settings through GetInt,
 * GetBool and GetString, which fall back to defaults on missing or unparsable values.
 * Dev:UseAccessToken and Dev:Jwt:Mode pick one of three authentication paths: a SelfSigned JWT, an
 * IdP JWT backed by a token certificate, or direct X.509. Each path fills in the namespace host,
 * thumbprints, token URL and client id. Topic subscriptions are read last from indexed
 * Subscriptions:Topics entries.
 */
using Microsoft.Extensions.Configuration;
using MQTTBrokerService.Certificates;
using MQTTBrokerService.Models;

namespace MQTTBrokerService.Configuration;

/// <summary>
/// Holds no state of its own, so each Load call asks the providers again for the environment and
/// the certificate, and results can differ between calls if those sources change.
/// </summary>
public static class BrokerConfigurationLoader
{
    /// <summary>
    /// The logCallback receives (message, level) and may be null, in which case logging is skipped.
    /// The environmentProvider and certificateProvider parameters default to the disk-backed and
    /// certificate-store-backed providers when not supplied.
    /// </summary>
    public static BrokerConfiguration Load(
        IConfiguration configuration,
        Action<string, string>? logCallback = null,
        INetworkEnvironmentProvider? environmentProvider = null,
        ICertificateProvider? certificateProvider = null)
    {
        // Wraps the optional callback so the code below can log without checking for it; a null
        // logCallback turns every log call into a no-op.
        void log(string message, string level = "INFO") => logCallback?.Invoke(message, level);

        // Use dependency injection with defaults for backward compatibility
        environmentProvider ??= new DefaultNetworkEnvironmentProvider();
        // A caller that passes both providers can run Load without reading disk or certificate
        // stores; a provider left null gets its default.
        certificateProvider ??= new DefaultCertificateProvider();

        // A failed environment read does not stop loading: the environment becomes "Production"
        // and the fingerprint and IdP host become empty. Idp mode then has no thumbprint unless
        // Dev:CertThumbprint supplies one.
        var env = environmentProvider.GetEnvironment();
        var networkEnvironment = env.Success ? env.Environment : "Production";
        var environmentFingerprint = env.Success ? env.CertificateFingerprint : string.Empty;
        var idpHost = env.Success ? env.IdpHost : string.Empty;

        // GetString returns the default for a missing, empty or whitespace-only value, so "  "
        // here yields "2023-12-15-preview".
        var apiVersion = GetString(configuration, "Cloud:ApiVersion", "2023-12-15-preview");

        // Azure Event Grid MQTT standard port (constant across all environments)
        var port = GetString(configuration, "Cloud:Port", "8883");

        // GetInt clamps parsed values into the range and uses the default only when parsing fails:
        // "70000" becomes 65535, "0" becomes 1, and "abc" becomes 1883.
        var localBrokerPort = GetInt(configuration, "LocalBroker:Port", 1883, 1, 65535);
        var localBrokerWebSocketPort = GetInt(configuration, "LocalBroker:WebSocketPort", 9001, 1, 65535);

        // Clamped to 1..100, so 50 loads as 50 but still draws a warning from Validate, which
        // flags anything above 10.
        var maxRetries = GetInt(configuration, "Connection:MaxRetries", 3, 1, 100);
        var retryDelaySeconds = GetInt(configuration, "Connection:RetryDelaySeconds", 5, 1, 600);
        var connectTimeoutSeconds = GetInt(configuration, "Connection:ConnectTimeoutSeconds", 30, 5, 300);
        var connectionMonitorInterval = GetInt(configuration, "Connection:MonitorIntervalSeconds", 30, 1, 3600);
        var tokenRefreshMargin = GetInt(configuration, "Connection:TokenRefreshMarginSeconds", 300, 30, 1800);
        // The floor and the default are both 5, so a configured 2 loads as 5; Validate's check for
        // values under 5 only matters for configurations built or changed outside Load.
        var keepAliveSeconds = GetInt(configuration, "Connection:KeepAliveSeconds", 5, 5, 600);
        var cleanSession = GetBool(configuration, "Connection:CleanSession", false);
        // Clamped to 0..3600, so a configured 7200 loads as 3600, the same ceiling that Validate
        // checks.
        var sessionExpirySeconds = GetInt(configuration, "Connection:SessionExpirySeconds", 3600, 0, 3600);
        var maxBufferedMessages = GetInt(configuration, "Connection:MaxBufferedMessages", 1000, 1, 10000);

        // MQTT Protocol Version: V311 = MQTT 3.1.1, V500 = MQTT 5.0
        var mqttProtocolVersionRaw = GetString(configuration, "Mqtt:ProtocolVersion", "V500");
        // The match is exact and case-sensitive: "V311" and "V500" pass through, while "v311", "5"
        // or any other text becomes "V500".
        var mqttProtocolVersion = mqttProtocolVersionRaw switch
        {
            "V311" or "V500" => mqttProtocolVersionRaw,
            _ => "V500" // Default to V500 for invalid values
        };

        // File Logging Configuration
        // Default path matches Go Main
        var fileLogPath = GetString(configuration, "FileLogging:LogPath", @"C:\ProgramData\ValviRel Health\MQTT\logs\")
            + $"edgebroker_{DateTime.UtcNow:yyyyMMdd_HHmmss}.log";
        // The log path above is the configured directory with a timestamped file name joined by
        // plain concatenation, so the directory needs a trailing separator, and each Load call
        // produces a new file name.
        var fileLoggingEnabled = GetBool(configuration, "FileLogging:Enabled", true);
        var fileLogLevel = GetString(configuration, "FileLogging:LogLevel", "Information");

        // WebSocket Logging Configuration
        var webSocketLoggingEnabled = GetBool(configuration, "WebSocketLogging:Enabled", false);
        // Unlike the broker ports, this port's floor is 1024, so a configured 80 loads as 1024.
        var webSocketPort = GetInt(configuration, "WebSocketLogging:Port", 5000, 1024, 65535);
        var webSocketMaxRecentLogs = GetInt(configuration, "WebSocketLogging:MaxRecentLogs", 100, 10, 1000);

        // Development Authentication Configuration
        var useAccessToken = GetBool(configuration, "Dev:UseAccessToken", true);
        // Any text other than a case-insensitive "SelfSigned", including a misspelling, becomes
        // "Idp", so a typo quietly selects the IdP path.
        var jwtModeRaw = GetString(configuration, "Dev:Jwt:Mode", "Idp");
        // Coerce to canonical 'Idp' or 'SelfSigned' (case-insensitive input)
        var jwtMode = jwtModeRaw.Equals("SelfSigned", StringComparison.OrdinalIgnoreCase) ? "SelfSigned" : "Idp";
        var tokenScope = GetString(configuration, "Auth:Scope", "eventgrid:*.read");
        // Stays empty except in Idp mode, where it takes the environment fingerprint or the
        // Dev:CertThumbprint override; DeviceIdentity uses it in preference to CertThumbprint
        // whenever it is non-empty.
        var tokenCertThumbprint = string.Empty;
        var tokenCertStoreLocation = GetString(configuration, "Auth:StoreLocation", "LocalMachine");
        var tokenTimeoutSeconds = GetInt(configuration, "Auth:TimeoutSeconds", 60, 1, 600);
        var tokenInsecure = GetBool(configuration, "Auth:InsecureSkipTls", false);
        var tokenUrl = string.Empty;
        // Only the Idp path sets this to false; the SelfSigned and X.509 paths throw when their
        // required inputs are missing.
        var deviceProvisioned = true;
        // Each of the three branches below assigns these three locals, and the compiler's
        // definite-assignment check enforces that before the return.
        string namespaceHost;
        string certThumbprint;
        string clientId;

        if (useAccessToken)
        {
            if (jwtMode == "SelfSigned")
            {
                // SelfSigned mode: Use local JWT generation (no certificate loading)
                namespaceHost = GetString(configuration, "Dev:NamespaceHost", "");
                // Whitespace counts as missing, because GetString has already mapped it to the
                // empty default.
                if (string.IsNullOrWhiteSpace(namespaceHost))
                {
                    throw new InvalidOperationException("Dev:NamespaceHost is required when Dev:UseAccessToken=true and Dev:Jwt:Mode=SelfSigned");
                }

                // ClientId resolution order:
                //   1. Dev:ClientId override (dev-only, wins when set).
                //   2. System:Name from Companion.ini (exposed via
                //      NetworkEnvironmentResult.DeviceId).
                var devClientIdOverride = GetString(configuration, "Dev:ClientId", "");
                if (!string.IsNullOrWhiteSpace(devClientIdOverride))
                {
                    clientId = devClientIdOverride;
                    log($"Using Dev:ClientId override: {clientId}", "WARN");
                }
                else if (!string.IsNullOrWhiteSpace(env.DeviceId))
                {
                    // The null-forgiving operator rests on the IsNullOrWhiteSpace check just
                    // above.
                    clientId = env.DeviceId!;
                    log($"Using ClientId from Companion.ini (System:Name): {clientId}", "INFO");
                }
                else
                {
                    // Also reached when the environment read failed, because
                    // NetworkEnvironmentResult.CreateError always leaves DeviceId null.
                    throw new InvalidOperationException(
                        "Dev:ClientId is required when Dev:UseAccessToken=true and Dev:Jwt:Mode=SelfSigned " +
                        "and no environment device id is available");
                }

                // Cleared so SelfSigned mode carries no IdP URL or token certificate into
                // BrokerConfiguration; Validate does not check them in this mode.
                tokenUrl = string.Empty;                // Not used in SelfSigned mode
                tokenCertThumbprint = string.Empty;     // Not used in SelfSigned mode
                certThumbprint = string.Empty;
            }
            else
            {
                // Idp mode: Use IdP server with certificate loading
                var derivedTokenUrl = !string.IsNullOrWhiteSpace(idpHost)
                    ? $"https://{idpHost}/connect/mtls/token"
                    : "https://idp.broker-stage.example/connect/mtls/token";

                // A non-blank override replaces the whole URL derived from the environment's IdP
                // host, or from the built-in fallback host when none was read; no path is appended
                // to it.
                var tokenUrlOverride = GetString(configuration, "Dev:TokenUrl", "");
                if (!string.IsNullOrWhiteSpace(tokenUrlOverride))
                {
                    tokenUrl = tokenUrlOverride;
                    log("Using Dev override for TokenUrl", "WARN");
                }
                else
                {
                    tokenUrl = derivedTokenUrl;
                }

                // The environment fingerprint is the default token certificate; it is empty when
                // the environment read failed.
                tokenCertThumbprint = environmentFingerprint;

                var tokenThumbprintOverride = GetString(configuration, "Dev:CertThumbprint", "");
                if (!string.IsNullOrWhiteSpace(tokenThumbprintOverride))
                {
                    tokenCertThumbprint = tokenThumbprintOverride;
                    log("Using Dev override for CertThumbprint", "WARN");
                }

                if (!string.IsNullOrWhiteSpace(tokenCertThumbprint))
                {
                    // Load certificate using DI dependency
                    var certResult = certificateProvider.LoadCertificate(tokenCertThumbprint, tokenCertStoreLocation);
                    // On success the client id is the CN the provider extracted. With
                    // DefaultCertificateProvider that id is empty when the subject has no usable
                    // CN, and this path does not reject an empty id.
                    if (certResult.Success)
                    {
                        clientId = certResult.ClientId;
                        log("Extracted Client ID from certificate CN: " + clientId, "INFO");
                    }
                    else
                    {
                        // Startup continues unprovisioned (local broker only)
                        // instead of failing.
                        clientId = string.Empty;
                        // An unloadable certificate does not throw here. The client id stays empty
                        // and DeviceProvisioned becomes false, while the token URL and token
                        // thumbprint keep their values.
                        deviceProvisioned = false;
                        log($"Could not load certificate with thumbprint {tokenCertThumbprint} for JWT authentication: {certResult.ErrorMessage}. " +
                            "Running local-broker-only until the device is provisioned.", "WARN");
                    }
                }
                else
                {
                    // Same unprovisioned path as above: no thumbprint is available.
                    clientId = string.Empty;
                    deviceProvisioned = false;
                    log("Certificate thumbprint not found in environment configuration and no Dev:CertThumbprint override provided. " +
                        "Device is not provisioned; running local-broker-only.", "WARN");
                }

                // Idp mode leaves the namespace host empty and never reads Dev:NamespaceHost.
                namespaceHost = string.Empty;
                certThumbprint = string.Empty;
            }
        }
        else
        {
            // X.509 Development Mode - direct certificate authentication
            namespaceHost = GetString(configuration, "Dev:NamespaceHost", "");
            if (string.IsNullOrWhiteSpace(namespaceHost))
            {
                throw new InvalidOperationException("Dev:NamespaceHost is required when Dev:UseAccessToken=false (X.509 development mode)");
            }

            // Unlike Idp mode, X.509 mode takes its thumbprint only from Dev:CertThumbprint and
            // never from the environment fingerprint.
            var specificCertThumbprint = GetString(configuration, "Dev:CertThumbprint", "");
            certThumbprint = specificCertThumbprint;
            // No `?? ""` fallback - GetString already enforces the contract
            if (string.IsNullOrWhiteSpace(specificCertThumbprint))
            {
                throw new InvalidOperationException("Dev:CertThumbprint is required when Dev:UseAccessToken=false (X.509 development mode)");
            }

            // Load certificate using DI dependency
            var certResult = certificateProvider.LoadCertificate(specificCertThumbprint, tokenCertStoreLocation);
            // Here a load failure throws instead of marking the device unprovisioned.
            if (!certResult.Success)
            {
                throw new InvalidOperationException($"Could not load certificate with thumbprint {specificCertThumbprint} for X.509 authentication: {certResult.ErrorMessage}");
            }

            // May be empty when the certificate subject has no usable CN; then the Dev:ClientId
            // override below supplies the id, or ClientId stays empty.
            var clientIdFromCertCN = certResult.ClientId;

            // Prefer Dev:ClientId override, but if missing fallback to cert CN.
            var devClientIdOverride = GetString(configuration, "Dev:ClientId", "");
            if (!string.IsNullOrWhiteSpace(devClientIdOverride))
            {
                clientId = devClientIdOverride;
                log($"Using Dev:ClientId override: {clientId} (cert CN: {clientIdFromCertCN})", "WARN");
            }
            else
            {
                clientId = clientIdFromCertCN;
                log("Using ClientId from certificate CN: " + clientId, "INFO");
            }

            // With tokenCertThumbprint cleared, DeviceIdentity falls back to certThumbprint in
            // this mode.
            tokenUrl = string.Empty;                // Not used in X.509 development mode
            tokenCertThumbprint = string.Empty;     // Not used in X.509 development mode
        }

        // Load topics from the Subscriptions:Topics:{index} entries
        var topics = LoadTopics(configuration);

        // Dev:Jwt values are read in every mode, and the token lifetime is clamped to 60..86400
        // seconds. In SelfSigned mode only Validate checks that issuer, kid and key path are set,
        // and it warns instead of throwing.
        return new BrokerConfiguration
        {
            // Fields loaded from configuration
            NsHost = namespaceHost,
            Port = port,                                            // From Cloud:Port or default "8883"
            ApiVersion = apiVersion,

            // LocalBroker Configuration (Port 1883 = standard MQTT, same as Go Main)
            LocalBrokerPort = localBrokerPort,                      // Default: 1883
            LocalBrokerWebSocketPort = localBrokerWebSocketPort,    // Default: 9001

            MaxConnectionRetries = maxRetries,
            RetryDelaySeconds = retryDelaySeconds,
            ConnectTimeoutSeconds = connectTimeoutSeconds,
            ConnectionMonitorIntervalSeconds = connectionMonitorInterval,
            TokenRefreshMarginSeconds = tokenRefreshMargin,

            // MQTT session behavior
            KeepAliveSeconds = keepAliveSeconds,
            CleanSession = cleanSession,
            SessionExpirySeconds = sessionExpirySeconds,
            MaxBufferedMessages = maxBufferedMessages,

            // MQTT Protocol Version (V311 for MQTT 3.1.1, V500 for MQTT 5.0)
            MqttProtocolVersion = mqttProtocolVersion,

            // File Logging Configuration
            FileLogPath = fileLogPath,
            FileLoggingEnabled = fileLoggingEnabled,
            FileLogLevel = fileLogLevel,

            // WebSocket Logging Configuration
            WebSocketLoggingEnabled = webSocketLoggingEnabled,
            WebSocketPort = webSocketPort,
            WebSocketMaxRecentLogs = webSocketMaxRecentLogs,

            UseAccessToken = useAccessToken,
            JwtMode = jwtMode,
            TokenUrl = tokenUrl,
            TokenScope = tokenScope,
            TokenCertThumbprint = tokenCertThumbprint,
            TokenCertStoreLocation = tokenCertStoreLocation,
            TokenTimeoutSeconds = tokenTimeoutSeconds,
            TokenInsecure = tokenInsecure,
            // Whether the MQTT client can actually connect as a valid
            // device; false means local-broker-only.
            DeviceProvisioned = deviceProvisioned,

            // Whether the canonical environment source could be read.
            EnvironmentReadSucceeded = env.Success,

            // Standardized Dev JWT Configuration (empty string means unused in no-IdP mode)
            DevJwtIssuer = GetString(configuration, "Dev:Jwt:Issuer", ""),
            DevJwtKid = GetString(configuration, "Dev:Jwt:Kid", ""),
            DevJwtPrivateKeyPath = GetString(configuration, "Dev:Jwt:PrivateKeyPath", ""),
            DevJwtTokenLifetimeSeconds = GetInt(configuration, "Dev:Jwt:TokenLifetimeSeconds", 3600, 60, 86400),
            DevJwtAudienceIncludeTrailingSlash = GetBool(configuration, "Dev:Jwt:AudienceIncludeTrailingSlash", true),

            // Certificate thumbprint (X.509 development mode only)
            CertThumbprint = certThumbprint,

            // Device client identifier
            ClientId = clientId,

            // Topic Subscriptions
            SubscriptionTopics = topics,

            // Network Environment Detection Fields
            NetworkEnvironment = networkEnvironment,
            EnvironmentCertificateFingerprint = environmentFingerprint,
            IdpHost = idpHost
        };
    }

    /// <summary>
    /// Validates the loaded configuration for common issues and returns warnings.
    /// </summary>
    public static List<string> Validate(BrokerConfiguration config)
    {
        // Collects warnings without throwing or changing the configuration; an empty list means no
        // check matched.
        var warnings = new List<string>();

        if (config.SessionExpirySeconds > 3600)
        {
            warnings.Add($"SessionExpirySeconds ({config.SessionExpirySeconds}) exceeds Azure Event Grid Namespaces maximum (3600 seconds/1 hour). This may cause connection failures.");
        }

        if (config.KeepAliveSeconds < 5)
        {
            warnings.Add($"KeepAliveSeconds ({config.KeepAliveSeconds}) is very low and may cause frequent reconnections.");
        }

        if (config.MaxConnectionRetries > 10)
        {
            warnings.Add($"MaxRetries ({config.MaxConnectionRetries}) is very high and may cause long delays during connection failures.");
        }

        // The JWT checks depend on JwtMode; the X.509 mode gets no checks in this block.
        if (config.UseAccessToken)
        {
            // Compared case-insensitively, and every mode other than Idp is treated as SelfSigned;
            // Load only ever writes "Idp" or "SelfSigned".
            if (string.Equals(config.JwtMode, "Idp", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(config.TokenUrl))
                {
                    warnings.Add("UseAccessToken is true but TokenUrl is not configured.");
                }
                // An Idp configuration that Load left unprovisioned for lack of a thumbprint
                // triggers this warning, because TokenCertThumbprint is empty in that case.
                if (string.IsNullOrWhiteSpace(config.TokenCertThumbprint))
                {
                    warnings.Add("UseAccessToken is true but TokenCertThumbprint is not configured.");
                }
            }
            else // SelfSigned
            {
                // Load throws before this point when the host is missing, so this check only
                // matters for configurations built or edited elsewhere.
                if (string.IsNullOrWhiteSpace(config.NsHost))
                {
                    warnings.Add("JwtMode is SelfSigned but NamespaceHost is not configured.");
                }
                if (string.IsNullOrWhiteSpace(config.DevJwtIssuer))
                {
                    warnings.Add("JwtMode is SelfSigned but Dev:Jwt:Issuer is not configured.");
                }
                if (string.IsNullOrWhiteSpace(config.DevJwtKid))
                {
                    warnings.Add("JwtMode is SelfSigned but Dev:Jwt:Kid is not configured.");
                }
                if (string.IsNullOrWhiteSpace(config.DevJwtPrivateKeyPath))
                {
                    warnings.Add("JwtMode is SelfSigned but Dev:Jwt:PrivateKeyPath is not configured.");
                }
            }
        }

        return warnings;
    }

    /// <summary>
    /// Scans the fixed indices 0 to 255 and skips any index without a Topic, so gaps are allowed,
    /// entries at 256 or above are ignored, and list order follows index order.
    /// </summary>
    private static List<TopicSubscription> LoadTopics(IConfiguration configuration)
    {
        var topics = new List<TopicSubscription>();

        // Load topics dynamically from Subscriptions:Topics array
        for (var i = 0; i < 256; i++)
        {
            var topicPath = configuration[$"Subscriptions:Topics:{i}:Topic"];
            if (string.IsNullOrWhiteSpace(topicPath))
            {
                // No topic at this index, skip it
                continue;
            }

            // A missing QoS, or one that fails the exact case-sensitive match, becomes
            // AtLeastOnce; for example "atmostonce" is replaced.
            var qos = configuration[$"Subscriptions:Topics:{i}:QoS"] ?? "AtLeastOnce";
            // Validate QoS value
            qos = qos switch
            {
                "AtMostOnce" or "AtLeastOnce" or "ExactlyOnce" => qos,
                _ => "AtLeastOnce"
            };

            var enabledStr = configuration[$"Subscriptions:Topics:{i}:Enabled"];
            // Enabled defaults to true when missing or unparsable, so a topic is active unless it
            // parses as false.
            var enabled = bool.TryParse(enabledStr, out var parsedEnabled) ? parsedEnabled : true;

            var description = configuration[$"Subscriptions:Topics:{i}:Description"] ?? "";

            topics.Add(new TopicSubscription
            {
                Topic = topicPath,
                QoS = qos,
                Enabled = enabled,
                Description = description
            });
        }

        // If no topics configured, provide legacy defaults for backward compatibility
        if (topics.Count == 0)
        {
            // The defaults are added only when no index produced a topic, including when every
            // listed entry had a blank Topic; the second default is disabled.
            topics.Add(new TopicSubscription
            {
                Topic = "td/device/+/cmd/print",
                QoS = "AtLeastOnce",
                Enabled = true,
                Description = "Legacy: Print commands from cloud"
            });

            topics.Add(new TopicSubscription
            {
                Topic = "td/device/+/cmd/update",
                QoS = "AtLeastOnce",
                Enabled = false,
                Description = "Legacy: Software update commands (disabled for testing)"
            });
        }

        return topics;
    }

    /// <summary>
    /// Only parsed values are clamped; the default is returned unchanged, even if it lies outside
    /// min..max.
    /// </summary>
    private static int GetInt(IConfiguration configuration, string path, int defaultValue, int min, int max)
    {
        var raw = configuration[path];
        return int.TryParse(raw, out var parsed)
            ? Math.Clamp(parsed, min, max)
            : defaultValue;
    }

    private static bool GetBool(IConfiguration configuration, string path, bool defaultValue)
    {
        var raw = configuration[path];
        // bool.TryParse accepts "true" or "false" in any case with surrounding whitespace; "1" or
        // "yes" falls back to the default.
        return bool.TryParse(raw, out var parsed) ? parsed : defaultValue;
    }

    /// <summary>
    /// Reads the key twice. The null-forgiving operator rests on the whitespace check, and a
    /// non-blank value is returned untrimmed.
    /// </summary>
    private static string GetString(IConfiguration configuration, string path, string defaultValue = "") =>
        string.IsNullOrWhiteSpace(configuration[path]) ? defaultValue : configuration[path]!;
}
