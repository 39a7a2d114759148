/*
 * Raised when an expected service cannot be found on a device. It provides the standard message,
 * inner-exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Ixsavio.Sdk.Core.Exceptions
{
    [Serializable]
    public class IxsavioDeviceServiceNotFoundException : Exception
    {
        public IxsavioDeviceServiceNotFoundException()
        {
        }

        public IxsavioDeviceServiceNotFoundException(string message) : base(message)
        {
        }

        public IxsavioDeviceServiceNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when an instance is deserialized. It lets the exception cross serialization
        /// boundaries with its state intact.
        /// </summary>
        protected IxsavioDeviceServiceNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
