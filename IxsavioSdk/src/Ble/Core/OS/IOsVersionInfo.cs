namespace Ixsavio.Sdk.Ble.Core.OS
{
    internal interface IOsVersionInfo
    {
        OsVersion GetOsVersion();
    }
}
