using Xunit;

namespace Program.Tests.Sdk;

/// <summary>
/// Tests that use SimulatedRadio.Default run one after another, since they share the radio.
/// </summary>
[CollectionDefinition(Name)]
public class SimulatedRadioCollection
{
    public const string Name = "SimulatedRadio";
}
