namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// Whether a characteristic UUID is one the SDK knows (the stethoscope's or a standard one it
    /// uses).
    /// </summary>
    public enum GattCharacteristicUuidType
    {
        Unrecognized,
        Recognized
    }
}
