namespace Ixsavio.Sdk
{
    internal static class ApiConstants
    {
        /// <summary>
        /// Separator between the bytes of a device id such as "AA:BB:CC:DD:EE:FF"; removing it
        /// leaves the address as hex digits.
        /// </summary>
        internal const string AddressPrefix = ":";

        /// <summary>
        /// Component names given to the OperationExceptionHandler's log.
        /// </summary>
        internal static class Components
        {
            internal const string Bluetooth = "Bluetooth";
        }
    }
}
