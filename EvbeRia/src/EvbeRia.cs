/*
 * Declares two callback delegate shapes, one taking a bool and one taking a byte array with a
 * separate count, and a static class of compile-time constants: buffer sizes, timeouts, sleep
 * durations, retry counts, per-model gains, a timeout marker string and two error codes. Nothing
 * here holds state or runs logic.
 */
namespace EvbeRia
{
    internal delegate void BoolCallbackDelegate(bool value);

    /// <summary>
    /// The count travels apart from the array, so a receiver can be handed a buffer longer than the
    /// data it carries.
    /// </summary>
    internal delegate void BytesCallbackDelegate(byte[] pBytesToSend, int numBytes);

    internal static class Constants
    {
        public const int BytesPerRead = 64;
        public const int BytesPerSend = 400;
        public const int ReadSleepDuration = 50;
        public const int ReadDataTimeout = 5000;
        /// <summary>
        /// At ReadSleepDuration apart, 100 consecutive failures span 100 × 50 = 5000, the same
        /// figure as ReadDataTimeout.
        /// </summary>
        public const int ReadDataMaxConsecutiveFailures = 100;
        public const int LockDataTimeout = 2000;
        public const int JoinThreadTimeout = 1000;

        public const int ConnectTimeout = 10000;
        public const int PairTimeout = 10000;
        public const int DisconnectTimeout = 5000;
        public const int StartScanningTimeout = 5000;
        public const int StopScanningTimeout = 5000;
        public const int StartStreamingTimeout = 5000;
        public const int StopStreamingTimeout = 5000;

        public const int CheckForPeripheralsTimeout = 5000;
        public const int CheckForPeripheralsSleepDuration = 100;

        /// <summary>
        /// Likewise 50 retries at CheckForPeripheralsSleepDuration apart give 50 × 100 = 5000,
        /// equal to CheckForPeripheralsTimeout.
        /// </summary>
        public const int CheckForPeripheralRetries = 50;

        public const int ReinitializeRetries = 3;
        public const int StartScanningRetries = 3;

        public const int ConnectRetries = 3;
        public const int PairRetries = 3;
        public const int StartStreamingRetries = 5;
        public const int NotInConnectingStateRetries = 1;

        public const int RetryConnectSleepDuration = 200;
        public const int RetryStartStreamingSleepDuration = 200;

        /// <summary>
        /// Gains are per stethoscope model; any model not listed here falls back to IxsavioDefaultGain.
        /// </summary>
        public const int IxsavioDuoGain = 2;
        public const int IxsavioCore2Gain = 2;
        public const int IxsavioDefaultGain = 1;

        public const string TimeOutString = "STETHOSCOPE_READ_TIMED_OUT";

        public const int TimeoutError = 65428;
        public const int CannotConnectError = 65170;
    }
}
