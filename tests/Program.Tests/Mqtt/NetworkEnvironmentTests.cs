using System.Security.Cryptography;
using System.Text;
using MQTTBrokerService.Configuration;
using Xunit;

namespace Program.Tests.Mqtt;

public class NetworkEnvironmentTests
{
    // M10 failures: each way Config.ini or the environment file it names can be wrong comes
    // back as the error type the code defines. The last case is a file in the decryptor's
    // format (V1- and base64 of IV and AES-256-CFB ciphertext) made with a key of this test's,
    // which the service cannot read.
    [Theory]
    [InlineData(null, NetworkEnvironmentErrorType.FileNotFound)]
    [InlineData("[System]\nName=x\n", NetworkEnvironmentErrorType.SectionNotFound)]
    [InlineData("[File:Network]\nOther=1\n", NetworkEnvironmentErrorType.EnvironmentKeyNotFound)]
    [InlineData("[File:Network]\nFP=  \n", NetworkEnvironmentErrorType.EnvironmentValueEmpty)]
    [InlineData("[File:Network]\nFP=env.dce\n", NetworkEnvironmentErrorType.ReadException)]
    public void Environment_read_reports_each_failure_by_its_type(string? configIni, NetworkEnvironmentErrorType expected)
    {
        var folder = Directory.CreateTempSubdirectory("m10-").FullName;
        try
        {
            var configPath = Path.Combine(folder, "Config.ini");
            if (configIni != null)
            {
                File.WriteAllText(configPath, configIni);
            }
            File.WriteAllText(Path.Combine(folder, "Companion.ini"), "[System]\nName=m10-device\n");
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
}
