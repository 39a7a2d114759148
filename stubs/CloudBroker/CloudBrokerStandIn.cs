// Stand-in for the cloud MQTT broker and its identity provider, used by MQTTBrokerService.
// - An MQTT 5 broker over TLS (MQTTnet's server) on 127.0.0.1. It admits a client that logs in
//   with the CUSTOM-JWT enhanced authentication (a JWT checked for signature, issuer, audience,
//   lifetime and sub = client id) or with a client certificate issued by its CA (CN = client id),
//   and answers re-authentication (AUTH reason 25) with AUTH Success, or refuses it with a
//   DISCONNECT (NotAuthorized) when RefuseReauthentication is set.
// - An HTTPS token endpoint that requires a client certificate of its CA and issues
//   client-credentials access tokens whose aud names the broker host.
// - The CA's CRL over plain HTTP, named by the server certificate's CRL distribution point.
// The CA, server and client certificates (ECDSA) and the JWT signing keys are made at run time.
// The CA is added to the CurrentUser\Root store while the stand-in runs, so TLS clients of this
// user trust it.
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.IdentityModel.Tokens;
using MQTTnet;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace CloudBroker;

/// <summary>Settings of the stand-in; a port of 0 takes a free one.</summary>
public sealed class CloudBrokerOptions
{
    /// <summary>Host name of the broker: in the server certificate and in the tokens' aud.</summary>
    public string Host { get; init; } = "localhost";
    public int MqttPort { get; init; }
    public int TokenPort { get; init; }
    public int CrlPort { get; init; }
    /// <summary>Device id: CN of the client certificate, sub of the tokens.</summary>
    public string ClientId { get; init; } = "device-1";
    public string DevIssuer { get; init; } = "cloudbroker-dev";
    public string DevKid { get; init; } = "dev-key";
    public int TokenLifetimeSeconds { get; init; } = 3600;
    public Action<string>? Log { get; init; }
}

/// <summary>A message a client published to the stand-in broker.</summary>
public sealed record ReceivedMessage(string ClientId, string Topic, string Payload, MqttQualityOfServiceLevel QoS, bool Retain);

public sealed class CloudBrokerStandIn : IAsyncDisposable
{
    private const string IdpIssuer = "cloudbroker-idp";
    private const string IdpKid = "idp-key";
    private const string AdapterKey = "cloudbroker.adapter";

    private readonly CloudBrokerOptions _options;
    private readonly X509Certificate2 _ca;
    private readonly X509Certificate2 _serverCertificate;
    // RSA keys are slow to make, so one development key serves every stand-in of the process.
    private static readonly Lazy<RSA> s_devKey = new(() => RSA.Create(2048));
    private readonly ECDsa _idpKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly byte[] _crl;
    private readonly string _workDirectory;
    private readonly ConcurrentQueue<ReceivedMessage> _received = new();
    private readonly ConcurrentQueue<string> _logins = new();
    private WebApplication? _http;
    private MqttServer? _broker;
    private int _reauthentications;
    private int _tokensIssued;
    private bool _clientCertificateInstalled;

