/*
 * Keeps one MQTTnet client connected to the cloud broker, authenticated either by an X.509 client
 * certificate or by a JWT sent through MQTT 5.0 enhanced authentication. Both connect paths build
 * options and share a retry loop that lazily creates the client, and after any failed attempt it
 * discards the client so the next attempt starts fresh. After a successful connect the caller must
 * run SetupSubscriptionsAsync, which subscribes and attaches the handler that forwards incoming
 * messages to MessageReceived. A rebuilt client loses that handler, so subscriptions must be set
 * up again after each reconnect. Publishing, status, reauthentication and disconnect all act on
 * whichever client is current and do nothing useful while it is null.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using MQTTBrokerService.Configuration;
using MQTTBrokerService.GatewayOnboarding;
using MQTTBrokerService.Logging;
using MQTTBrokerService.Status;

namespace MQTTBrokerService.Connection;

/// <summary>
/// Manages the cloud broker connection lifecycle including connection,
/// authentication, subscriptions, and status publishing.
/// </summary>
public sealed class CloudConnectionManager : IDisposable
{
    private readonly BrokerConfiguration _config;
    private readonly IBrokerLogger _logger;
    private readonly BridgeStatusPublisher _statusPublisher;
    /// <summary>
    /// Null until EnsureClient creates it or a client is injected; RebuildClient and Dispose set it
    /// back to null.
    /// </summary>
    private IMqttClient? _client;
    /// <summary>
    /// Makes Dispose run its cleanup at most once.
    /// </summary>
    private bool _disposed;

    // Diagnostic properties to track handler registration and execution
    private int _handlerRegistrationCount = 0;
    /// <summary>
    /// Incremented by OnClientDisconnectedAsync so each disconnect log line carries a running
    /// number.
    /// </summary>
    private int _disconnectCount = 0;
    private int _messageHandlerInvocationCount = 0;

    // Diagnostic event that fires when cloud client disconnects (with reason logging)
    public event Func<Task>? Disconnected;

    /// <summary>
    /// Reports false while no client exists, e.g. after a failed attempt has discarded it.
    /// </summary>
    public bool IsConnected => _client?.IsConnected ?? false;
    /// <summary>
    /// Volatile read pairs with the Interlocked increment in SetupSubscriptionsAsync, so callers on
    /// other threads see the latest count.
    /// </summary>
    public int HandlerRegistrationCount => Volatile.Read(ref _handlerRegistrationCount);

    /// <summary>
    /// When cloudClient is null, no client exists until the first connect attempt creates one; an
    /// injected client is used as given.
    /// </summary>
    public CloudConnectionManager(
        BrokerConfiguration config,
        IBrokerLogger logger,
        BridgeStatusPublisher statusPublisher,
        IMqttClient? cloudClient = null)
    {
        _config = config;
        _logger = logger;
        _statusPublisher = statusPublisher;
        _client = cloudClient;
    }

    /// <summary>
    /// Connects to cloud broker using X.509 certificate authentication.
    /// </summary>
    public async Task<bool> ConnectWithCertificateAsync(X509Certificate2 certificate, CancellationToken stop)
    {
        // Host, port and client id for this path come from configuration.
        var options = BuildConnectionOptions(certificate);
        return await ConnectAsync(options, stop);
    }

    /// <summary>
    /// Connects to cloud broker using JWT access token authentication.
    /// </summary>
    public async Task<bool> ConnectWithJwtAsync(
        JwtAccessTokenResult token,
        string nsHost,
        CancellationToken stop)
    {
        // Unlike the certificate path, the host is supplied by the caller, and the client id comes
        // from the token.
        var options = BuildConnectionOptions(token, nsHost);
        return await ConnectAsync(options, stop);
    }

    /// <summary>
    /// Sets up cloud subscriptions based on configured topic list.
    /// Called after successful cloud connection.
    /// </summary>
    public async Task SetupSubscriptionsAsync(CancellationToken stop)
    {
        // Does nothing when no client exists, so it must follow a successful connect to have any
        // effect.
        if (_client != null)
        {
            var subscribeBuilder = new MqttClientSubscribeOptionsBuilder();
            // Always the first filter; LogSubscriptionResults reads result item 0 as this topic.
            // For DeviceId "gw1" the filter is "remote/device/gw1/down/#".
            var configTopic = $"remote/device/{_config.DeviceId}/down/#";
            subscribeBuilder.WithTopicFilter(configTopic, MqttQualityOfServiceLevel.AtLeastOnce);

            // Disabled entries are dropped, and the remaining order must match the filter order,
            // because results are matched to topics by position.
            var additionalTopics = _config.SubscriptionTopics.Where(t => t.Enabled).ToList();
            foreach (var topicConfig in additionalTopics)
            {
                // Any unrecognised string, including null, falls back to AtLeastOnce.
                var qos = topicConfig.QoS switch
                {
                    "AtMostOnce" => MqttQualityOfServiceLevel.AtMostOnce,
                    "AtLeastOnce" => MqttQualityOfServiceLevel.AtLeastOnce,
                    "ExactlyOnce" => MqttQualityOfServiceLevel.ExactlyOnce,
                    _ => MqttQualityOfServiceLevel.AtLeastOnce
                };
                subscribeBuilder.WithTopicFilter(topicConfig.Topic, qos);
            }

            var subscribeOptions = subscribeBuilder.Build();

            // All filters go out in one SUBSCRIBE request; an exception here reaches the caller
            // before the message handler is attached.
            var result = await _client.SubscribeAsync(subscribeOptions, stop);
            LogSubscriptionResults(result, subscribeOptions, configTopic, additionalTopics);

            // Register message received handler
            // Track registration to detect duplicates
            var registrationCount = Interlocked.Increment(ref _handlerRegistrationCount);
            // The count rises on every call, including repeat calls on the same client, which
            // makes repeated setup visible in the log.
            _logger.Log($"[DIAGNOSTIC] Registering message handler (registration #{registrationCount})", "INFO");

            // Removing a handler that is not attached is a no-op, so detaching first leaves
            // exactly one attachment even when this runs twice on the same client.
            _client.ApplicationMessageReceivedAsync -= OnMessageReceived; // Remove first to prevent duplicates
            _client.ApplicationMessageReceivedAsync += OnMessageReceived;
        }
    }

    /// <summary>
    /// Publishes a message to the cloud broker.
    /// </summary>
    public async Task<bool> PublishAsync(MqttApplicationMessage message, CancellationToken stop)
    {
        // Local copy so a concurrent RebuildClient that nulls the field cannot change the client
        // between the check and the publish.
        var client = _client;
        // Returns false without logging when there is no client or it is offline; only a failed
        // send is logged.
        if (client?.IsConnected != true)
        {
            return false;
        }

        try
        {
            await client.PublishAsync(message, stop);
            return true;
        }
        catch (Exception ex)
        {
            // Errors are logged and turned into false rather than thrown; this includes
            // cancellation through stop.
            _logger.Log($"Failed to publish to cloud: {ex.Message}", "ERROR");
            return false;
        }
    }

    /// <summary>
    /// Publishes cloud connection online status.
    /// </summary>
    public Task PublishOnlineStatusAsync(CancellationToken stop)
    {
        // The status publisher sends through the current client; with no client the call completes
        // at once and publishes nothing.
        return _client != null
            ? _statusPublisher.PublishCloudStatusAsync(_client, online: true, stop)
            : Task.CompletedTask;
    }

    /// <summary>
    /// Publishes cloud connection offline status.
    /// </summary>
    public Task PublishOfflineStatusAsync(CancellationToken stop)
    {
        // Same as the online case, with online set to false.
        return _client != null
            ? _statusPublisher.PublishCloudStatusAsync(_client, online: false, stop)
            : Task.CompletedTask;
    }

    /// <summary>
    /// Reauthenticates with a new JWT without dropping the existing connection.
    /// Uses MQTT 5.0 AUTH packet with reason code REAUTHENTICATE (25).
    /// </summary>
    public async Task<bool> ReauthenticateWithJwtAsync(
        JwtAccessTokenResult token,
        CancellationToken stop)
    {
        // Reauthentication needs a live session; callers get false and can fall back to a full
        // reconnect.
        if (_client?.IsConnected != true)
        {
            _logger.Log("[REAUTH] Client not connected, cannot reauthenticate", "WARN");
            return false;
        }

        try
        {
            // The token is encoded the same way as the CONNECT authentication data built in
            // BuildConnectionOptions.
            var authData = Encoding.UTF8.GetBytes(token.AccessToken);
            var authExchangeData = new MqttEnhancedAuthenticationExchangeData
            {
                AuthenticationData = authData,
                ReasonCode = MqttAuthenticateReasonCode.ReAuthenticate
            };

            // Sends the new token on the existing connection, so subscriptions and session state
            // stay in place.
            await _client.SendEnhancedAuthenticationExchangeDataAsync(authExchangeData, stop);
            _logger.Log("[REAUTH] Token refreshed (AUTH reason 25)", "INFO");
            return true;
        }
        catch (OperationCanceledException)
        {
            // Host shutdown or legitimate cancellation; surface so the renewal driver exits cleanly.
            throw;
        }
        catch (Exception ex)
        {
            // Other failures return false so the caller can decide whether to reconnect instead.
            _logger.Log($"[REAUTH] In-place reauthentication failed: {ex.Message}", "WARN");
            return false;
        }
    }

    /// <summary>
    /// Disconnects from the cloud broker.
    /// </summary>
    public async Task DisconnectAsync()
    {
        // Skips the DISCONNECT when already offline; the client itself is kept for reuse and is
        // not disposed here.
        if (_client?.IsConnected == true)
        {
            try
            {
                await _client.DisconnectAsync();
            }
            catch (Exception ex)
            {
                // Disconnect errors are only logged, so shutdown code can call this without a try
                // block.
                _logger.Log($"Error disconnecting from cloud: {ex.Message}", "WARN");
            }
        }
    }

    // Private methods

    private async Task<bool> ConnectAsync(MqttClientOptions options, CancellationToken stop)
    {
        // MaxConnectionRetries is the total number of attempts; a value of 0 or less returns false
        // without trying. With 3, there are up to 3 attempts with 2 delays between them.
        for (int attempt = 1; attempt <= _config.MaxConnectionRetries; attempt++)
        {
            // Creates a new client when the previous attempt discarded it through RebuildClient.
            EnsureClient();

            // A fresh linked source per attempt cancels on host shutdown or on the per-attempt
            // timeout, whichever comes first, and is disposed at the end of the iteration.
            using var connectCts = CancellationTokenSource.CreateLinkedTokenSource(stop);
            connectCts.CancelAfter(TimeSpan.FromSeconds(_config.ConnectTimeoutSeconds));

            try
            {
                _logger.Log(
                    $"Connecting to cloud broker (attempt {attempt}/{_config.MaxConnectionRetries}, " +
                    $"timeout {_config.ConnectTimeoutSeconds}s)...",
                    "INFO");

                var result = await _client!.ConnectAsync(options, connectCts.Token);

                if (result.ResultCode == MqttClientConnectResultCode.Success)
                {
                    _logger.Log($"[SUCCESS] Connected to cloud broker: {result.ResultCode}", "INFO");
                    return true;
                }

                // The broker answered, but with a non-success reason code such as a refused
                // authentication.
                _logger.Log($"Connection failed: {result.ResultCode}", "WARN");
                // Broker may have rejected after a partial handshake; reset client for the next attempt.
                RebuildClient();
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested)
            {
                // Host shutdown; let it propagate.
                throw;
            }
            catch (OperationCanceledException)
            {
                // Reached only when the timeout, not the stop token, caused the cancellation,
                // because the filtered catch above takes host shutdown first.
                _logger.Log(
                    $"Connection attempt {attempt} timed out after {_config.ConnectTimeoutSeconds}s; rebuilding client",
                    "WARN");
                // A timed-out client may still hold a half-open connection; rebuild before retry.
                RebuildClient();
            }
            catch (Exception ex)
            {
                _logger.Log($"Connection attempt {attempt} failed: {ex.Message}", "WARN");

                // TLS handshake failures arrive wrapped, with an AuthenticationException as the
                // inner exception.
                if (ex.InnerException is System.Security.Authentication.AuthenticationException)
                {
                    _logger.Log("TLS handshake failed - check client authentication configuration", "ERROR");
                }

                // Every failed attempt discards the client, so the next attempt builds a new one
                // through EnsureClient.
                RebuildClient();
            }

            // Retry if not last attempt
            if (attempt < _config.MaxConnectionRetries)
            {
                _logger.Log($"Retrying in {_config.RetryDelaySeconds} seconds...", "INFO");
                // Cancelling stop during the delay throws, which ends the loop and propagates to
                // the caller.
                await Task.Delay(TimeSpan.FromSeconds(_config.RetryDelaySeconds), stop);
            }
        }

        // Reached only after every attempt has failed without host shutdown.
        return false;
    }

    /// <summary>
    /// Attaches the disconnect handler only to clients it creates itself; an injected client is
    /// returned unchanged.
    /// </summary>
    private void EnsureClient()
    {
        if (_client != null)
        {
            return;
        }

        var factory = new MqttClientFactory();
        _client = factory.CreateMqttClient();

        // Subscribe to DisconnectedAsync for diagnostic logging with reason codes
        _client.DisconnectedAsync += OnClientDisconnectedAsync;
    }

    /// <summary>
    /// Handles cloud client disconnection and logs the reason for diagnostic purposes.
    /// Fires Disconnected event when disconnect occurs.
    /// </summary>
    private async Task OnClientDisconnectedAsync(MqttClientDisconnectedEventArgs e)
    {
        // Atomic because disconnect callbacks may run on client threads other than the connect
        // loop.
        var disconnectNum = Interlocked.Increment(ref _disconnectCount);

        // Log disconnect reason for diagnostic purposes
        if (e.Exception != null)
        {
            _logger.Log($"[CLOUD] Disconnected (#{disconnectNum}): {e.Exception.Message}", "WARN");
        }
        else
        {
            _logger.Log($"[CLOUD] Disconnected (#{disconnectNum}): {e.Reason}", "WARN");
        }

        // Fire Disconnected event for subscribers
        var disconnected = Disconnected;
        // Copying the delegate first means a subscriber that unsubscribes during the loop cannot
        // change the list being walked.
        if (disconnected != null)
        {
            // Subscribers run one at a time and each is awaited, so one that throws is logged and
            // does not stop the rest.
            foreach (Func<Task> subscriber in
                disconnected.GetInvocationList().Cast<Func<Task>>())
            {
                try
                {
                    await subscriber();
                }
                catch (Exception ex)
                {
                    _logger.Log($"Disconnected handler error: {ex.Message}", "WARN");
                }
            }
        }
    }

    /// <summary>
    /// Clears the field before cleanup so EnsureClient sees null and builds a new client; it also
    /// detaches the message handler, so SetupSubscriptionsAsync must run again after the next
    /// successful connect.
    /// </summary>
    private void RebuildClient()
    {
        // Unsubscribe from events before disposing to break references held by the old client
        var cloudClientToDispose = _client;
        _client = null;

        if (cloudClientToDispose != null)
        {
            try
            {
                cloudClientToDispose.DisconnectedAsync -= OnClientDisconnectedAsync;
            }
            catch
            {
                // Ignore errors during unsubscribe
            }

            try
            {
                // Detaches the handler attached in SetupSubscriptionsAsync so the discarded client
                // no longer calls back into this instance.
                cloudClientToDispose.ApplicationMessageReceivedAsync -= OnMessageReceived;
            }
            catch
            {
                // Ignore errors during unsubscribe
            }

            try
            {
                // IMqttClient may hold large payload objects referenced by event handlers
                cloudClientToDispose.Dispose();
            }
            catch
            {
                // Ignore disposal errors
            }
        }
        // Don't recreate here - EnsureClient() will create on next connect
    }

    /// <summary>
    /// Forwards each incoming message to MessageReceived; with several subscribers all are invoked,
    /// but only the task of the last one is returned and awaited.
    /// </summary>
    private Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs e)
    {
        // Track invocation to detect duplicate registrations
        Interlocked.Increment(ref _messageHandlerInvocationCount);
        return MessageReceived?.Invoke(e) ?? Task.CompletedTask;
    }

    // Events
    public event Func<MqttApplicationMessageReceivedEventArgs, Task>? MessageReceived;

    /// <summary>
    /// Always uses MQTT 5.0, because the CUSTOM-JWT method relies on enhanced authentication; the
    /// token username is both client id and username, the password is null, and the token travels
    /// as authentication data. int.Parse throws a FormatException if Port is not numeric.
    /// </summary>
    private MqttClientOptions BuildConnectionOptions(JwtAccessTokenResult token, string nsHost)
    {
        // Limits the connection to TLS 1.2 or 1.3.
        var tlsOptions = new MqttClientTlsOptionsBuilder()
            .WithSslProtocols(System.Security.Authentication.SslProtocols.Tls12 |
                              System.Security.Authentication.SslProtocols.Tls13)
            .Build();

        _logger.Log("[JWT AUTH] Using MQTT 5.0 CUSTOM-JWT enhanced authentication", "INFO");
        // Logs only the token length, never its value.
        _logger.Log($"[JWT AUTH] ClientId: {token.Username}, Token length: {token.AccessToken.Length} chars", "INFO");

        var authData = Encoding.UTF8.GetBytes(token.AccessToken);

        // LWT configuration
        var willTopic = _statusPublisher.GetLwtTopic();
        // The broker publishes this retained will message if the connection drops without a clean
        // DISCONNECT, so later subscribers still see the offline state.
        var willPayload = _statusPublisher.GetLwtPayload();
        _logger.Log($"[LWT] Configured on {willTopic}", "INFO");

        return new MqttClientOptionsBuilder()
            .WithProtocolVersion(MqttProtocolVersion.V500)
            .WithTcpServer(nsHost, int.Parse(_config.Port))
            .WithClientId(token.Username)
            .WithCredentials(token.Username, (byte[]?)null)
            .WithKeepAlivePeriod(TimeSpan.FromSeconds(_config.KeepAliveSeconds))
            .WithCleanSession(_config.CleanSession)
            .WithSessionExpiryInterval((uint)_config.SessionExpirySeconds)
            .WithEnhancedAuthentication("CUSTOM-JWT", authData)
            .WithEnhancedAuthenticationHandler(new CustomJwtEnhancedAuthenticationHandler(_logger))
            .WithWillTopic(willTopic)
            .WithWillPayload(willPayload)
            .WithWillQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .WithWillRetain(true)
            .WithWillContentType("application/json; charset=utf-8")
            .WithWillPayloadFormatIndicator(MqttPayloadFormatIndicator.CharacterData)
            .WithTlsOptions(tlsOptions)
            .Build();
    }

    /// <summary>
    /// Authenticates by the client certificate during the TLS handshake, with no credentials in
    /// CONNECT; host and client id come from configuration.
    /// </summary>
    private MqttClientOptions BuildConnectionOptions(X509Certificate2 certificate)
    {
        // The certificate is passed as a collection because the TLS options builder takes a
        // collection.
        var certificates = new X509Certificate2Collection { certificate };

        // Any value other than "V311", including null, selects MQTT 5.0.
        var protocolVersion = _config.MqttProtocolVersion switch
        {
            "V311" => MqttProtocolVersion.V311,
            "V500" => MqttProtocolVersion.V500,
            _ => MqttProtocolVersion.V500
        };

        // LWT configuration
        var willTopic = _statusPublisher.GetLwtTopic();
        var willPayload = _statusPublisher.GetLwtPayload();
        _logger.Log($"[LWT] Configured on {willTopic}", "INFO");

        return new MqttClientOptionsBuilder()
            .WithProtocolVersion(protocolVersion)
            .WithTcpServer(_config.NsHost, int.Parse(_config.Port))
            .WithClientId(_config.ClientId)
            .WithKeepAlivePeriod(TimeSpan.FromSeconds(_config.KeepAliveSeconds))
            .WithCleanSession(_config.CleanSession)
            .WithSessionExpiryInterval((uint)_config.SessionExpirySeconds)
            .WithWillTopic(willTopic)
            .WithWillPayload(willPayload)
            .WithWillQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .WithWillRetain(true)
            .WithWillContentType("application/json; charset=utf-8")
            .WithWillPayloadFormatIndicator(MqttPayloadFormatIndicator.CharacterData)
            .WithTlsOptions(new MqttClientTlsOptionsBuilder()
                .WithClientCertificates(certificates)
                .Build())
            .Build();
    }

    /// <summary>
    /// Matches result items to filters by position: item 0 is the primary downstream topic, and
    /// item i+1 is additionalTopics[i]. With two enabled extra topics, three items back and two of
    /// them granted, the summary reads "2/3 topics active".
    /// </summary>
    private void LogSubscriptionResults(
        MqttClientSubscribeResult result,
        MqttClientSubscribeOptions options,
        string configTopic,
        List<Models.TopicSubscription> additionalTopics)
    {
        _logger.Log("=== Cloud Subscription Results ===", "INFO");

        // Log primary downstream subscription
        var totalSubscriptions = 0;
        // With no items, only the error is logged and no summary follows.
        if (result.Items.Count == 0)
        {
            _logger.Log("Subscription failed - no results returned from broker", "ERROR");
        }
        else
        {
            // Check primary downstream subscription (item[0])
            var primaryResult = result.Items.ElementAt(0);
            // The string prefix check accepts any granted reason code, whatever QoS the broker
            // actually granted.
            if (primaryResult.ResultCode.ToString().StartsWith("Granted"))
            {
                _logger.Log($"  [SUCCESS] {configTopic} - {primaryResult.ResultCode} (primary downstream)", "INFO");
                totalSubscriptions++;
            }
            else
            {
                _logger.Log($"  [FAILED]  {configTopic} - {primaryResult.ResultCode} (primary downstream)", "WARN");
            }

            // Validate result count
            var expectedResults = additionalTopics.Count + 1;
            // A short result list is logged as a warning rather than an error; the loop below then
            // checks only the items that came back.
            if (result.Items.Count < expectedResults)
            {
                _logger.Log($"Subscription results incomplete: expected {expectedResults}, got {result.Items.Count}", "WARN");
            }

            // Check additional subscriptions as far as results were returned
            for (int i = 0; i < additionalTopics.Count && (i + 1) < result.Items.Count; i++)
            {
                // The filters keep the order in which SetupSubscriptionsAsync added them, so index
                // i+1 is the same topic as additionalTopics[i].
                var topicFilter = options.TopicFilters[i + 1];
                var subResult = result.Items.ElementAt(i + 1);
                var topicConfig = additionalTopics[i];

                if (subResult.ResultCode.ToString().StartsWith("Granted"))
                {
                    _logger.Log($"  [SUCCESS] {topicFilter.Topic} - {subResult.ResultCode}", "INFO");
                    totalSubscriptions++;
                }
                else
                {
                    _logger.Log($"  [FAILED]  {topicFilter.Topic} - {subResult.ResultCode}", "WARN");
                    // The configured description is logged to help explain what the refused topic
                    // was for.
                    _logger.Log($"            Reason: {topicConfig.Description}", "WARN");
                }
            }

            var totalExpected = additionalTopics.Count + 1;
            _logger.Log($"=== Subscription Summary: {totalSubscriptions}/{totalExpected} topics active ===", "INFO");
        }
    }

    /// <summary>
    /// Safe to call more than once; it releases the client without sending DISCONNECT, so call
    /// DisconnectAsync first for a graceful close.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        // Unsubscribe all handlers before disposing
        if (_client != null)
        {
            _client.ApplicationMessageReceivedAsync -= OnMessageReceived;
            _client.DisconnectedAsync -= OnClientDisconnectedAsync;
            _client.Dispose();
            _client = null;
        }
    }
}
