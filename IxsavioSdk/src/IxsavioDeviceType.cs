/*
 * Lists the stethoscope models; each device reports one as its DeviceType.
 */
namespace Ixsavio.Sdk
{
    public enum IxsavioDeviceType
    {
        Core,
        Duo,
        Core2
    }
}
