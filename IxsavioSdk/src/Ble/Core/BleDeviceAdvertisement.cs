namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// What an adapter knows of a device from its scan: id, name, and whether it is paired,
    /// connected and connectable. Adapters update it in place when the device changes.
    /// </summary>
    public class BleDeviceAdvertisement
    {
        private string _id;
        private string _name;
        private bool _isPaired;
        private bool _isConnected;
        private bool _isConnectable;

        public BleDeviceAdvertisement(string id, string name, bool isPaired, bool isConnected, bool isConnectable)
        {
            Update(id, name, isPaired, isConnected, isConnectable);
        }

        public string Id => _id;

        public string Name => _name;

        public bool IsPaired => _isPaired;

        public bool IsConnected => _isConnected;

        public bool IsConnectable => _isConnectable;

        public void Update(string id, string name, bool isPaired, bool isConnected, bool isConnectable)
        {
            _id = id;
            _name = name;
            _isPaired = isPaired;
            _isConnected = isConnected;
            _isConnectable = isConnectable;
        }

        public override string ToString() =>
            $"Id: {Id}, Name: {Name}, IsPaired: {IsPaired}, IsConnected: {IsConnected}, IsConnectable: {IsConnectable}";
    }
}
