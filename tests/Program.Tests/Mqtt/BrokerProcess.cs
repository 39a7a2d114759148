using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Program.Tests.Mqtt;

/// <summary>
/// The built broker service run as its own process in a fresh temporary folder: ProgramData
/// points there (its files go in "ValviRel Health" below it), FileLogging:LogPath is its logs
/// folder, the local broker takes free ports, and further settings come as arguments ({Folder}
/// in them stands for the folder). With
/// <c>isolatedNetwork</c> it runs in its own network namespace (unshare), where a line on
/// <see cref="ChangeNetworkAsync"/> adds an address. Dispose kills it and removes the folder.
/// </summary>
internal sealed class BrokerProcess : IDisposable
{
    private readonly Process _process;
    private readonly ConcurrentQueue<string> _output = new();

    public string Folder { get; }
    public string DataFolder => Path.Combine(Folder, "ValviRel Health");
    public string LogFolder => Path.Combine(Folder, "logs");
    public int Port { get; } = FreePort();
    /// <summary>Environment variables for the service, set by <c>prepare</c>.</summary>
    public Dictionary<string, string> EnvironmentVariables { get; } = new();

    public BrokerProcess(Action<BrokerProcess>? prepare = null, bool isolatedNetwork = false, params string[] settings)
    {
        Folder = Path.Combine(Path.GetTempPath(), "broker-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataFolder);
        prepare?.Invoke(this);

        var args = new List<string>
        {
            "exec", typeof(MQTTBrokerService.VersionInfo).Assembly.Location,
            $"--LocalBroker:Port={Port}", $"--LocalBroker:WebSocketPort={FreePort()}",
            $"--FileLogging:LogPath={LogFolder}{Path.DirectorySeparatorChar}"
        };
        args.AddRange(settings.Select(s => s.Replace("{Folder}", Folder)));

        var start = new ProcessStartInfo(isolatedNetwork ? "unshare" : "timeout")
        {
            RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true
        };
        if (isolatedNetwork)
        {
            // The service runs in the background so the shell can add an address on request.
            foreach (var arg in new[] { "-rn", "sh", "-c", "ip link set lo up && \"$@\" & read x; ip addr add 127.0.0.2/32 dev lo; wait", "sh", "timeout" })
            {
                start.ArgumentList.Add(arg);
            }
        }
        // timeout ends the service by itself should the test host die before Dispose.
        start.ArgumentList.Add("300");
        start.ArgumentList.Add("dotnet");
        foreach (var arg in args)
        {
            start.ArgumentList.Add(arg);
        }
        start.Environment["ProgramData"] = Folder;
        foreach (var (name, value) in EnvironmentVariables)
        {
            start.Environment[name] = value;
        }

        _process = Process.Start(start)!;
        _process.OutputDataReceived += (_, e) => _output.Enqueue(e.Data ?? "");
        _process.ErrorDataReceived += (_, e) => _output.Enqueue(e.Data ?? "");
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public bool HasExited => _process.HasExited;

    public string Output => string.Join("\n", _output);

    /// <summary>Lines of the service's output that contain <paramref name="text"/>.</summary>
    public int Count(string text) => _output.Count(l => l.Contains(text, StringComparison.Ordinal));

    /// <summary>Waits until <paramref name="text"/> has appeared <paramref name="times"/> times.</summary>
    public async Task WaitForAsync(string text, int seconds = 20, int times = 1)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (Count(text) < times)
        {
            if (_process.HasExited || DateTime.UtcNow > deadline)
            {
                throw new Xunit.Sdk.XunitException($"\"{text}\" not seen {times} time(s); service output:\n{Output}");
            }
            await Task.Delay(100);
        }
    }

    public Task ChangeNetworkAsync() => _process.StandardInput.WriteLineAsync("change");

    public static int FreePort() => CloudBroker.CloudBrokerStandIn.FreePort();

    public void Dispose()
    {
        _process.Kill(entireProcessTree: true);
        _process.WaitForExit(10000);
        _process.Dispose();
        Directory.Delete(Folder, recursive: true);
    }
}

/// <summary>
/// A self-signed device certificate with CN <c>cn</c>, kept in CurrentUser\My (where the service
/// looks with Auth:StoreLocation=CurrentUser) from <see cref="Store"/> until disposed.
/// </summary>
internal sealed class DeviceCertificate : IDisposable
{
    private readonly X509Certificate2 _certificate;

    public DeviceCertificate(string cn, DateTimeOffset? notAfter = null)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + cn, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), notAfter ?? DateTimeOffset.UtcNow.AddDays(1));
        _certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null,
            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
    }

    public string Thumbprint => _certificate.Thumbprint;

    public void Store() => Use(store => store.Add(_certificate));

    public void Dispose()
    {
        Use(store => store.Remove(_certificate));
        _certificate.Dispose();
    }

    private static void Use(Action<X509Store> action)
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        action(store);
    }
}
