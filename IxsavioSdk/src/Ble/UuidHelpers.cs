/*
 * Turns a short Bluetooth UUID into a full Guid through the Bluetooth base UUID.
 */
using System;
using System.Globalization;

namespace Ixsavio.Sdk.Ble
{
    internal static class UuidHelpers
    {
        internal static Guid ConvertToGuid(string uuid)
        {
            const string formatString = "0000{0}-0000-1000-8000-00805f9b34fb";

            // Longer strings parse as given; 180D becomes 0000180D-0000-1000-8000-00805f9b34fb.
            var convertedUuid = uuid.Length > 4 ? uuid : string.Format(CultureInfo.InvariantCulture, formatString, uuid);

            return Guid.Parse(convertedUuid);
        }
    }
}
