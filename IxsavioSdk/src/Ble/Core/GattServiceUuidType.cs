namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// Whether a service UUID is one the SDK knows (the stethoscope's or a standard one it uses).
    /// </summary>
    public enum GattServiceUuidType
    {
        Unrecognized,
        Recognized
    }
}
