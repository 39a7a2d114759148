using System;
using System.Threading;
using Ixsavio.Sdk.Ble.BlueGiga;
using Ixsavio.Sdk.Ble.Core.OS;
using Ixsavio.Sdk.Ble.Windows;
using Serilog;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// Chooses the adapter from what this computer has: the BlueGiga BLED112 dongle when it is
    /// plugged in, else the computer's own radio through Windows. Windows versions before 10 lack
    /// the Bluetooth LE API of the native adapter, so there only the dongle can be used.
    /// </summary>
    public class BleAdapterFactory : IBleAdapterFactory
    {
        /// <summary>
        /// USB vendor and product id of the BLED112 dongle.
        /// </summary>
        internal const ushort BlueGigaVendorId = 0x2458;
        internal const ushort BlueGigaProductId = 0x0001;

        /// <summary>
        /// How often StartScanning looks for the dongle.
        /// </summary>
        private static readonly TimeSpan ScanInterval = TimeSpan.FromMilliseconds(500);

        private static readonly IBleAdapterFactory _instance = new BleAdapterFactory();

        /// <summary>
        /// Builds the native adapter; a host may replace it to supply its own adapter.
        /// </summary>
        private Func<IBleAdapter> CreateNativeAdapter = () => new NativeBleAdapter();

        private readonly IOsVersionInfo _osVersionInfo;
        private readonly IUsb _usb;
        private readonly object _scanLock = new object();
        private Timer _scanTimer;
        private bool _isDonglePresent;

        internal BleAdapterFactory() : this(new OsVersionInfo(), new Usb())
        {
        }

        internal BleAdapterFactory(IOsVersionInfo osVersionInfo, IUsb usb)
        {
            _osVersionInfo = osVersionInfo ?? throw new ArgumentNullException(nameof(osVersionInfo));
            _usb = usb ?? throw new ArgumentNullException(nameof(usb));
        }

        /// <summary>
        /// The factory the SDK uses by default.
        /// </summary>
        public static IBleAdapterFactory Instance => _instance;

        public event EventHandler<AdapterAddedEventArgs> AdapterAdded;

        public event EventHandler<AdapterRemovedEventArgs> AdapterRemoved;

        public IBleAdapter CreateBleAdapter()
        {
            if (IsDonglePresent())
            {
                Log.Information("[BleAdapterFactory] BLED112 dongle found; using the BlueGiga adapter.");
                return new BlueGigaBleAdapter();
            }

            // Off Windows the OS version is the kernel's, which tells nothing of a Windows version.
            var osVersion = _osVersionInfo.GetOsVersion();
            if (OperatingSystem.IsWindows() && (osVersion == OsVersion.Windows7 || osVersion == OsVersion.Windows8 || osVersion == OsVersion.Windows81))
            {
                throw new PlatformNotSupportedException($"{osVersion} has no Bluetooth LE API; plug in a BLED112 dongle.");
            }

            Log.Information("[BleAdapterFactory] Using the native adapter on {OsVersion}.", osVersion);
            return CreateNativeAdapter();
        }

        /// <summary>
        /// Looks for the dongle now and then every half second until StopScanning, raising
        /// AdapterAdded or AdapterRemoved when it is plugged in or out. A second call while
        /// scanning does nothing.
        /// </summary>
        public void StartScanning()
        {
            lock (_scanLock)
            {
                if (_scanTimer != null)
                {
                    return;
                }

                _isDonglePresent = false;
                _scanTimer = new Timer(OnScanTimer, null, TimeSpan.Zero, ScanInterval);
            }
        }

        public void StopScanning()
        {
            lock (_scanLock)
            {
                _scanTimer?.Dispose();
                _scanTimer = null;
            }
        }

        private bool IsDonglePresent()
        {
            return _usb.IsDevicePresent(BlueGigaVendorId, BlueGigaProductId);
        }

        private void OnScanTimer(object state)
        {
            OperationExceptionHandler.ExecuteOperation(nameof(BleAdapterFactory), () =>
            {
                bool isPresent;
                lock (_scanLock)
                {
                    if (_scanTimer == null)
                    {
                        return;
                    }

                    isPresent = IsDonglePresent();
                    if (isPresent == _isDonglePresent)
                    {
                        return;
                    }

                    _isDonglePresent = isPresent;
                }

                if (isPresent)
                {
                    AdapterAdded?.Invoke(this, new AdapterAddedEventArgs(BleAdapterType.BLED112));
                }
                else
                {
                    AdapterRemoved?.Invoke(this, new AdapterRemovedEventArgs(BleAdapterType.BLED112));
                }
            }, false, nameof(OnScanTimer));
        }
    }
}
