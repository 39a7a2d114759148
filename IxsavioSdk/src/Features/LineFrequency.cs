namespace Ixsavio.Sdk.Features
{
    /// <summary>
    /// Frequency of the mains power, whose hum the ECG filter removes.
    /// </summary>
    public enum LineFrequency
    {
        FiftyHertz,
        SixtyHertz
    }
}
