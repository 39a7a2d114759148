namespace Ixsavio.Sdk.Core
{
    /// <summary>
    /// The firmware revision a device reports, as text and as its numeric parts.
    /// </summary>
    public interface IFirmwareInfo
    {
        string Version { get; }

        int Major { get; }

        int Minor { get; }

        int Revision { get; }
    }
}
