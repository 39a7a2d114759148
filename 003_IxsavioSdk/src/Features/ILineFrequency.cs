namespace Ixsavio.Sdk.Features
{
    public interface ILineFrequency
    {
        LineFrequency LineFrequency { get; set; }
    }
}
