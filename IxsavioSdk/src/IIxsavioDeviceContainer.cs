namespace Ixsavio.Sdk
{
    /// <summary>
    /// The list a device removes itself from when it is disconnected.
    /// </summary>
    internal interface IIxsavioDeviceContainer
    {
        void Remove(IIxsavioDevice device);
    }
}
