using System;
using Ixsavio.Sdk.Core.Protocol;

namespace Ixsavio.Sdk.Core
{
    /// <summary>
    /// Queues decoded packets and hands them on to DispatchAction off the radio's callback thread.
    /// </summary>
    public interface IPacketDispatcher
    {
        Action<IDeviceData> DispatchAction { get; set; }

        void EnqueueForDispatch(IDeviceData deviceData);

        void Start();

        void Stop();
    }
}
