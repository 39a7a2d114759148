/*
 * Raised when an operation needs a paired device and the device is not paired. It follows the
 * standard serializable exception pattern.
 */
using System;
using System.Runtime.Serialization;

namespace Ixsavio.Sdk.Core.Exceptions
{
    [Serializable]
    public class IxsavioDeviceNotPairedException : Exception
    {
        public IxsavioDeviceNotPairedException()
        {
        }

        public IxsavioDeviceNotPairedException(string message) : base(message)
        {
        }

        public IxsavioDeviceNotPairedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Used when an instance is deserialized. It restores the state stored by the base class.
        /// </summary>
        protected IxsavioDeviceNotPairedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
