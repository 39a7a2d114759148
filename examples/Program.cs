// Examples: one short file per part, chosen by the first argument.
return args.FirstOrDefault() switch
{
    "004" => VitalsExample.Run(args[1..]),
    "006" => BluetoothExample.Run(args.Skip(1).ToArray()),
    "005" => VitalSigns.Run(),
    "001" => StethoscopeExample.Run(args.Skip(1).ToArray()),
    "003" => SdkExample.Run(args.Skip(1).ToArray()),
    _ => Usage(),
};

static int Usage()
{
    Console.Error.WriteLine("usage: dotnet run --project examples -- <part> [args]");
    return 2;
}
