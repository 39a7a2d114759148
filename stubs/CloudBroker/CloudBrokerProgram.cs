// Command line of the cloud broker stand-in (see CloudBrokerStandIn.cs): starts it and prints the
// settings that point MQTTBrokerService at it, then runs until Ctrl+C, SIGTERM or --minutes have passed.
//   dotnet run --project stubs/CloudBroker -- [--mode SelfSigned|Idp|X509] [--client-id ID]
//     [--host NAME] [--mqtt-port N] [--token-port N] [--crl-port N] [--token-lifetime SECONDS]
//     [--minutes N]
namespace CloudBroker;

public static class CloudBrokerProgram
{
    public static async Task<int> Main(string[] args)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            values[args[i].TrimStart('-')] = args[i + 1];
        }
        string Get(string name, string fallback) => values.TryGetValue(name, out var value) ? value : fallback;
        var mode = Get("mode", "SelfSigned");

        await using var standIn = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions
        {
            Host = Get("host", "localhost"),
            ClientId = Get("client-id", "device-1"),
            MqttPort = int.Parse(Get("mqtt-port", "0")),
            TokenPort = int.Parse(Get("token-port", "0")),
            CrlPort = int.Parse(Get("crl-port", "0")),
            TokenLifetimeSeconds = int.Parse(Get("token-lifetime", "3600")),
            Log = Console.WriteLine
        });
        if (mode != "SelfSigned")
        {
            // The service finds its client certificate in the CurrentUser\My store.
            standIn.InstallClientCertificate();
        }

        var settings = standIn.ServiceSettings(mode);
        Console.WriteLine();
        Console.WriteLine($"Start the service against this stand-in ({mode}):");
        Console.WriteLine("  dotnet run --project MQTTBrokerService -- " +
                          string.Join(" ", settings.Select(s => $"--{s.Key}={s.Value}")));
        Console.WriteLine("Commands on standard input: pub TOPIC PAYLOAD | stop | start | drop CLIENTID | retained TOPIC | refuse-reauth on|off");
        Console.WriteLine();

        using var stop = new CancellationTokenSource(TimeSpan.FromMinutes(double.Parse(Get("minutes", "30"))));
        // Ctrl+C or SIGTERM stop the stand-in's host, which ends the wait below, so the stores
        // are cleaned on the way out.
        using var any = CancellationTokenSource.CreateLinkedTokenSource(stop.Token, standIn.Stopping);
        _ = Task.Run(async () =>
        {
            while (Console.In.ReadLine() is { } line)
            {
                var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (words)
                    {
                        case ["pub", var topic, var payload]: await standIn.PublishAsync(topic, payload); break;
                        case ["stop"]: await standIn.StopBrokerAsync(); break;
                        case ["start"]: await standIn.StartBrokerAsync(); break;
                        case ["drop", var clientId]: await standIn.DropClientAsync(clientId); break;
                        case ["retained", var topic]: Console.WriteLine($"retained {topic}: {await standIn.RetainedAsync(topic)}"); break;
                        case ["refuse-reauth", var on]: standIn.RefuseReauthentication = on == "on"; break;
                        default: Console.WriteLine("unknown command: " + line); break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        });
        try
        {
            await Task.Delay(Timeout.Infinite, any.Token);
        }
        catch (OperationCanceledException)
        {
        }
        return 0;
    }
}
