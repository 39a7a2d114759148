namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// Chooses and creates the Bluetooth LE adapter, and watches for adapters coming and going.
    /// </summary>
    public interface IBleAdapterFactory
    {
        IBleAdapter CreateBleAdapter();

        /// <summary>
        /// Starts watching for adapters; the factory's AdapterAdded and AdapterRemoved report what
        /// appears and goes.
        /// </summary>
        void StartScanning();

        void StopScanning();
    }
}
