namespace Ixsavio.Sdk.Ble.Core.OS
{
    public enum OsVersion
    {
        NotSupported,
        Windows7,
        Windows8,
        Windows81,
        Windows10
    }
}
