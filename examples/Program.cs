// Examples: one short file per part, chosen by the first argument.
return args.FirstOrDefault() switch
{
    "005" => VitalSigns.Run(),
    _ => Usage(),
};

static int Usage()
{
    Console.Error.WriteLine("usage: dotnet run --project examples -- <part> [args]");
    return 2;
}
