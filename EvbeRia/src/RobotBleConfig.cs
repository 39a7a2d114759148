using System;

namespace EvbeRia
{
    /// <summary>
    /// Configuration the host sets before RobotBleAdapter is started.
    /// </summary>
    public static class RobotBleConfig
    {
        /// <summary>
        /// Turns a Bluetooth address written with ':' or '-' separators, or
        /// none, into its numeric form.
        /// </summary>
        internal static ulong ParseAddress(string mac)
        {
            // Null or empty is rejected here; any other malformed text fails inside
            // Convert.ToUInt64 with FormatException, or OverflowException past 16 hex digits.
            if (string.IsNullOrEmpty(mac))
                throw new ArgumentException("Bluetooth address is empty");
            // Stripping the separators leaves plain hex, so "AA:BB:CC:DD:EE:FF" becomes
            // "AABBCCDDEEFF", which parses to 0xAABBCCDDEEFF. Base 16 parsing ignores case.
            return Convert.ToUInt64(mac.Replace(":", string.Empty).Replace("-", string.Empty), 16);
        }

        /// <summary>
        /// Bluetooth address of the stethoscope to connect to, with ':' or '-'
        /// separators or none, any case - e.g. "AA:BB:CC:DD:EE:FF",
        /// "aabbccddeeff", "AA-BB-CC-DD-EE-FF". When empty, the adapter
        /// announces no device on Start().
        /// </summary>
        public static string TargetDeviceAddress { get; set; } = string.Empty;

        /// <summary>
        /// Device name reported in the synthesized discovery event.
        /// </summary>
        public static string TargetDeviceName { get; set; } = "Ixsavio Core";

        /// <summary>
        /// Diagnostic sink. Defaults to a no-op.
        /// </summary>
        public static Action<string> Log { get; set; } = _ => { };
    }
}
