namespace MQTTBrokerService.Configuration;

/// <summary>
/// Immutable snapshot of the broker's environment + cert identity.
/// </summary>
/// <param name="Provisioned">True when the device is provisioned.</param>
/// <param name="NetworkEnvironment">
/// Environment name (e.g. "Staging").
/// </param>
/// <param name="CertThumbprint">
/// Thumbprint of the MQTT-authenticating cert, or empty when unprovisioned.
/// </param>
/// <param name="ClientId">Client id of the device.</param>
/// <param name="IdpHost">FQDN of the IdP.</param>
public sealed record DeviceIdentity(
    bool Provisioned,
    string NetworkEnvironment,
    string CertThumbprint,
    string ClientId,
    string IdpHost)
{
    /// <summary>
    /// The thumbprint is taken from TokenCertThumbprint (Idp mode) if set, otherwise from
    /// CertThumbprint (X.509 mode). In SelfSigned mode both are empty.
    /// </summary>
    public static DeviceIdentity From(BrokerConfiguration cfg) => new(
        Provisioned: cfg.DeviceProvisioned,
        NetworkEnvironment: cfg.NetworkEnvironment,
        CertThumbprint: string.IsNullOrEmpty(cfg.TokenCertThumbprint)
            ? cfg.CertThumbprint
            : cfg.TokenCertThumbprint,
        ClientId: cfg.ClientId,
        IdpHost: cfg.IdpHost);

    /// <summary>
    /// The unprovisioned form omits the client id, thumbprint and IdP host.
    /// </summary>
    public override string ToString() => Provisioned
        ? $"{NetworkEnvironment}/{ClientId} (thumbprint {CertThumbprint}, idp {IdpHost})"
        : $"{NetworkEnvironment}/unprovisioned";
}