    private CloudBrokerStandIn(CloudBrokerOptions options)
    {
        _options = options;
        MqttPort = options.MqttPort != 0 ? options.MqttPort : FreePort();
        TokenPort = options.TokenPort != 0 ? options.TokenPort : FreePort();
        CrlPort = options.CrlPort != 0 ? options.CrlPort : FreePort();
        _workDirectory = Directory.CreateTempSubdirectory("cloudbroker-").FullName;

        // A name unique to this run keeps CRLs cached by earlier runs from being taken for this CA's.
        using var caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var caRequest = new CertificateRequest($"CN=CloudBroker Stand-in CA {Guid.NewGuid():N}", caKey, HashAlgorithmName.SHA256);
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
        _ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));

        _serverCertificate = Issue(options.Host, "1.3.6.1.5.5.7.3.1", request =>
        {
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(options.Host);
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { CrlUrl }));
        });
        ClientCertificate = Issue(options.ClientId, "1.3.6.1.5.5.7.3.2", _ => { });
        _crl = new CertificateRevocationListBuilder().Build(_ca, 1, DateTimeOffset.UtcNow.AddDays(1), HashAlgorithmName.SHA256);

        DevKeyPath = Path.Combine(_workDirectory, "dev-jwt-key.pem");
        File.WriteAllText(DevKeyPath, s_devKey.Value.ExportPkcs8PrivateKeyPem());
    }

    public string Host => _options.Host;
    public string ClientId => _options.ClientId;
    public int MqttPort { get; }
    public int TokenPort { get; }
    public int CrlPort { get; }
    public string TokenUrl => $"https://{_options.Host}:{TokenPort}/connect/mtls/token";
    public string CrlUrl => $"http://{_options.Host}:{CrlPort}/ca.crl";
    /// <summary>Client certificate (with its key) of the device, issued by the CA.</summary>
    public X509Certificate2 ClientCertificate { get; }
    /// <summary>PKCS#8 PEM file of the key that signs self-signed development JWTs.</summary>
    public string DevKeyPath { get; }
    /// <summary>When set, a re-authentication is refused with a DISCONNECT (NotAuthorized).</summary>
    public bool RefuseReauthentication { get; set; }
    public int Reauthentications => Volatile.Read(ref _reauthentications);
    public int TokensIssued => Volatile.Read(ref _tokensIssued);
    /// <summary>One entry per admitted login: "CUSTOM-JWT" or "X509".</summary>
    public IReadOnlyCollection<string> Logins => _logins.ToArray();
    public IReadOnlyList<ReceivedMessage> Received => _received.ToArray();
    /// <summary>Cancelled when the stand-in's host is told to stop (Ctrl+C, SIGTERM).</summary>
    public CancellationToken Stopping => _http!.Lifetime.ApplicationStopping;

    public static async Task<CloudBrokerStandIn> StartAsync(CloudBrokerOptions options)
    {
        var standIn = new CloudBrokerStandIn(options);
        using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            root.Open(OpenFlags.ReadWrite);
            root.Add(X509CertificateLoader.LoadCertificate(standIn._ca.RawData));
        }
        await standIn.StartHttpAsync();
        await standIn.StartBrokerAsync();
        return standIn;
    }

    /// <summary>Settings that point 002 at this stand-in, for the mode SelfSigned, Idp or X509.</summary>
    public IReadOnlyDictionary<string, string> ServiceSettings(string mode)
    {
        var settings = new Dictionary<string, string> { ["Cloud:Port"] = MqttPort.ToString() };
        switch (mode)
        {
            case "SelfSigned":
                settings["Dev:UseAccessToken"] = "true";
                settings["Dev:Jwt:Mode"] = "SelfSigned";
                settings["Dev:NamespaceHost"] = Host;
                settings["Dev:ClientId"] = ClientId;
                settings["Dev:Jwt:Issuer"] = _options.DevIssuer;
                settings["Dev:Jwt:Kid"] = _options.DevKid;
                settings["Dev:Jwt:PrivateKeyPath"] = DevKeyPath;
                break;
            case "Idp":
                settings["Dev:UseAccessToken"] = "true";
                settings["Dev:Jwt:Mode"] = "Idp";
                settings["Dev:TokenUrl"] = TokenUrl;
                settings["Dev:CertThumbprint"] = ClientCertificate.Thumbprint;
                settings["Auth:StoreLocation"] = "CurrentUser";
                break;
            case "X509":
                settings["Dev:UseAccessToken"] = "false";
                settings["Dev:NamespaceHost"] = Host;
                settings["Dev:CertThumbprint"] = ClientCertificate.Thumbprint;
                settings["Auth:StoreLocation"] = "CurrentUser";
                break;
            default:
                throw new ArgumentException("Mode is SelfSigned, Idp or X509.", nameof(mode));
        }
        return settings;
    }

    /// <summary>Puts the client certificate with its key into CurrentUser\My (removed on dispose).</summary>
    public void InstallClientCertificate()
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(ClientCertificate);
        _clientCertificateInstalled = true;
    }

    /// <summary>Starts the MQTT broker (again, after StopBrokerAsync) on the same port.</summary>
    public async Task StartBrokerAsync()
    {
        var serverOptions = new MqttServerOptionsBuilder()
            .WithoutDefaultEndpoint()
            .WithEncryptedEndpoint()
            .WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback)
            .WithEncryptedEndpointBoundIPV6Address(IPAddress.None)
            .WithEncryptedEndpointPort(MqttPort)
            .WithEncryptionCertificate(_serverCertificate)
            .WithClientCertificate(AcceptClientCertificate)
            .Build();
        var broker = new MqttServerFactory().CreateMqttServer(serverOptions);
        broker.ValidatingConnectionAsync += ValidateConnectionAsync;
        broker.InterceptingInboundPacketAsync += InterceptInboundPacketAsync;
        broker.InterceptingPublishAsync += e =>
        {
            var message = e.ApplicationMessage;
            var received = new ReceivedMessage(e.ClientId, message.Topic, Encoding.UTF8.GetString(message.Payload),
                message.QualityOfServiceLevel, message.Retain);
            _received.Enqueue(received);
            Log($"PUBLISH from {e.ClientId}: {received.Topic} (QoS {(int)received.QoS}, retain {received.Retain}) {received.Payload}");
            return Task.CompletedTask;
        };
        await broker.StartAsync();
        _broker = broker;
        Log($"MQTT broker listening on 127.0.0.1:{MqttPort} (TLS)");
    }

    /// <summary>Stops the MQTT broker, as when the cloud goes away; retained messages go with it.</summary>
    public async Task StopBrokerAsync()
    {
        var broker = _broker;
        _broker = null;
        if (broker is null) return;
        await broker.StopAsync(new MqttServerStopOptions());
        broker.Dispose();
        Log("MQTT broker stopped");
    }

    /// <summary>Drops a client's connection as a network loss would, so its will is published.</summary>
    public Task DropClientAsync(string clientId) =>
        Broker.DisconnectClientAsync(clientId, new MqttServerClientDisconnectOptions { ReasonCode = MqttDisconnectReasonCode.UnspecifiedError });

    /// <summary>Publishes a message from the cloud side to the clients subscribed to it.</summary>
    public Task PublishAsync(string topic, string payload, MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.AtLeastOnce) =>
        Broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(
            new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).WithQualityOfServiceLevel(qos).Build())
        { SenderClientId = "cloud" });

    /// <summary>Payload of the retained message on a topic, or null.</summary>
    public async Task<string?> RetainedAsync(string topic)
    {
        var message = await Broker.GetRetainedMessageAsync(topic);
        return message is null ? null : Encoding.UTF8.GetString(message.Payload);
    }

    /// <summary>Waits until a received message matches, or fails after the timeout.</summary>
    public async Task<ReceivedMessage> WaitForMessageAsync(Func<ReceivedMessage, bool> match, int timeoutMs = 10000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (DateTime.UtcNow < until)
        {
            var found = _received.FirstOrDefault(match);
            if (found is not null) return found;
            await Task.Delay(50);
        }
        throw new TimeoutException("No matching message reached the stand-in cloud broker.");
    }

    private MqttServer Broker => _broker ?? throw new InvalidOperationException("The broker is stopped.");

    private X509Certificate2 Issue(string commonName, string usageOid, Action<CertificateRequest> extend)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest($"CN={commonName}", key, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(usageOid) }, false));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(_ca, true, false));
        extend(request);
        var serial = RandomNumberGenerator.GetBytes(16);
        serial[0] &= 0x7F;
        using var issued = request.Create(_ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(7), serial);
        using var withKey = issued.CopyWithPrivateKey(key);
        // A PKCS#12 round trip gives a certificate whose key outlives the one made here.
        return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null, X509KeyStorageFlags.Exportable);
    }

    private bool IsIssuedByCa(X509Certificate? certificate, string usageOid)
    {
        if (certificate is null) return false;
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(_ca);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.ApplicationPolicy.Add(new Oid(usageOid));
        return chain.Build(certificate as X509Certificate2 ?? X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()));
    }

    // The TLS layer lets a client without certificate through (it logs in with a JWT instead);
    // one that shows a certificate must show one of this CA.
    private bool AcceptClientCertificate(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors errors) =>
        certificate is null || IsIssuedByCa(certificate, "1.3.6.1.5.5.7.3.2");

    private Task ValidateConnectionAsync(ValidatingConnectionEventArgs e)
    {
        string login;
        string? refusal;
        if (e.AuthenticationMethod == "CUSTOM-JWT")
        {
            login = "CUSTOM-JWT";
            refusal = CheckToken(e.AuthenticationData, e.ClientId);
            if (refusal is null && e.UserName != e.ClientId) refusal = "user name is not the token's sub";
        }
        else if (e.AuthenticationMethod is not null)
        {
            login = e.AuthenticationMethod;
            refusal = "unknown authentication method";
        }
        else
        {
            login = "X509";
            var certificate = e.ClientCertificate;
            refusal = certificate is null ? "no client certificate and no token"
                : certificate.GetNameInfo(X509NameType.SimpleName, false) != e.ClientId ? "client id is not the certificate's CN"
                : null;
        }

        if (refusal is null)
        {
            e.ReasonCode = MqttConnectReasonCode.Success;
            e.SessionItems[AdapterKey] = e.ChannelAdapter;
            _logins.Enqueue(login);
            Log($"CONNECT {e.ClientId} admitted ({login})");
        }
        else
        {
            e.ReasonCode = login == "X509" || login == "CUSTOM-JWT" ? MqttConnectReasonCode.NotAuthorized : MqttConnectReasonCode.BadAuthenticationMethod;
            e.ReasonString = refusal;
            Log($"CONNECT {e.ClientId} refused ({login}): {refusal}");
        }
        return Task.CompletedTask;
    }

    // MQTTnet's server does not take AUTH packets after CONNECT: re-authentication is answered here.
    private Task InterceptInboundPacketAsync(InterceptingPacketEventArgs e)
    {
        if (e.Packet is not MqttAuthPacket auth) return Task.CompletedTask;
        // The server goes on with a PINGREQ in its place, so the AUTH counts as the client's
        // activity for the keep-alive check.
        e.Packet = MqttPingReqPacket.Instance;

        var refusal = auth.ReasonCode != MqttAuthenticateReasonCode.ReAuthenticate ? "not a re-authentication"
            : auth.AuthenticationMethod != "CUSTOM-JWT" ? "unknown authentication method"
            : RefuseReauthentication ? "re-authentication refused"
            : CheckToken(auth.AuthenticationData, e.ClientId);
        if (refusal is not null)
        {
            Log($"AUTH from {e.ClientId} refused: {refusal}");
            var broker = Broker;
            _ = Task.Run(() => broker.DisconnectClientAsync(e.ClientId,
                new MqttServerClientDisconnectOptions { ReasonCode = MqttDisconnectReasonCode.NotAuthorized, ReasonString = refusal }));
            return Task.CompletedTask;
        }

        Interlocked.Increment(ref _reauthentications);
        Log($"AUTH from {e.ClientId}: re-authenticated");
        var adapter = (MQTTnet.Adapter.IMqttChannelAdapter)e.SessionItems[AdapterKey]!;
        return adapter.SendPacketAsync(new MqttAuthPacket
        {
            AuthenticationMethod = "CUSTOM-JWT",
            ReasonCode = MqttAuthenticateReasonCode.Success
        }, e.CancellationToken);
    }

    // Null when the token is valid for this broker and names the client; else the reason.
    private string? CheckToken(byte[]? data, string clientId)
    {
        if (data is null || data.Length == 0) return "no token";
        var parameters = new TokenValidationParameters
        {
            ValidIssuers = new[] { IdpIssuer, _options.DevIssuer },
            ValidAudiences = new[] { Host, Host + "/" },
            IssuerSigningKeys = new SecurityKey[]
            {
                new ECDsaSecurityKey(_idpKey) { KeyId = IdpKid },
                new RsaSecurityKey(s_devKey.Value) { KeyId = _options.DevKid }
            },
            CryptoProviderFactory = new CryptoProviderFactory { CacheSignatureProviders = false },
            ClockSkew = TimeSpan.Zero,
            RequireExpirationTime = true
        };
        try
        {
            var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
            var principal = handler.ValidateToken(Encoding.UTF8.GetString(data), parameters, out _);
            return principal.FindFirst("sub")?.Value == clientId ? null : "token sub is not the client id";
        }
        catch (Exception ex)
        {
            return "invalid token: " + ex.Message;
        }
    }

    private async Task StartHttpAsync()
    {
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrelCore().ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, TokenPort, listen => listen.UseHttps(https =>
            {
                https.ServerCertificate = _serverCertificate;
                https.ClientCertificateMode = ClientCertificateMode.RequireCertificate;
                https.ClientCertificateValidation = (certificate, _, _) => IsIssuedByCa(certificate, "1.3.6.1.5.5.7.3.2");
            }));
            kestrel.Listen(IPAddress.Loopback, CrlPort);
        });
        _http = builder.Build();
        _http.Run(HandleHttpAsync);
        await _http.StartAsync();
        Log($"Token endpoint {TokenUrl} (mTLS), CRL {CrlUrl}");
    }

    private async Task HandleHttpAsync(HttpContext context)
    {
        var request = context.Request;
        if (context.Connection.LocalPort == CrlPort && request.Method == "GET" && request.Path == "/ca.crl")
        {
            Log("CRL served");
            context.Response.ContentType = "application/pkix-crl";
            await context.Response.Body.WriteAsync(_crl);
            return;
        }
        if (context.Connection.LocalPort != TokenPort || request.Method != "POST" || request.Path != "/connect/mtls/token" || !request.HasFormContentType)
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }

        var form = await request.ReadFormAsync();
        var clientId = form["client_id"].ToString();
        var certificate = context.Connection.ClientCertificate;
        string? error = form["grant_type"] != "client_credentials" ? "unsupported_grant_type"
            : certificate is null || certificate.GetNameInfo(X509NameType.SimpleName, false) != clientId ? "invalid_client"
            : null;
        if (error is not null)
        {
            Log($"TOKEN refused for '{clientId}': {error}");
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            await context.Response.WriteAsJsonAsync(new Dictionary<string, string> { ["error"] = error });
            return;
        }

        var now = DateTimeOffset.UtcNow;
        var claims = new List<Claim>
        {
            new("sub", clientId),
            new("client_id", clientId),
            new("jti", Guid.NewGuid().ToString("N")),
            new("iat", now.ToUnixTimeSeconds().ToString(), ClaimValueTypes.Integer64)
        };
        if (!string.IsNullOrEmpty(form["scope"])) claims.Add(new Claim("scope", form["scope"].ToString()));
        var credentials = new SigningCredentials(new ECDsaSecurityKey(_idpKey) { KeyId = IdpKid }, SecurityAlgorithms.EcdsaSha256)
        {
            CryptoProviderFactory = new CryptoProviderFactory { CacheSignatureProviders = false }
        };
        var token = new JwtSecurityToken(IdpIssuer, Host, claims, now.UtcDateTime, now.AddSeconds(_options.TokenLifetimeSeconds).UtcDateTime, credentials);
        Interlocked.Increment(ref _tokensIssued);
        Log($"TOKEN issued to {clientId}, aud {Host}, expires in {_options.TokenLifetimeSeconds}s");
        await context.Response.WriteAsJsonAsync(new Dictionary<string, object>
        {
            ["access_token"] = new JwtSecurityTokenHandler().WriteToken(token),
            ["token_type"] = "Bearer",
            ["expires_in"] = _options.TokenLifetimeSeconds
        });
    }

    private void Log(string message) => _options.Log?.Invoke("[cloudbroker] " + message);

    // Ports are handed out in turn from below the usual ephemeral range (32768 up), so neither
    // another pick in this process nor an outgoing connection's local port takes one before it is bound.
    private static int s_lastPort = 20000 + Random.Shared.Next(10000);

    /// <summary>A free port on 127.0.0.1 that no other call in this process has handed out.</summary>
    public static int FreePort()
    {
        while (true)
        {
            var port = Interlocked.Increment(ref s_lastPort);
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
                listener.Stop();
                return port;
            }
            catch (SocketException)
            {
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        await StopBrokerAsync();
        if (_http is not null)
        {
            await _http.StopAsync();
            await _http.DisposeAsync();
        }
        using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            root.Open(OpenFlags.ReadWrite);
            root.Remove(_ca);
        }
        if (_clientCertificateInstalled)
        {
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(ClientCertificate);
        }
        Directory.Delete(_workDirectory, true);
        _idpKey.Dispose();
    }
}
