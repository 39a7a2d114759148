using System;
using System.Threading.Tasks;
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Core;

namespace Ixsavio.Sdk
{
    /// <summary>
    /// A stethoscope found by the <see cref="IIxsavioDeviceManager"/> or created by its id: connects,
    /// streams decoded audio (and ECG on a Duo) and records it to a WAV file.
    /// </summary>
    public interface IIxsavioDevice : IDisposable
    {
        /// <summary>
        /// The model of the device.
        /// </summary>
        IxsavioDeviceType DeviceType { get; }

        DeviceState State { get; }

        bool SignalLevelSupported { get; }

        string Name { get; }

        string Id { get; }

        bool IsConnectable { get; }

        bool IsPaired { get; }

        bool IsPairingRequired { get; }

        int BatteryLevel { get; }

        /// <summary>
        /// The firmware read from the device once it is connected; null until then.
        /// </summary>
        IFirmwareInfo FirmwareVersion { get; }

        /// <summary>
        /// Multiplier applied to every decoded audio sample.
        /// </summary>
        int Gain { get; set; }

        event EventHandler<SequenceNumberErrorEventArgs> SequenceNumberError;

        event EventHandler<IxsavioDeviceDataReceivedEventArgs> DeviceDataReceived;

        event EventHandler<BatteryLevelChangedEventArgs> BatteryLevelChanged;

        event EventHandler<SignalLevelChangedEventArgs> SignalLevelChanged;

        event EventHandler<SampleRateUpdateEventArgs> SampleRateUpdate;

        event EventHandler<RecordingProgressEventArgs> RecordingProgress;

        event EventHandler RecordingCompleted;

        event EventHandler Disconnected;

        event EventHandler CodecReset;

        void Close();

        /// <summary>
        /// Connects to the device and looks up its data service and characteristic.
        /// </summary>
        Task ConnectAsync(bool encryptConnection = false);

        Task DisconnectAsync();

        Task PairAsync();

        /// <summary>
        /// Subscribes to the data characteristic and asks the device to stream.
        /// </summary>
        Task StartStreamDataAsync();

        Task StopStreamingDataAsync();

        /// <summary>
        /// Records the streamed audio to a WAV file for the given number of seconds.
        /// </summary>
        bool StartRecording(string fileName, int recordingTime);
    }
}
