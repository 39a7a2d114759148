/*
 * Carries the device whose state changed. Unlike the other event data types here, it does not
 * derive from EventArgs.
 */
namespace Ixsavio.Sdk.Core
{
    public class DevicesChangedEventArgs
    {
        private readonly IIxsavioDevice _ixsavioDevice;

        public DevicesChangedEventArgs(IIxsavioDevice ixsavioDevice)
        {
            _ixsavioDevice = ixsavioDevice;
        }

        public IIxsavioDevice IxsavioDevice => _ixsavioDevice;
    }
}
