// Stand-in for the BlueGiga BLED112 driver: the error a BGAPI command answers with.
namespace IxsavioDevices.BLE.BGAPI;

/// <summary>
/// A BGAPI command failed; ErrorCode is the BGAPI error code.
/// </summary>
public class BGAPIException : Exception
{
    /// <summary>Device not found / not connected (BGAPI "not connected").</summary>
    public const ushort NotConnected = 0x0186;
    /// <summary>The dongle is not plugged in or stopped answering.</summary>
    public const ushort DongleNotFound = 0x0181;
    /// <summary>The remote device refused the operation (ATT error range).</summary>
    public const ushort AttributeError = 0x0401;

    public BGAPIException(ushort errorCode, string message) : base(message)
    {
        ErrorCode = errorCode;
    }

    public ushort ErrorCode { get; }
}

/// <summary>
/// The value of an attribute as a read returns it.
/// </summary>
public sealed class AttributeValue
{
    internal AttributeValue(byte[] value)
    {
        data = value;
    }

    public readonly byte[] data;
}
