namespace Ixsavio.Sdk.Core
{
    /// <summary>
    /// Log texts and format strings of the device classes.
    /// </summary>
    internal static class Constants
    {
        internal const string OperationForOperationExceptionHandler = "IxsavioDevice";

        internal const string DeviceAlreadyConnected = "The device is already connected.";
        internal const string DeviceNotConnected = "The device is not connected.";
        internal const string DeviceAlreadySubscribed = "The device is already streaming.";
        internal const string DeviceNotSubscribed = "The device is not streaming.";
        internal const string DeviceAlreadyRecording = "The device is already recording.";
        internal const string DeviceNotRecording = "The device is not recording.";
        internal const string DeviceIsResetting = "The device is resetting its codec; the packet is not reported again.";
        internal const string InvalidSequenceNumber = "Invalid sequence number; requesting a codec reset.";
        internal const string OnCodecResetReceived = "Codec reset received from the device.";
        internal const string ResetCodecsAndFilters = "Resetting codec and filters.";
        internal const string PacketBufferEmpty = "The packet buffer is empty.";
        internal const string SendingTerminateCommand = "Sending the terminate command.";
        internal const string CleanupRecordingFiles = "Closing the file of the previous recording.";
        internal const string ErrorConnectingToDevice = "Error connecting to the device.";
        internal const string UnableToPairDevice = "Unable to pair device ";
        internal const string PairingIsSkipped = "): pairing is skipped,";
        internal const string IsPairingRequired = "IsPairingRequired";
        internal const string IsPaired = "IsPaired";

        internal const string ConnectingDevice = "Connecting device (";
        internal const string ClossingDevice = "Closing device (";
        internal const string DisconnectingDevice = "Disconnecting device (";
        internal const string EndParenthesisWithDot = ").";
        internal const string SpacedParenthesis = " (";
        internal const string Colon = " {0}: {1}";
        internal const string CommaSpacedFormatDual = ", {0}: {1}";

        internal const string StartRecording = "Recording to {0} for {1} s.";
        internal const string PercentageComplete = "Recording {0:F1}% complete.";
        internal const string BatteryLevelIsNow = "Battery level is now {0}%.";
        internal const string UnableToFindGattServiceWithGuid = "Unable to find the GATT service {0}.";
        internal const string UnableToGetGattCharacteristicWith = "Unable to get the GATT characteristic {0}.";
        internal const string CharacteristicValueBufferLengthExpected = "Packet of {0} bytes is shorter than expected.";
        internal const string SequenceNumberAndDeviceState = "Sequence number {0} out of order, device state {1}.";
        internal const string ConnectionForDevice = "[{0}.{1}] Connection of {2} changed, connected: {3}.";
        internal const string RadioCommandReceived = "[{0}.{1}] {2:F1} ms since the previous packet.";
        internal const string GattCharacteristicValueChanged = "GattCharacteristicValueChanged";
        internal const string TotalSamplesLastThreshold = "Total packets: {0}. ";
        internal const string SamplesPerSecondHasReachedThreshold = "Packets per second: {0}. ";
        internal const string HasReachedOnLastRun = "Threshold still reached: {0}.";
    }
}
