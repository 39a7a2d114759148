using System.Text.Json;
using MQTTBrokerService.GatewayOnboarding;

namespace MQTTBrokerService.Configuration;

/// <summary>
/// Reads the device's network environment from disk:
/// <list type="bullet">
/// <item>Config.ini, section [File:Network], key FP: the encrypted environment file, a name in
/// the DCE files folder or a full path.</item>
/// <item>The environment file, in the format <see cref="NetworkEnvironmentDecryptor"/> reads: a
/// JSON object with Environment, IdpHost and Endpoint.</item>
/// <item>Companion.ini beside Config.ini, section [System]: Name (the device id, else the
/// machine name) and Fingerprint_&lt;Environment&gt;, the SHA-1 thumbprint of the device
/// certificate, absent until the device is provisioned.</item>
/// </list>
/// </summary>
public static class NetworkEnvironmentConfigReader
{
    /// <summary>
    /// Folder of Config.ini, Companion.ini and the DCE files when no path is given: ValviRel Health
    /// under %ProgramData%, else under the common application data folder.
    /// </summary>
    internal static readonly string DefaultFolder = Path.Combine(
        Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "ValviRel Health");

    /// <summary>
    /// Null paths mean the default folder; the DCE files default to the folder of Config.ini.
    /// Never throws: every failure comes back as an error result.
    /// </summary>
    public static NetworkEnvironmentResult GetEnvironment(string? configPath, string? datFilesPath)
    {
        configPath ??= Path.Combine(DefaultFolder, "Config.ini");
        datFilesPath ??= Path.GetDirectoryName(configPath) ?? ".";
        string? environment = null, idpHost = null, endpoint = null, fingerprint = null;

        NetworkEnvironmentResult Error(NetworkEnvironmentErrorType type, string message) =>
            NetworkEnvironmentResult.CreateError(type, message, configPath, datFilesPath,
                environment, fingerprint, idpHost, endpoint);

        if (!File.Exists(configPath))
        {
            return Error(NetworkEnvironmentErrorType.FileNotFound, $"Config.ini not found: {configPath}");
        }

        try
        {
            if (!ReadIni(configPath).TryGetValue("File:Network", out var network))
            {
                return Error(NetworkEnvironmentErrorType.SectionNotFound, $"No [File:Network] section in {configPath}");
            }
            if (!network.TryGetValue("FP", out var fp))
            {
                return Error(NetworkEnvironmentErrorType.EnvironmentKeyNotFound, $"No FP key in [File:Network] of {configPath}");
            }
            if (string.IsNullOrWhiteSpace(fp))
            {
                return Error(NetworkEnvironmentErrorType.EnvironmentValueEmpty, $"FP in [File:Network] of {configPath} is empty");
            }

            using (var json = NetworkEnvironmentDecryptor.DecryptToJson(File.ReadAllBytes(Path.Combine(datFilesPath, fp.Trim()))))
            {
                string? Get(string name) =>
                    json.RootElement.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
                        ? value.GetString()!.Trim()
                        : null;
                environment = Get("Environment");
                idpHost = Get("IdpHost") ?? string.Empty;
                endpoint = Get("Endpoint") ?? string.Empty;
            }
            if (string.IsNullOrEmpty(environment))
            {
                return Error(NetworkEnvironmentErrorType.ReadException, $"Environment file {fp.Trim()} names no environment");
            }

            var system = ReadIni(CompanionPath(configPath)).GetValueOrDefault("System");
            var deviceId = system?.GetValueOrDefault("Name")?.Trim();
            fingerprint = system?.GetValueOrDefault("Fingerprint_" + environment)?.Replace(" ", string.Empty) ?? string.Empty;
            if (fingerprint.Length > 0 && (fingerprint.Length != 40 || !fingerprint.All(Uri.IsHexDigit)))
            {
                return Error(NetworkEnvironmentErrorType.ReadException, $"Fingerprint_{environment} is not a SHA-1 thumbprint: {fingerprint}");
            }

            return NetworkEnvironmentResult.CreateSuccess(environment, fingerprint, idpHost!, endpoint!,
                string.IsNullOrEmpty(deviceId) ? Environment.MachineName : deviceId);
        }
        catch (Exception ex)
        {
            return Error(NetworkEnvironmentErrorType.ReadException, $"Could not read the network environment: {ex.Message}");
        }
    }

    /// <summary>Companion.ini sits beside Config.ini.</summary>
    internal static string CompanionPath(string configPath) =>
        Path.Combine(Path.GetDirectoryName(configPath) ?? ".", "Companion.ini");

    /// <summary>
    /// Sections of an INI file with their key=value pairs, names case-insensitive; lines starting
    /// with ; or # are comments. A missing file reads as empty.
    /// </summary>
    internal static Dictionary<string, Dictionary<string, string>> ReadIni(string path)
    {
        var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(path))
        {
            return sections;
        }

        Dictionary<string, string>? section = null;
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
            {
                continue;
            }
            if (line[0] == '[' && line[^1] == ']')
            {
                var name = line[1..^1].Trim();
                if (!sections.TryGetValue(name, out section))
                {
                    sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
                continue;
            }
            var eq = line.IndexOf('=');
            if (section != null && eq > 0)
            {
                section[line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }
        return sections;
    }
}
