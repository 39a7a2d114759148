using System.Security.Cryptography;
using Xunit;

namespace Program.Tests.Mqtt;

public class MonitorWakeTests
{
    // With a cloud host that never answers, the self-signed monitor loop retries on its
    // 1 s timer; an address added in the service's own network namespace wakes it at once.
    [Fact]
    public async Task Monitor_loop_wakes_on_its_timer_and_on_a_network_change()
    {
        using var service = new BrokerProcess(
            s =>
            {
                using var rsa = RSA.Create(2048);
                File.WriteAllText(Path.Combine(s.Folder, "key.pem"), rsa.ExportPkcs8PrivateKeyPem());
            },
            true,
            "--Dev:Jwt:Mode=SelfSigned", "--Dev:NamespaceHost=127.0.0.1", "--Dev:ClientId=monitor-device", "--Dev:Jwt:Issuer=monitor-device",
            "--Dev:Jwt:Kid=monitor-device", "--Dev:Jwt:PrivateKeyPath={Folder}/key.pem", "--Connection:MonitorIntervalSeconds=1", "--Connection:MaxRetries=1");
        await service.WaitForAsync("Cloud connection lost, attempting to reconnect", times: 2);
        Assert.Equal(0, service.Count("Monitor loop woken early"));

        await service.ChangeNetworkAsync();

        await service.WaitForAsync("[NETWORK] Address changed");
        await service.WaitForAsync("[NETWORK] Monitor loop woken early by network change event");
    }
}
