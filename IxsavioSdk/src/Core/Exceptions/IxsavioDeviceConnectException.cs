/*
 * Raised when connecting to a device fails. It provides the standard exception constructors,
 * including the serialization constructor that the Serializable attribute needs.
 */
using System;
using System.Runtime.Serialization;

namespace Ixsavio.Sdk.Core.Exceptions
{
    [Serializable]
    public class IxsavioDeviceConnectException : Exception
    {
        public IxsavioDeviceConnectException()
        {
        }

        public IxsavioDeviceConnectException(string message) : base(message)
        {
        }

        public IxsavioDeviceConnectException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when an instance is deserialized. It restores the message and inner exception
        /// through the base class.
        /// </summary>
        protected IxsavioDeviceConnectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
