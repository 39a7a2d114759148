/*
 * Runs a local MQTT broker for device clients and bridges its messages to and from a cloud MQTT
 * endpoint, switching topics at the boundary. The constructor loads configuration and creates the
 * logger, status publisher, cloud connection manager and QoS1 buffer, then hooks broker, cloud and
 * OS network events. ExecuteAsync picks local-only mode, JWT auth or certificate auth, then stays
 * in a monitor loop that reconnects, refreshes tokens and flushes buffered messages. A
 * network-change semaphore wakes that loop early, and a separate watcher re-reads configuration
 * and restarts the process when the device identity changes. StopAsync sets the shutdown flag,
 * unhooks all handlers and releases the cloud link and the logger.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using MQTTBrokerService.Auth;
using MQTTBrokerService.Certificates;
using MQTTBrokerService.Connection;
using MQTTBrokerService.GatewayOnboarding;
using MQTTBrokerService.Logging;
using MQTTBrokerService.Messaging;
using MQTTBrokerService.Models;
using MQTTBrokerService.Status;
using MQTTnet.Server;
using MQTTBrokerService.Configuration;
using MQTTBrokerService.Lifecycle;
using MQTTnet;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTBrokerService
{
    /// <summary>
    /// Hosted broker application. It runs a LOCAL MQTT broker for device clients and bridges its
    /// traffic to/from Azure Event Grid MQTT (JWT or X.509 client certificate authenticated),
    /// topic-transforming at the boundary.
    /// </summary>
    public sealed partial class MQTTBrokerService : BackgroundService
    {
        /// <summary>
        /// Loaded once in the constructor and shared with the logger and cloud manager;
        /// ResolvedNsHost is written later by the startup JWT resolution, so later readers see the
        /// resolved host.
        /// </summary>
        private readonly BrokerConfiguration _config;
        private readonly BrokerLogger _logger;
        private readonly BridgeStatusPublisher _statusPublisher;
        private readonly CloudConnectionManager _cloudManager;
        private readonly QoS1MessageBuffer _messageBuffer;
        /// <summary>
        /// Kept so TryLoadConfiguration can re-read the same sources every 15 seconds to detect an
        /// identity change.
        /// </summary>
        private readonly IConfiguration _cfg;
        /// <summary>
        /// Used only to stop the host after a restart has been scheduled.
        /// </summary>
        private readonly IHostApplicationLifetime _lifetime;
        /// <summary>
        /// Holds the restart history file next to the log file; the identity watcher asks it before
        /// every restart and records each one.
        /// </summary>
        private readonly RestartGovernor _restartGovernor;

        // Set in StopAsync so late event callbacks are ignored during shutdown.
        private volatile bool _shuttingDown;

        // Expiry of the JWT backing the current cloud connection (JWT auth only).
        private DateTimeOffset _tokenExpiresAt;

        // Network-change wakeup. Set by OnNetworkAvailabilityChanged / OnNetworkAddressChanged so
        // the connection monitor can re-check IsConnected right away instead of sleeping out its
        // full ConnectionMonitorIntervalSeconds cadence. A maxCount of 1 collapses a burst of
        // change events into a single wakeup.
        private readonly SemaphoreSlim _networkChangedSignal = new(initialCount: 0, maxCount: 1);

        // Local broker server, provided by the host.
        private MqttServer _server = null!;

        /// <summary>
        /// Order matters: the logger needs the loaded configuration, so the loader's own messages
        /// go to the console. Every event hooked here is unhooked in StopAsync, which keeps late
        /// callbacks off a disposed logger.
        /// </summary>
        public MQTTBrokerService(IConfiguration cfg, MqttServer server, IHostApplicationLifetime lifetime)
        {
            _cfg = cfg;
            _lifetime = lifetime;
            // The console callback ignores the level argument and prints only the message text.
            _config = BrokerConfigurationLoader.Load(cfg, (msg, level) => Console.WriteLine(msg));
            // When Path.GetDirectoryName returns null, for example for a root path, "." is used
            // and the history file goes under the current working directory.
            _restartGovernor = new RestartGovernor(
                Path.Combine(Path.GetDirectoryName(_config.FileLogPath) ?? ".", "restart-history.txt"));

            // Initialize logger
            _logger = new BrokerLogger(_config);
            // The version is logged first, so every log begins with the build that wrote it.
            _logger.Log($"MQTTBrokerService version {VersionInfo.VersionString}", "INFO");
            _logger.Log("Logger initialized", "INFO");

            // Initialize status publisher
            _statusPublisher = new BridgeStatusPublisher(_config.DeviceId, _logger);

            // The cloud manager shares the same configuration, logger and status publisher, so its
            // status publishes and log lines match this class.
            _cloudManager = new CloudConnectionManager(_config, _logger, _statusPublisher);

            // When the cloud link reports it has dropped, tell the local broker so LOCAL clients
            // observe the loss of the cloud link. See OnCloudDisconnectedAsync.
            _cloudManager.Disconnected += OnCloudDisconnectedAsync;

            // Message buffer for QoS1 messages during disconnect
            _messageBuffer = new QoS1MessageBuffer(_config.MaxBufferedMessages);

            // Wire up message handling from cloud
            _cloudManager.MessageReceived += HandleCloudMessageAsync;

            // Hook local broker events
            _server = server;
            // InterceptingPublishAsync fires for every publish on the local broker, including
            // messages injected by HandleCloudMessageAsync, which is why HandleLocalMessageAsync
            // has echo guards.
            _server.InterceptingPublishAsync += HandleLocalMessageAsync;
            _server.ClientConnectedAsync += OnLocalClientConnectedAsync;
            _server.ClientDisconnectedAsync += OnLocalClientDisconnectedAsync;
            _server.ClientSubscribedTopicAsync += OnLocalClientSubscribedAsync;

            // Written to the file only, marking each process start in the persistent log.
            _logger.LogToFile($"MQTTBrokerService v{VersionInfo.VersionString} starting up", "INFO");

            // Subscribe to OS network-change notifications so the monitor loop can wake on a
            // link-state / address change instead of only sleeping out its interval.
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            // These are static events, so they keep this instance reachable until StopAsync
            // removes the handlers.
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        /// <summary>
        /// Chooses the run mode from configuration and never returns while the service runs; every
        /// branch ends in an infinite delay or a monitor loop that exits only on cancellation.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stop)
        {
            _logger.Log($"[SUCCESS] Local MQTT broker listeners ready: tcp://127.0.0.1:{_config.LocalBrokerPort}, ws://127.0.0.1:{_config.LocalBrokerWebSocketPort}/mqtt", "INFO");

            LogConfiguration();
            LogConfigurationWarnings();

            // A linked source lets the finally block stop the identity watcher whenever
            // ExecuteAsync leaves, including on an exception, not only on host shutdown.
            using var identityStop = CancellationTokenSource.CreateLinkedTokenSource(stop);
            // Started without await so it runs beside every branch below, including the local-only
            // ones; a device provisioned later is picked up by this watcher.
            var identity = MonitorDeviceIdentityAsync(identityStop.Token);
            try
            {
                // In this branch no cloud connection is tried at all; the only way out, apart from
                // shutdown, is a restart triggered by the identity watcher.
                if (!_config.DeviceProvisioned)
                {
                    // Device is awaiting provisioning (no usable client certificate yet):
                    // stay up as a local-only broker.
                    var recoveryActionDescription = ServiceRestarter.CanSelfRestart
                        ? "the service restarts itself and connects automatically once Robot " +
                          "writes Fingerprint_<Environment> and stores the certificate. No manual restart or reboot required."
                        : "not running as a Windows service, so it cannot restart itself - restart it manually once Robot " +
                          "has written Fingerprint_<Environment> and stored the certificate.";
                    // The message reports whether ServiceRestarter can restart the process itself,
                    // because the identity watcher's restart depends on that.
                    _logger.Log(
                        "Device is not provisioned (no usable client certificate) - running local-broker-only. " +
                        $"Watching for provisioning every 15s; {recoveryActionDescription}",
                        "WARN");
                    // Waits until the host stops; the cancelled delay throws, and the exception
                    // passes through the finally block below.
                    await Task.Delay(Timeout.Infinite, stop);
                    return;
                }

                // JWT auth against Event Grid: the JWT aud claim is the canonical CONNECT host.
                // In IdP mode resolve it BEFORE connecting, retrying until it resolves because the
                // service can start before the network is ready.
                if (_config.UseAccessToken &&
                    string.Equals(_config.JwtMode, "Idp", StringComparison.OrdinalIgnoreCase))
                {
                    // This call returns normally when cancelled, so the code below still runs
                    // during shutdown; on success it has set _config.ResolvedNsHost.
                    await ResolveEventGridHostFromJwtWithRetryAsync(stop);
                }

                // Logged after the resolution step, so EffectiveHost reflects any host taken from
                // the JWT.
                _logger.LogToFile(
                    $"Configuration loaded: LocalBroker=tcp:{_config.LocalBrokerPort}/ws:{_config.LocalBrokerWebSocketPort}, CloudHost={_config.EffectiveHost}:{_config.Port}",
                    "INFO");

                // An empty or whitespace host means there is nothing to connect to; the broker
                // keeps serving local clients only.
                if (string.IsNullOrWhiteSpace(_config.EffectiveHost))
                {
                    // No cloud host - fall back to local-only broker mode.
                    _logger.Log("No cloud host configured - running in local-only mode", "INFO");
                    await Task.Delay(Timeout.Infinite, stop);
                    return;
                }

                // Both run methods connect once and then stay in their own monitor loop until stop
                // is requested.
                if (_config.UseAccessToken)
                {
                    await RunWithJwtAuthAsync(stop);
                }
                else
                {
                    await RunWithCertificateAuthAsync(stop);
                }
            }
            finally
            {
                // The watcher loop ends only on cancellation or after a restart, so it must be
                // cancelled before it is awaited, or the await would never finish.
                identityStop.Cancel();
                try
                {
                    // Errors from the watcher are logged rather than thrown, so they never replace
                    // the exception that may be leaving the try block.
                    await identity;
                }
                catch (Exception ex)
                {
                    _logger.LogToFile("Identity watcher ended abnormally: " + ex.Message, "WARN");
                }
            }
        }

        /// <summary>
        /// Returns null on any load error, so one bad read leaves the running identity in place and
        /// the watcher tries again on its next tick.
        /// </summary>
        private BrokerConfiguration? TryLoadConfiguration()
        {
            try
            {
                // Unlike the constructor, no log callback is passed, so the loader's own messages
                // are not shown here.
                return BrokerConfigurationLoader.Load(_cfg);
            }
            catch (Exception ex)
            {
                _logger.Log("Could not re-read configuration, keeping the current identity: " + ex.Message, "WARN");
                return null;
            }
        }

        /// <summary>
        /// Order matters: the flag is set first so event callbacks that arrive during shutdown
        /// return early, handlers are unhooked, the base call cancels and waits for ExecuteAsync,
        /// and only then is the cloud link closed and the logger disposed.
        /// </summary>
        public override async Task StopAsync(CancellationToken stop)
        {
            // Read by OnCloudDisconnectedAsync and the network handlers.
            _shuttingDown = true;
            _logger.Log("Stopping MQTTBrokerService...", "INFO");

            _server.InterceptingPublishAsync -= HandleLocalMessageAsync;
            _server.ClientConnectedAsync -= OnLocalClientConnectedAsync;
            _server.ClientDisconnectedAsync -= OnLocalClientDisconnectedAsync;
            _server.ClientSubscribedTopicAsync -= OnLocalClientSubscribedAsync;
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;

            // Cancels the stop token given to ExecuteAsync and waits for it, so the monitor loops
            // have stopped before the cloud link is torn down.
            await base.StopAsync(stop);

            // Publish final status and release the client, so the device appears offline
            // immediately rather than after a keep-alive timeout.
            if (_cloudManager.IsConnected)
            {
                // Offline status is published only while connected, so the cloud sees the device
                // go offline before the disconnect.
                await _cloudManager.PublishOfflineStatusAsync(stop);
            }
            // Disconnect runs whether or not the offline publish was made.
            await _cloudManager.DisconnectAsync();
            // Because _shuttingDown is already set, OnCloudDisconnectedAsync will not publish
            // this, so this call is what tells local clients the remote side is gone.
            await _statusPublisher.PublishLocalRemoteStatusAsync(_server, false);
            _cloudManager.Dispose();
            // Disposed only after the monitor loops have stopped and the network handlers are
            // gone, so nothing is waiting on or releasing it.
            _networkChangedSignal.Dispose();
            // Disposed last because every earlier step may still log.
            _logger.Dispose();
        }

        /// <summary>
        /// Local client connect, disconnect and subscribe handlers only log and finish at once.
        /// </summary>
        private Task OnLocalClientConnectedAsync(ClientConnectedEventArgs e)
        {
            _logger.Log($"[LOCAL CLIENT] Connected: {e.ClientId} (Endpoint: {e.RemoteEndPoint})", "INFO");
            return Task.CompletedTask;
        }

        private Task OnLocalClientDisconnectedAsync(ClientDisconnectedEventArgs e)
        {
            _logger.Log($"[LOCAL CLIENT] Disconnected: {e.ClientId} (Reason: {e.DisconnectType})", "INFO");
            return Task.CompletedTask;
        }

        private Task OnLocalClientSubscribedAsync(ClientSubscribedTopicEventArgs e)
        {
            _logger.Log($"[LOCAL CLIENT] {e.ClientId} subscribed to: {e.TopicFilter.Topic} (QoS: {e.TopicFilter.QualityOfServiceLevel})", "INFO");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forwards a locally published message to the cloud unless it came from the bridge itself;
        /// either echo guard is enough, and any topic that TopicTransformer does not map is logged
        /// and kept local.
        /// </summary>
        private async Task HandleLocalMessageAsync(InterceptingPublishEventArgs ctx)
        {
            // Messages injected by the bridge itself must not be echoed back to the cloud.
            if (string.Equals(ctx.ClientId, "cloud-bridge", StringComparison.Ordinal))
            {
                _logger.Log("(skip echo) from cloud-bridge: " + ctx.ApplicationMessage.Topic, "INFO");
                return;
            }

            // Null-safe on both the message and its user properties; HandleCloudMessageAsync adds
            // this exact name and value pair.
            if (ctx.ApplicationMessage?.UserProperties?.Any(p => p.Name == "x-origin" && p.Value == "cloud") == true)
            {
                _logger.Log("(skip echo) cloud-marked: " + ctx.ApplicationMessage.Topic, "INFO");
                return;
            }

            var topic = ctx.ApplicationMessage?.Topic;
            if (string.IsNullOrEmpty(topic))
            {
                _logger.Log("Received message with null/empty topic, ignoring", "WARN");
                return;
            }

            // AnalyzeLocalTopic decides whether to forward and gives the cloud topic, or a reason
            // that is logged instead.
            var analysis = TopicTransformer.AnalyzeLocalTopic(topic, _config.DeviceId);
            if (analysis.ShouldForward && analysis.CloudTopic != null)
            {
                // Awaited inside the publish interceptor, so this handler finishes only after the
                // forward attempt or the buffering decision.
                await ForwardToCloudAsync(ctx.ApplicationMessage!, analysis.CloudTopic);
            }
            else
            {
                _logger.Log(analysis.Reason + ": " + topic, "INFO");
            }
        }

        /// <summary>
        /// Builds a cloud copy of a local message with the new topic, the same payload, QoS and
        /// retain flag, and tries to publish it; a message that was not sent goes to
        /// HandleDisconnectedPublish.
        /// </summary>
        private async Task ForwardToCloudAsync(MqttApplicationMessage message, string cloudTopic)
        {
            // Messages without a content type are sent as UTF-8 JSON; the payload format indicator
            // is always set to character data.
            var contentType = !string.IsNullOrEmpty(message.ContentType)
                ? message.ContentType
                : "application/json; charset=utf-8";

            var cloudMessage = new MqttApplicationMessageBuilder()
                .WithTopic(cloudTopic)
                .WithPayload(message.Payload)
                .WithQualityOfServiceLevel(message.QualityOfServiceLevel)
                .WithRetainFlag(message.Retain)
                .WithContentType(contentType)
                .WithPayloadFormatIndicator(MqttPayloadFormatIndicator.CharacterData)
                .Build();

            // The && short-circuits, so PublishAsync is not called while disconnected; a false
            // from either side takes the disconnected path. CancellationToken.None means host
            // shutdown does not cut off an in-flight forward.
            var published = _cloudManager.IsConnected &&
                            await _cloudManager.PublishAsync(cloudMessage, CancellationToken.None);

            if (published)
            {
                // The logged payload text comes from PayloadFormatter with a limit argument of
                // 500.
                var payload = PayloadFormatter.GetPayloadString(message.Payload, 500);
                _logger.Log("[CLOUD] -> " + cloudTopic, "INFO");
                _logger.Log("         Payload: " + payload, "INFO");
            }
            else
            {
                HandleDisconnectedPublish(cloudMessage, cloudTopic);
            }
        }

        /// <summary>
        /// Decides what happens to an unsent message by QoS. Only QoS1 messages whose cloud topic
        /// starts with "remote/" are buffered; for example QoS1 on "remote/x" is queued, while QoS1
        /// on "status/x", any QoS0 and any QoS2 message is dropped with a log line.
        /// </summary>
        private void HandleDisconnectedPublish(MqttApplicationMessage message, string cloudTopic)
        {
            var qos = message.QualityOfServiceLevel;
            // Tested on the topic after transformation, not on the local topic.
            var isRemoteTopic = cloudTopic.StartsWith("remote/");

            switch (qos)
            {
                case MqttQualityOfServiceLevel.AtMostOnce:
                    _logger.Log("Cloud disconnected, dropping QoS0 message: " + cloudTopic, "WARN");
                    break;

                case MqttQualityOfServiceLevel.AtLeastOnce:
                    if (isRemoteTopic)
                    {
                        // Buffered false means this message was not stored; TotalDropped reports
                        // the running count of drops from the buffer.
                        var result = _messageBuffer.Enqueue(message);
                        if (result.Buffered)
                        {
                            _logger.Log($"Cloud disconnected, buffered QoS1 message ({result.CurrentCount}/{_messageBuffer.MaxMessages}): {cloudTopic}", "INFO");
                        }
                        else
                        {
                            _logger.Log($"Cloud disconnected, QoS1 buffer full, dropping message (total dropped: {result.TotalDropped}): {cloudTopic}", "WARN");
                        }
                    }
                    else
                    {
                        _logger.Log("Cloud disconnected, dropping legacy QoS1 message (not buffered): " + cloudTopic, "WARN");
                    }
                    break;

                // Dropped regardless of topic.
                case MqttQualityOfServiceLevel.ExactlyOnce:
                    _logger.Log("Cloud disconnected, dropping QoS2 message (QoS2 not supported by Event Grid): " + cloudTopic, "WARN");
                    break;
            }
        }

        /// <summary>
        /// Injects a cloud message into the local broker under a transformed topic, tagged so the
        /// local interceptor will not send it back. The try covers transformation and building; the
        /// injection task is returned to the caller as is.
        /// </summary>
        private Task HandleCloudMessageAsync(MqttApplicationMessageReceivedEventArgs e)
        {
            var cloudTopic = e.ApplicationMessage.Topic;
            var payload = PayloadFormatter.GetPayloadString(e.ApplicationMessage.Payload, 500);

            _logger.Log("[CLOUD] <- " + cloudTopic, "INFO");
            _logger.Log("         Payload: " + payload, "INFO");

            try
            {
                // Transformation uses the device id, and WasTransformed only decides whether a
                // mapping line is logged.
                var localTopic = TopicTransformer.TransformCloudToLocal(cloudTopic, _config.DeviceId);
                if (TopicTransformer.WasTransformed(cloudTopic, localTopic))
                {
                    _logger.Log("[TRANSFORM] " + cloudTopic + " => " + localTopic, "INFO");
                }

                // Only topic, payload, QoS and retain are carried over; other properties of the
                // cloud message are not copied.
                var localMessage = new MqttApplicationMessageBuilder()
                    .WithTopic(localTopic)
                    .WithPayload(e.ApplicationMessage.Payload)
                    .WithQualityOfServiceLevel(e.ApplicationMessage.QualityOfServiceLevel)
                    .WithRetainFlag(e.ApplicationMessage.Retain)
                    .Build();

                // Mark the message so HandleLocalMessageAsync does not echo it back to the cloud.
                localMessage.UserProperties ??= new List<MqttUserProperty>();
                // Paired with the x-origin check in HandleLocalMessageAsync; changing one without
                // the other makes cloud messages loop back.
                localMessage.UserProperties.Add(new MqttUserProperty("x-origin", "cloud"));

                // The sender id matches the first echo guard in HandleLocalMessageAsync.
                var injected = new InjectedMqttApplicationMessage(localMessage)
                {
                    SenderClientId = "cloud-bridge"
                };

                _logger.Log("[LOCAL] -> " + localTopic + " (from cloud)", "INFO");
                return _server.InjectApplicationMessage(injected);
            }
            catch (Exception ex)
            {
                _logger.Log("Failed to inject cloud message: " + ex.Message, "ERROR");
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Connects once with a JWT, then enters the monitor loop whatever the outcome, so a failed
        /// first token or connection is retried from there.
        /// </summary>
        private async Task RunWithJwtAuthAsync(CancellationToken stop)
        {
            // Mode matching is case-insensitive; any value other than SelfSigned takes the
            // identity-provider path.
            var selfSigned = string.Equals(_config.JwtMode, "SelfSigned", StringComparison.OrdinalIgnoreCase);
            JwtAccessTokenRequest? tokenRequest = null;
            JwtAccessTokenResult? token;
            string? host;

            if (selfSigned)
            {
                _logger.Log("Cloud auth: Using self-signed JWT (Dev:Jwt:Mode=SelfSigned)", "INFO");
                // A self-signed token is generated locally from configured issuer, key id and key
                // path, with the namespace host as audience, so no network call is needed.
                token = SelfSignedJwtTokenProvider.Generate(
                    _config.DevJwtIssuer,
                    _config.ClientId,
                    _config.NsHost,
                    _config.DevJwtKid,
                    _config.DevJwtPrivateKeyPath,
                    _config.DevJwtTokenLifetimeSeconds,
                    _config.DevJwtAudienceIncludeTrailingSlash);
                host = _config.NsHost;
            }
            else
            {
                _logger.Log("Cloud auth: Using JWT access token from device identity provider", "INFO");
                // The request is built once here and reused for every later token fetch in the
                // monitor loop.
                tokenRequest = BuildTokenRequest();
                token = await JwtAccessTokenClient.RequestAccessTokenAsync(
                    tokenRequest,
                    msg => _logger.Log(msg, "INFO"),
                    stop);
                // Uses the host resolved from the JWT audience at startup, otherwise the
                // configured namespace host.
                host = _config.ResolvedNsHost ?? _config.NsHost;
            }

            if (token is null)
            {
                _logger.Log("Failed to obtain JWT access token - will keep retrying via monitor loop", "WARN");
            }
            else if (await _cloudManager.ConnectWithJwtAsync(token, host, stop))
            {
                // Recorded only on a successful connect; the monitor copies this value at its
                // start to schedule proactive refresh.
                _tokenExpiresAt = token.ExpiresAt;
                await OnCloudConnectedAsync(stop);
            }
            else
            {
                _logger.Log("Initial cloud connection failed - will keep retrying via monitor loop", "WARN");
            }

            // In the identity-provider branch tokenRequest was always set above, which the
            // null-forgiving operator relies on.
            if (selfSigned)
            {
                await MonitorConnectionWithSelfSignedJwtAsync(stop);
            }
            else
            {
                await MonitorConnectionWithJwtAsync(tokenRequest!, stop);
            }
        }

        /// <summary>
        /// Reconnect loop for self-signed JWTs: after each wait it acts only when disconnected,
        /// always to the configured namespace host. It does no refresh while connected.
        /// </summary>
        private async Task MonitorConnectionWithSelfSignedJwtAsync(CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    // Returns after the monitor interval or on a network-change signal, and throws
                    // when stop is requested.
                    await WaitForMonitorTriggerAsync(stop);

                    if (!_cloudManager.IsConnected)
                    {
                        // Generate a fresh short-lived self-signed JWT for every reconnect
                        // attempt so a long disconnect window does not produce a stale token.
                        _logger.Log("Cloud connection lost, attempting to reconnect (self-signed JWT)...", "WARN");

                        // A fresh token on each attempt keeps its lifetime starting from the
                        // reconnect, not from the original start.
                        var freshJwt = SelfSignedJwtTokenProvider.Generate(
                            _config.DevJwtIssuer,
                            _config.ClientId,
                            _config.NsHost,
                            _config.DevJwtKid,
                            _config.DevJwtPrivateKeyPath,
                            _config.DevJwtTokenLifetimeSeconds,
                            _config.DevJwtAudienceIncludeTrailingSlash);

                        if (await _cloudManager.ConnectWithJwtAsync(freshJwt, _config.NsHost, stop))
                        {
                            await OnCloudReconnectedAsync(stop);
                        }
                        else
                        {
                            _logger.Log($"Reconnection failed, will retry in {_config.ConnectionMonitorIntervalSeconds} seconds", "WARN");
                        }
                    }
                }
                catch (OperationCanceledException) when (stop.IsCancellationRequested)
                {
                    // Only cancellation of the stop token ends the loop; a cancellation from any
                    // other source goes to the general catch and the loop continues.
                    break;
                }
                catch (Exception ex)
                {
                    // Any other error is logged and the loop tries again after the next wait.
                    _logger.Log($"Error in connection monitor: {ex.Message}", "ERROR");
                }
            }
        }

        /// <summary>
        /// Per tick: skip everything while the device is deactivated, else refresh a token nearing
        /// expiry on the live session, then reconnect with a fresh token if the link is down.
        /// Expiry is tracked in a local copy updated by both paths.
        /// </summary>
        private async Task MonitorConnectionWithJwtAsync(JwtAccessTokenRequest tokenRequest, CancellationToken stop)
        {
            // Starts from the expiry of the initial connection.
            var tokenExpiresAt = _tokenExpiresAt;
            // Makes the deactivation warning appear once per deactivated stretch; it is reset on
            // reactivation so a later deactivation is reported again.
            var deviceDeactivatedNoted = false;

            while (!stop.IsCancellationRequested)
            {
                try
                {
                    await WaitForMonitorTriggerAsync(stop);

                    // A deactivated device can never mint a token - skip the token request AND
                    // both refresh paths, and keep the cloud link down while it stays deactivated.
                    if (DeviceActivationReader.IsDeactivated())
                    {
                        if (!deviceDeactivatedNoted)
                        {
                            _logger.Log(
                                "Device deactivated (ROBOT-6758 quiet mode) — " +
                                "suppressing JWT requests until reactivated",
                                "WARN");
                            deviceDeactivatedNoted = true;
                        }
                        // An existing link is dropped while deactivated, and the continue below
                        // keeps it from being reopened.
                        if (_cloudManager.IsConnected)
                        {
                            await _cloudManager.DisconnectAsync();
                        }
                        // Skips both the refresh and the reconnect until the next tick.
                        continue;
                    }
                    deviceDeactivatedNoted = false;

                    // Proactive re-auth first - keeps the session and buffer if it succeeds.
                    // Falls back to the full reconnect path only when the connection is down or
                    // the reauth did not complete.
                    tokenExpiresAt = await RefreshTokenIfExpiringAsync(
                        _cloudManager.IsConnected,
                        tokenExpiresAt,
                        _config.TokenRefreshMarginSeconds,
                        DateTimeOffset.UtcNow,
                        ct => JwtAccessTokenClient.RequestAccessTokenAsync(
                            tokenRequest, msg => _logger.Log(msg, "INFO"), ct),
                        (token, ct) => _cloudManager.ReauthenticateWithJwtAsync(token, ct),
                        async (token, ct) =>
                        {
                            // Fallback: full reconnect with the freshly obtained token
                            await _cloudManager.DisconnectAsync();
                            // The fallback disconnects first, then connects to the host named by
                            // the new token's audience, falling back to the configured host.
                            if (await _cloudManager.ConnectWithJwtAsync(
                                    token, ResolveCloudHost(token.Audience, _config.NsHost), ct))
                            {
                                // On success the usual reconnect steps run: subscriptions, buffer
                                // flush and status publishes.
                                await OnCloudReconnectedAsync(ct);
                                return true;
                            }
                            return false;
                        },
                        (msg, level) => _logger.Log(msg, level),
                        stop);

                    // Also reached when the refresh fallback disconnected and then failed to
                    // connect, so a lost link is retried in the same tick.
                    if (!_cloudManager.IsConnected)
                    {
                        // Need a fresh access token - we may have been provisioned after
                        // startup (or the first token fetch failed at startup).
                        _logger.Log("Cloud connection lost, attempting to reconnect (JWT auth)...", "WARN");

                        // A new token is fetched instead of reusing the old one, which may be
                        // missing or near expiry after a long outage.
                        var freshToken = await JwtAccessTokenClient.RequestAccessTokenAsync(
                            tokenRequest,
                            msg => _logger.Log(msg, "INFO"),
                            stop);

                        if (freshToken is null)
                        {
                            _logger.Log("Failed to obtain JWT access token during reconnect; will retry later.", "ERROR");
                            // Without a token there is nothing to connect with; the next tick
                            // tries again.
                            continue;
                        }

                        // The token may carry a new audience - connect to it, falling back to the known host.
                        var reconnectHost = ResolveCloudHost(freshToken.Audience, _config.NsHost);

                        // If this fails, tokenExpiresAt keeps its old value; refresh is skipped
                        // while disconnected, so that value is not used until a connect succeeds.
                        if (await _cloudManager.ConnectWithJwtAsync(freshToken, reconnectHost, stop))
                        {
                            tokenExpiresAt = freshToken.ExpiresAt;
                            await OnCloudReconnectedAsync(stop);
                        }
                        else
                        {
                            _logger.Log($"Reconnection failed, will retry in {_config.ConnectionMonitorIntervalSeconds} seconds", "WARN");
                        }
                    }
                }
                catch (OperationCanceledException) when (stop.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    _logger.Log($"Error in connection monitor: {ex.Message}", "ERROR");
                }
            }
        }

        /// <summary>
        /// Loads the client certificate once by thumbprint and store; without it the service stays
        /// local-only until stop or an identity restart, since nothing retries the lookup.
        /// </summary>
        private async Task RunWithCertificateAuthAsync(CancellationToken stop)
        {
            var certificate = CertificateLoader.LoadByThumbprint(_config.CertThumbprint, _config.TokenCertStoreLocation);
            if (certificate is null)
            {
                _logger.Log("No certificate found - cannot connect to cloud", "WARN");
                _logger.Log("Continuing in local-only mode (no certificate to retry with)...", "WARN");
                await Task.Delay(Timeout.Infinite, stop);
                return;
            }

            // Logs subject, validity and private key access before the first connection attempt.
            LogCertificateDetails(certificate);

            if (await _cloudManager.ConnectWithCertificateAsync(certificate, stop))
            {
                await OnCloudConnectedAsync(stop);
            }
            else
            {
                _logger.Log("Initial cloud connection failed - will keep retrying via monitor loop", "WARN");
            }

            // The same certificate object is reused for every reconnect attempt in the loop.
            await MonitorConnectionWithCertificateAsync(certificate, stop);
        }

        /// <summary>
        /// Certificate reconnect loop: after each wait it acts only when the link is down, with the
        /// same cancellation and error handling as the JWT loops.
        /// </summary>
        private async Task MonitorConnectionWithCertificateAsync(X509Certificate2 certificate, CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    await WaitForMonitorTriggerAsync(stop);

                    if (!_cloudManager.IsConnected)
                    {
                        _logger.Log("Cloud connection lost, attempting to reconnect...", "WARN");

                        if (await _cloudManager.ConnectWithCertificateAsync(certificate, stop))
                        {
                            await OnCloudReconnectedAsync(stop);
                        }
                        else
                        {
                            _logger.Log($"Reconnection failed, will retry in {_config.ConnectionMonitorIntervalSeconds} seconds", "WARN");
                        }
                    }
                }
                catch (OperationCanceledException) when (stop.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    _logger.Log($"Error in connection monitor: {ex.Message}", "ERROR");
                }
            }
        }

        /// <summary>
        /// Run after the first successful connect: subscriptions first, then buffered QoS1
        /// messages, then online status to the cloud and remote-online status to local clients,
        /// followed by the running banner.
        /// </summary>
        private async Task OnCloudConnectedAsync(CancellationToken stop)
        {
            await _cloudManager.SetupSubscriptionsAsync(stop);
            await FlushBufferedMessagesAsync(stop);
            await _cloudManager.PublishOnlineStatusAsync(stop);
            await _statusPublisher.PublishLocalRemoteStatusAsync(_server, true);

            _logger.Log("", "INFO");
            _logger.Log("=== MQTTBrokerService RUNNING ===", "INFO");
            _logger.Log($"  * Local MQTT broker accepting connections on port {_config.LocalBrokerPort} (TCP) and {_config.LocalBrokerWebSocketPort} (WebSocket at /mqtt)", "INFO");
            _logger.Log("  * Cloud bridge active to Azure Event Grid (" + (_config.UseAccessToken ? "JWT auth" : "X.509 auth") + ")", "INFO");
            _logger.Log("  * Press Ctrl+C to stop", "INFO");
            _logger.Log($"  * [DIAGNOSTIC] Handler registrations: {_cloudManager.HandlerRegistrationCount}", "INFO");
            _logger.Log("", "INFO");
        }

        /// <summary>
        /// Same steps as OnCloudConnectedAsync without the banner; it runs after every reconnect.
        /// </summary>
        private async Task OnCloudReconnectedAsync(CancellationToken stop)
        {
            _logger.Log("[DIAGNOSTIC] Reconnected. Setting up subscriptions...", "INFO");
            await _cloudManager.SetupSubscriptionsAsync(stop);
            await FlushBufferedMessagesAsync(stop);
            await _cloudManager.PublishOnlineStatusAsync(stop);
            await _statusPublisher.PublishLocalRemoteStatusAsync(_server, true);
        }

        /// <summary>
        /// Propagates a cloud link drop to the local broker so local clients see the remote side
        /// as offline. Ignored during shutdown and when the link is already back up.
        /// </summary>
        private async Task OnCloudDisconnectedAsync()
        {
            // The link may already be back by the time this event runs, and during shutdown
            // StopAsync publishes the offline status itself, so both cases return without
            // publishing.
            if (_shuttingDown || _server is null || _cloudManager.IsConnected) return;
            await _statusPublisher.PublishLocalRemoteStatusAsync(_server, false);
        }

        /// <summary>
        /// Refreshes the current JWT access token ahead of its expiry while the session is up:
        /// first via re-authentication on the existing session
        /// (<see cref="CloudConnectionManager.ReauthenticateWithJwtAsync"/>), and if that does not
        /// complete, via a full reconnect with the freshly obtained token.
        /// </summary>
        /// <returns>The expiry to track from now on (unchanged if no refresh happened).</returns>
        internal static async Task<DateTimeOffset> RefreshTokenIfExpiringAsync(
            bool isConnected,
            DateTimeOffset tokenExpiresAt,
            int refreshMarginSeconds,
            DateTimeOffset utcNow,
            Func<CancellationToken, Task<JwtAccessTokenResult?>> fetchToken,
            Func<JwtAccessTokenResult, CancellationToken, Task<bool>> reauthAsync,
            Func<JwtAccessTokenResult, CancellationToken, Task<bool>> reconnectFallbackAsync,
            Action<string, string> log,
            CancellationToken stop)
        {
            // No refresh while disconnected or outside the margin. Example: expiry 12:00:00 with a
            // 300-second margin gives a threshold of 11:55:00; at 11:54:59 the old expiry is
            // returned, and from 11:55:00 a refresh starts.
            if (!isConnected ||
                utcNow < tokenExpiresAt.AddSeconds(-refreshMarginSeconds))
            {
                return tokenExpiresAt;
            }

            // All effects go through the passed delegates, so this method holds no state and can
            // run apart from the service.
            log("[TOKEN] JWT expiring soon, refreshing...", "INFO");

            // One common token fetch for both refresh paths below.
            JwtAccessTokenResult? freshToken;
            try
            {
                // Only cancellation of the stop token is rethrown; any other exception, including
                // a cancellation from the fetch's own timeout, is logged and the old expiry
                // returned.
                freshToken = await fetchToken(stop);
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                log($"[TOKEN] Could not obtain refreshed JWT ({ex.Message}); will retry next monitor tick", "WARN");
                return tokenExpiresAt;
            }
            // A null token counts as a failed fetch; the old expiry keeps the next tick inside the
            // margin, so it tries again.
            if (freshToken is null)
            {
                log("[TOKEN] Could not obtain refreshed JWT; will retry next monitor tick", "WARN");
                return tokenExpiresAt;
            }

            // Proactive re-auth on the same session
            try
            {
                // A true result means the session took the new token, so the session and any
                // buffered state stay intact.
                if (await reauthAsync(freshToken, stop))
                {
                    log($"[TOKEN] Token refreshed, new expiry: {freshToken.ExpiresAt:u}", "INFO");
                    return freshToken.ExpiresAt;
                }
                // A false result falls through to the reconnect fallback.
                log("[TOKEN] Reauth did not complete; falling back to reconnect", "WARN");
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                log($"[TOKEN] Reauth errored ({ex.Message}); falling back to reconnect", "WARN");
            }

            // Fallback: full reconnect with the freshly obtained token.
            try
            {
                // The fallback gets the same token, so no second fetch is made.
                if (await reconnectFallbackAsync(freshToken, stop))
                {
                    log($"[TOKEN] Refreshed via reconnect fallback, new expiry: {freshToken.ExpiresAt:u}", "INFO");
                    return freshToken.ExpiresAt;
                }
                log("[TOKEN] Reconnect fallback failed; reactive reconnect will retry", "WARN");
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                log($"[TOKEN] Reconnect fallback errored ({ex.Message}); reactive reconnect will retry", "WARN");
            }

            // Reached only when both paths failed; returning the old expiry makes the next tick
            // attempt a refresh again.
            return tokenExpiresAt;
        }

        /// <summary>
        /// Host to CONNECT to: the JWT <c>aud</c> claim is the canonical Event Grid host.
        /// Falls back to the <c>NsHost</c> config value when the token had no aud claim.
        /// </summary>
        internal static string ResolveCloudHost(string? jwtAudience, string? nsHost)
            => string.IsNullOrWhiteSpace(jwtAudience) ? nsHost! : jwtAudience;

        /// <summary>
        /// Does nothing when the buffer is empty; otherwise FlushAsync sends through the delegate
        /// and reports sent, failed and earlier-dropped counts.
        /// </summary>
        private async Task FlushBufferedMessagesAsync(CancellationToken stop)
        {
            if (_messageBuffer.Count > 0)
            {
                _logger.Log($"Flushing {_messageBuffer.Count} buffered QoS1 messages to cloud...", "INFO");

                // Confirm the link is still up before each send, so a disconnect mid-flush
                // does not submit to a dead client.
                var result = await _messageBuffer.FlushAsync(async (msg, ct) =>
                {
                    // Returns false without publishing once the link has dropped mid-flush, so a
                    // dead client is never handed a message.
                    if (!_cloudManager.IsConnected) return false;
                    return await _cloudManager.PublishAsync(msg, ct);
                }, stop);

                // The dropped-while-disconnected count is mentioned only when some were dropped.
                if (result.DroppedWhileDisconnected > 0)
                {
                    _logger.Log($"Buffer flush complete: {result.SentCount} sent, {result.FailedCount} failed, {result.DroppedWhileDisconnected} were dropped while disconnected", "INFO");
                }
                else
                {
                    _logger.Log($"Buffer flush complete: {result.SentCount} sent, {result.FailedCount} failed", "INFO");
                }
            }
        }

        /// <summary>
        /// OS network availability changed (link up/down). Wakes the monitor loop so it
        /// re-checks <c>IsConnected</c> right away instead of waiting up to
        /// <c>ConnectionMonitorIntervalSeconds</c>.
        /// </summary>
        private void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
        {
            // Ignored during shutdown, because the semaphore and logger are about to be disposed.
            if (_shuttingDown) return;
            _logger.Log($"[NETWORK] Availability changed: {(e.IsAvailable ? "available" : "unavailable")}", "INFO");
            // Only a network becoming available wakes the loop; going unavailable is logged only.
            if (e.IsAvailable)
            {
                SignalNetworkChanged();
            }
        }

        /// <summary>
        /// OS network address changed (interface reconfigured). Wakes the monitor loop for the
        /// same reason as <see cref="OnNetworkAvailabilityChanged"/>.
        /// </summary>
        private void OnNetworkAddressChanged(object? sender, EventArgs e)
        {
            // Every address change wakes the loop, since it can mean the link was reconfigured.
            if (_shuttingDown) return;
            _logger.Log("[NETWORK] Address changed (interface reconfigured)", "INFO");
            SignalNetworkChanged();
        }

        /// <summary>
        /// Releases the monitor loop's pending wait, if one isn't already signaled.
        /// SemaphoreSlim's maxCount of 1 makes a racing second Release throw
        /// SemaphoreFullException - that just means a wakeup is already pending.
        /// </summary>
        private void SignalNetworkChanged()
        {
            // The count check skips Release in the usual case of an already pending wakeup; a
            // second caller can still race past it, which the catch handles.
            if (_networkChangedSignal.CurrentCount == 0)
            {
                try
                {
                    _networkChangedSignal.Release();
                }
                catch (SemaphoreFullException)
                {
                    // A wakeup is already pending - nothing to do.
                }
            }
        }

        /// <summary>
        /// Waits for the interval or a network signal through MonitorTrigger, and logs only early
        /// wakeups.
        /// </summary>
        private async Task WaitForMonitorTriggerAsync(CancellationToken stop)
        {
            var wake = await MonitorTrigger.WaitAsync(
                _networkChangedSignal,
                TimeSpan.FromSeconds(_config.ConnectionMonitorIntervalSeconds),
                stop);
            if (wake == MonitorTrigger.WakeReason.NetworkSignal)
            {
                _logger.Log("[NETWORK] Monitor loop woken early by network change event", "INFO");
            }
        }

        /// <summary>
        /// Resolves the Event Grid host from the JWT aud claim, retrying every 12 seconds until it
        /// resolves or shutdown is requested (the network may not be ready at service start).
        /// </summary>
        private async Task ResolveEventGridHostFromJwtWithRetryAsync(CancellationToken cancellationToken)
        {
            // Loops until a token with a non-empty audience is obtained, writing it to
            // _config.ResolvedNsHost; each failure or deactivated check waits 12 seconds, and
            // cancellation returns without throwing.
            _logger.Log("[JWT-STARTUP] Resolving Event Grid host from JWT (will retry until resolved or shutdown)...", "INFO");

            // Counts only real token attempts; ticks spent deactivated are not counted.
            var attempt = 0;
            // Endpoint details and request logs are shown only on the first attempt; later retries
            // pass a no-op logger to keep the log short.
            var endpointLogged = false;
            var deactivatedNoted = false;

            while (!cancellationToken.IsCancellationRequested)
            {
                // While deactivated no token request is sent; the loop waits 12 seconds and checks
                // again.
                if (DeviceActivationReader.IsDeactivated())
                {
                    if (!deactivatedNoted)
                    {
                        _logger.Log("[JWT-STARTUP] Device is deactivated (ROBOT-6758 quiet mode) — suppressing JWT requests until reactivated", "INFO");
                        deactivatedNoted = true;
                    }

                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(12), cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        _logger.Log("[JWT-STARTUP] JWT resolution cancelled", "INFO");
                        return;
                    }
                    continue;
                }
                // Reset so a later deactivation is logged again.
                deactivatedNoted = false;
                attempt++;

                try
                {
                    // Built fresh each attempt, so it uses the configuration loaded at
                    // construction.
                    var request = BuildTokenRequest();
                    var verbose = !endpointLogged;
                    if (verbose)
                    {
                        _logger.Log("[JWT-STARTUP] Token URL: " + request.Url, "INFO");
                        _logger.Log("[JWT-STARTUP] Client ID: " + request.ClientId, "INFO");
                        endpointLogged = true;
                    }

                    Action<string> requestLog = verbose
                        ? msg => _logger.Log(msg, "INFO")
                        : _ => { };

                    // A null result means the client already logged the failure; with verbose off
                    // that log is dropped, so only the attempt line below appears.
                    var token = await JwtAccessTokenClient.RequestAccessTokenAsync(request, requestLog, cancellationToken);
                    if (token is null)
                    {
                        _logger.Log($"[JWT-STARTUP] Attempt {attempt}: JWT request failed (see prior log)", "WARN");
                    }
                    else if (string.IsNullOrWhiteSpace(token.Audience))
                    {
                        _logger.Log($"[JWT-STARTUP] Attempt {attempt}: JWT response had no audience claim", "WARN");
                    }
                    else
                    {
                        // Writes to the shared configuration object, where RunWithJwtAuthAsync and
                        // the startup log read it.
                        _config.ResolvedNsHost = token.Audience;
                        _logger.Log($"[JWT-STARTUP] SUCCESS (attempt {attempt}): Event Grid Host resolved from JWT aud claim: {_config.ResolvedNsHost}", "INFO");
                        return;
                    }
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // TaskCanceledException derives from OperationCanceledException, so a
                    // cancellation caused by the stop token is caught here first and ends
                    // resolution.
                    _logger.Log("[JWT-STARTUP] JWT resolution cancelled", "INFO");
                    return;
                }
                catch (HttpRequestException ex)
                {
                    // Network errors are expected before the network is up; they are logged and
                    // retried.
                    _logger.Log($"[JWT-STARTUP] Attempt {attempt} failed (network error): {ex.Message}", "WARN");
                }
                catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // A task cancellation without a stop request is treated as a request timeout
                    // and retried.
                    _logger.Log($"[JWT-STARTUP] Attempt {attempt} timed out", "WARN");
                }
                catch (Exception ex)
                {
                    // Any other error is logged with its type and retried, so the loop continues
                    // until it succeeds or is cancelled.
                    _logger.Log($"[JWT-STARTUP] Attempt {attempt} failed: {ex.GetType().Name}: {ex.Message}", "WARN");
                }

                // The same fixed 12-second wait follows every failed attempt; there is no backoff.
                _logger.Log("[JWT-STARTUP] Waiting 12s before retry (network may not be ready yet)...", "INFO");
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(12), cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    _logger.Log("[JWT-STARTUP] JWT resolution cancelled", "INFO");
                    return;
                }
            }

            // Reached only when the loop condition sees cancellation between attempts.
            _logger.Log("[JWT-STARTUP] JWT resolution cancelled", "INFO");
        }

        /// <summary>
        /// Builds the identity-provider token request from configuration; SubjectContains is always
        /// null here.
        /// </summary>
        private JwtAccessTokenRequest BuildTokenRequest() => new JwtAccessTokenRequest
        {
            Url = _config.TokenUrl,
            ClientId = _config.ClientId,
            Scope = _config.TokenScope,
            StoreLocation = _config.TokenCertStoreLocation,
            Thumbprint = _config.TokenCertThumbprint,
            SubjectContains = null,
            TimeoutSeconds = _config.TokenTimeoutSeconds,
            Insecure = _config.TokenInsecure
        };

        /// <summary>
        /// Logs a summary of the effective configuration; the JWT section differs between
        /// self-signed and identity-provider modes.
        /// </summary>
        private void LogConfiguration()
        {
            _logger.Log("=== MQTTBrokerService Configuration ===", "INFO");
            // During JWT identity-provider startup this runs before host resolution, so it shows
            // the host known at that point.
            _logger.Log("  Cloud Host     : " + _config.EffectiveHost + ":" + _config.Port, "INFO");
            _logger.Log("  Client ID      : " + _config.ClientId, "INFO");
            _logger.Log("  API Version    : " + _config.ApiVersion, "INFO");
            _logger.Log("  Auth Mode      : " + (_config.UseAccessToken ? "JWT" : "X.509 client certificate (mTLS)"), "INFO");

            if (_config.UseAccessToken)
            {
                _logger.Log("  JWT Mode       : " + _config.JwtMode, "INFO");
                if (string.Equals(_config.JwtMode, "SelfSigned", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Log("  Namespace Host : " + _config.NsHost, "INFO");
                    _logger.Log("  JWT Issuer     : " + _config.DevJwtIssuer, "INFO");
                    _logger.Log("  JWT kid        : " + _config.DevJwtKid, "INFO");
                    _logger.Log("  JWT key path   : " + _config.DevJwtPrivateKeyPath, "INFO");
                }
                else
                {
                    _logger.Log("  Token URL      : " + _config.TokenUrl, "INFO");
                    _logger.Log("  Token Scope    : " + _config.TokenScope, "INFO");
                    _logger.Log($"  Token Cert     : Thumbprint={_config.TokenCertThumbprint} (Store={_config.TokenCertStoreLocation})", "INFO");
                }
            }
            else
            {
                _logger.Log("  X.509 Cert     : Thumbprint=" + _config.CertThumbprint, "INFO");
            }

            _logger.Log($"  Local Broker   : TCP port {_config.LocalBrokerPort}, WebSocket port {_config.LocalBrokerWebSocketPort} (/mqtt)", "INFO");
            _logger.Log($"  MQTT Protocol  : {_config.MqttProtocolVersion} (KeepAlive: {_config.KeepAliveSeconds}s, SessionExpiry: {_config.SessionExpirySeconds}s)", "INFO");
            _logger.Log("  File Logging   : " + (_config.FileLoggingEnabled ? "[ENABLED]" : "[DISABLED]") + " -> " + _config.FileLogPath, "INFO");
            _logger.Log($"  Subscriptions  : {_config.SubscriptionTopics.Count} topics configured", "INFO");

            // Disabled subscriptions are listed too, marked as disabled.
            foreach (TopicSubscription subscription in _config.SubscriptionTopics)
            {
                var status = subscription.Enabled ? "[ENABLED]" : "[DISABLED]";
                _logger.Log($"    - {subscription.Topic} ({subscription.QoS}) {status}", "INFO");
            }

            _logger.Log("", "INFO");
        }

        /// <summary>
        /// Logs each warning returned by BrokerConfigurationLoader.Validate; the blank separator
        /// line appears only when at least one warning exists.
        /// </summary>
        private void LogConfigurationWarnings()
        {
            var warnings = BrokerConfigurationLoader.Validate(_config);
            foreach (var warning in warnings)
            {
                _logger.Log("[WARNING] " + warning, "WARN");
            }

            if (warnings.Count > 0)
            {
                _logger.Log("", "INFO");
            }
        }

        /// <summary>
        /// Logs the details that CertificateLoader.GetDetails extracts; the key file line appears
        /// only when the certificate has a private key.
        /// </summary>
        private void LogCertificateDetails(X509Certificate2 certificate)
        {
            var details = CertificateLoader.GetDetails(certificate);
            _logger.Log("Certificate details:", "INFO");
            _logger.Log("    Subject CN   : " + details.SubjectCN, "INFO");
            _logger.Log("    Thumbprint   : " + details.Thumbprint, "INFO");
            _logger.Log("    Issuer       : " + details.Issuer, "INFO");
            _logger.Log($"    Validity     : {details.NotBefore.ToUniversalTime():u}  ->  {details.NotAfter.ToUniversalTime():u}", "INFO");
            _logger.Log($"    Has key?     : {details.HasPrivateKey}   Exportable? {details.IsExportable}", "INFO");

            if (details.HasPrivateKey)
            {
                _logger.Log("    Key file     : " + details.KeyFilePath, "INFO");
            }

            // A key access error is reported as a warning but does not stop the connection
            // attempt.
            if (details.KeyAccessError != null)
            {
                _logger.Log("    Warning: Could not access private key details: " + details.KeyAccessError, "WARN");
            }
        }

        /// <summary>
        /// Re-reads the configuration every 15 s and, when the device identity (provisioning,
        /// environment, certificate, client id, IdP host) differs from the one this process
        /// started with, restarts the service so it comes back with the new identity. Each restart
        /// needs the governor's consent and is recorded before it is scheduled; a refused or failed
        /// restart keeps the current identity and is tried again after
        /// <see cref="FailedRestartRetryInterval"/>. Ends on cancellation.
        /// </summary>
        private async Task MonitorDeviceIdentityAsync(CancellationToken stop)
        {
            // The identity this process started with; it is never updated, because any accepted
            // change ends the process.
            var current = DeviceIdentity.From(_config);
            // MinValue means the first detected change is acted on at once, without waiting.
            var nextAttempt = DateTimeOffset.MinValue;

            while (true)
            {
                try
                {
                    // The first check comes 15 seconds after start; cancellation of this delay is
                    // the normal way the watcher ends.
                    await Task.Delay(TimeSpan.FromSeconds(15), stop);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                // A failed re-read skips this tick and keeps the current identity.
                var loaded = TryLoadConfiguration();
                if (loaded is null)
                {
                    continue;
                }

                var identity = DeviceIdentity.From(loaded);
                var now = DateTimeOffset.UtcNow;
                // Unchanged identity, or a change still inside the retry window, waits for the
                // next tick.
                if (identity == current || now < nextAttempt)
                {
                    continue;
                }

                var reason = $"device identity {current} -> {identity}";
                _logger.Log("Device identity changed: " + reason, "INFO");

                // A refusal schedules the next try; for example refused at 10:00 means the change
                // is looked at again on the first tick at or after 10:10.
                if (!_restartGovernor.IsRestartAllowed(now))
                {
                    _logger.Log("Restart refused: too many restarts in the last hour; keeping the current identity, " +
                                $"next try in {FailedRestartRetryInterval.TotalMinutes:0} min", "WARN");
                    nextAttempt = now + FailedRestartRetryInterval;
                    continue;
                }

                // Recorded before scheduling, so an attempt whose scheduling fails still counts
                // toward the governor's limit.
                _restartGovernor.RecordRestart(now);
                // On success the host is stopped, which runs StopAsync, and the watcher ends.
                if (ServiceRestarter.ScheduleRestart(reason, _logger))
                {
                    _lifetime.StopApplication();
                    return;
                }
                // Scheduling failed: keep running with the current identity and try again after
                // the retry interval.
                nextAttempt = now + FailedRestartRetryInterval;
            }
        }

        /// <summary>
        /// Shared wait after a refused or failed restart before the changed identity is acted on
        /// again.
        /// </summary>
        private static readonly TimeSpan FailedRestartRetryInterval = TimeSpan.FromMinutes(10);
    }
}
