using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using MQTTBrokerService.Configuration;
using MQTTBrokerService.GatewayOnboarding;
using Xunit;

namespace Program.Tests.Mqtt;

public class NetworkEnvironmentTests
{
    // Failures: no Config.ini, and an environment file the service cannot read, come back
    // as failed results of their error type. The file is in the decryptor's format (V1- and
    // base64 of IV and AES-256-CFB ciphertext) made with a key of this test's.
    [Theory]
    [InlineData(null, NetworkEnvironmentErrorType.FileNotFound)]
    [InlineData("[File:Network]\nFP=env.dce\n", NetworkEnvironmentErrorType.ReadException)]
    public void Environment_read_reports_each_failure_by_its_type(string? configIni, NetworkEnvironmentErrorType expected)
    {
        var folder = Directory.CreateTempSubdirectory("network-environment-").FullName;
        try
        {
            var configPath = Path.Combine(folder, "Config.ini");
            if (configIni != null)
            {
                File.WriteAllText(configPath, configIni);
            }
            File.WriteAllText(Path.Combine(folder, "Companion.ini"), "[System]\nName=environment-device\n");
            using var aes = Aes.Create();
            aes.Key = RandomNumberGenerator.GetBytes(32);
            var iv = RandomNumberGenerator.GetBytes(16);
            // Spaces fill the JSON to whole blocks, as CFB without padding wants.
            var json = "{\"Environment\":\"QA\",\"IdpHost\":\"idp.test\"}".PadRight(48);
            var cipher = aes.EncryptCfb(Encoding.UTF8.GetBytes(json), iv, PaddingMode.None, 128);
            File.WriteAllText(Path.Combine(folder, "env.dce"), "V1-" + Convert.ToBase64String(iv.Concat(cipher).ToArray()));

            var result = new DefaultNetworkEnvironmentProvider(configPath, folder).GetEnvironment();

            Assert.False(result.Success);
            Assert.Equal(expected, result.ErrorType);
            Assert.Equal(configPath, result.ConfigPath);
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    // Success: an environment file encrypted with the decryptor's key as the code holds it
    // (read here, never changed) decrypts, and the provider hands on the environment, IdP
    // host and endpoint from it, the device id and the thumbprint (spaces dropped) from
    // Companion.ini. A fingerprint that is no SHA-1 thumbprint is a ReadException that still
    // carries what was read before it.
    [Fact]
    public void Environment_read_hands_on_the_decrypted_environment_and_rejects_a_bad_fingerprint()
    {
        var folder = Directory.CreateTempSubdirectory("network-environment-").FullName;
        var key = (byte[])typeof(NetworkEnvironmentDecryptor)
            .GetField("Key", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        try
        {
            using var aes = Aes.Create();
            aes.Key = key;
            var iv = RandomNumberGenerator.GetBytes(16);
            var json = "{\"Environment\":\"QA\",\"IdpHost\":\"idp.test\",\"Endpoint\":\"ns.test\"}".PadRight(64);
            var cipher = aes.EncryptCfb(Encoding.UTF8.GetBytes(json), iv, PaddingMode.None, 128);
            File.WriteAllText(Path.Combine(folder, "env.dce"), "V1-" + Convert.ToBase64String(iv.Concat(cipher).ToArray()));
            var configPath = Path.Combine(folder, "Config.ini");
            File.WriteAllText(configPath, "[File:Network]\nFP=env.dce\n");
            var thumbprint = RandomNumberGenerator.GetBytes(20);
            var companion = Path.Combine(folder, "Companion.ini");
            File.WriteAllText(companion, $"[System]\nName=environment-device\nFingerprint_QA={BitConverter.ToString(thumbprint).Replace('-', ' ')}\n");
            var provider = new DefaultNetworkEnvironmentProvider(configPath, folder);

            var result = provider.GetEnvironment();

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(("QA", "idp.test", "ns.test", "environment-device", Convert.ToHexString(thumbprint)),
                (result.Environment, result.IdpHost, result.Endpoint, result.DeviceId, result.CertificateFingerprint));

            File.WriteAllText(companion, "[System]\nName=environment-device\nFingerprint_QA=not-a-thumbprint\n");
            var bad = provider.GetEnvironment();

            Assert.False(bad.Success);
            Assert.Equal(NetworkEnvironmentErrorType.ReadException, bad.ErrorType);
            Assert.Equal(("QA", "idp.test", "not-a-thumbprint"), (bad.Environment, bad.IdpHost, bad.CertificateFingerprint));
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}
