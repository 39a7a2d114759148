/*
 * Base class for a Bluetooth LE audio device that connects, streams 16-bit audio packets from one
 * GATT characteristic, records them to a WAV file and reports progress, battery, signal and packet
 * rate through events. ConnectAsync creates the BLE device and finds the data service and
 * characteristic, StartStreamDataAsync subscribes to notifications, and StartRecording opens the
 * WAV stream, so that is the order of calls the state checks enforce. Each notification is parsed
 * and converted by subclass hooks, written to the recording, queued on the packet dispatcher
 * (which calls back into OnPacketReady) and counted. A flags value of DeviceState (Connected,
 * Subscribed, Recording, Resetting) is the shared state, and _recordingLock serialises connect,
 * stream, record and disconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixsavio.Sdk.Audio;
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Core;
using Ixsavio.Sdk.Core.Exceptions;
using Ixsavio.Sdk.Core.Protocol;
using Ixsavio.Sdk.Extensions;
using Ixsavio.Sdk.IO;
using Nito.AsyncEx;
using Serilog;
using Serilog.Events;

namespace Ixsavio.Sdk
{
    public abstract class BaseIxsavioDevice : IIxsavioDevice, IDisposable
    {
        /// <summary>
        /// The two masks split one byte into a top flag bit and a seven-bit value from 0 to 127;
        /// for example 0b1000_0101 masks to the flag set and the value 5.
        /// </summary>
        internal const byte CodecResetFlagMask = 0b1000_0000;
        internal const byte BatteryLevelMask = 0b0111_1111;
        /// <summary>
        /// Shared by the filter, the sample-rate counter and the WAV header; at 16 bits per sample,
        /// 4000 samples per second come to 8000 bytes per second of recording.
        /// </summary>
        internal const int SampleRate = 4000;

        /// <summary>
        /// An instance of the Ixsavio (Re)Sampling <see cref="Codec"/>.
        /// </summary>
        private protected readonly Codec Codec = new Codec();

        /// <summary>
        /// An instance of the Ixsavio audio <see cref="Filter"/>.
        /// </summary>
        private protected readonly Filter Filter = new Filter(SampleRate);

        /// <summary>
        /// The service and characteristic ids and the packet length are set in the constructor and
        /// read in SetUpMonitoringAsync and the notification handler; being internal fields, they
        /// can be changed before connecting.
        /// </summary>
        internal Guid DataServiceCharacteristicId;
        internal Guid DataServiceId;
        /// <summary>
        /// Used only as a warning threshold: shorter packets are logged but still parsed.
        /// </summary>
        internal int MaxPacketLength;

        /// <summary>
        /// Found by SetUpMonitoringAsync during connect, and set back to null only by Dispose.
        /// </summary>
        internal IGattCharacteristic GattCharacteristic;
        /// <summary>
        /// Non-null from StartRecording until CleanUpRecording closes it; writes and closing both
        /// happen under _wavFileStreamLock.
        /// </summary>
        internal WavFileStream WavFileStream;
        /// <summary>
        /// Created lazily by CreateBleDeviceAsync and released and set to null by OnClose, so the
        /// next connect or pair builds a fresh one.
        /// </summary>
        internal IBleDevice BleDevice;

        /// <summary>
        /// Source of Id, the paired and connected flags and the fallback Name; UpdateAdvertisement
        /// replaces it.
        /// </summary>
        private BleDeviceAdvertisement BleDeviceAdvertisement;

        private readonly IIxsavioDeviceContainer _devices;
        private readonly bool _encryptConnection;
        private readonly SampleRateCounter _sampleRateCounter;
        private readonly IPacketDispatcher _packetDispatcher;
        private readonly SequenceCounter _sequenceCounter;
        private readonly BatteryLevel _batteryLevel;
        /// <summary>
        /// Taken asynchronously by connect, stream and disconnect and synchronously by the
        /// recording methods; the Nito AsyncLock is not reentrant, so code already holding it calls
        /// the inner helpers directly.
        /// </summary>
        private readonly AsyncLock _recordingLock;
        // Held while a packet is written and while the recording is closed, so a stop on another
        // thread cannot close the stream between the Recording check and the write.
        private readonly object _wavFileStreamLock = new object();
        /// <summary>
        /// Started when streaming starts and stopped when it ends, without a reset, so elapsed time
        /// adds up across sessions; it only feeds the verbose timing log.
        /// </summary>
        private readonly Stopwatch _runtime;

        /// <summary>
        /// _previousElapsedTime holds the time of the last notification for the gap log;
        /// _previousPercentage is the last reported recording progress, used to throttle
        /// RecordingProgress.
        /// </summary>
        private double _previousElapsedTime, _previousPercentage;
        private IBleAdapter _bleAdapter;
        private DeviceState _state;
        private IFirmwareInfo _firmwareVersion;
        private volatile bool _disposed;
        private int _gain = 1;

        /// <summary>
        /// Initializer for creating a new instance of the IXSAVIO device type.
        /// </summary>
        /// <param name="bleAdapter">The adapter used for establishing the bluetooth connection.</param>
        /// <param name="packetDispatcher">The packet thread used for buffering device events.</param>
        /// <param name="ixsavioDevices">The container used to remove this device instance.</param>
        /// <param name="advertisement">The advertisement for the device.</param>
        /// <param name="encryptConnection">If true, the device will advertise that it is allowed to be encrypted.</param>
        internal BaseIxsavioDevice(IBleAdapter bleAdapter, IPacketDispatcher packetDispatcher, IIxsavioDeviceContainer ixsavioDevices, BleDeviceAdvertisement advertisement, bool encryptConnection)
        {
            // Every collaborator is required; a null argument throws before any state is set.
            _bleAdapter = bleAdapter ?? throw new ArgumentNullException(nameof(bleAdapter));
            _packetDispatcher = packetDispatcher ?? throw new ArgumentNullException(nameof(packetDispatcher));
            _devices = ixsavioDevices ?? throw new ArgumentNullException(nameof(ixsavioDevices));
            BleDeviceAdvertisement = advertisement ?? throw new ArgumentNullException(nameof(advertisement));

            _sampleRateCounter = new SampleRateCounter(SampleRate);
            _sequenceCounter = new SequenceCounter();
            _batteryLevel = new BatteryLevel();
            _recordingLock = new AsyncLock();

            _encryptConnection = encryptConnection;

            State = DeviceState.Initalised;
            // The dispatcher hands each queued data item back to OnPacketReady, which raises
            // DeviceDataReceived.
            _packetDispatcher.DispatchAction = OnPacketReady;
            _runtime = new Stopwatch();

            DataServiceCharacteristicId = IxsavioGattCharacteristicUuids.DataCharacteristicUuid;
            DataServiceId = IxsavioGattServicesUuids.DataServiceUuid;
            MaxPacketLength = 20;
        }

        /// <inheritdoc />
        public abstract IxsavioDeviceType DeviceType{ get; }

        /// <summary>
        /// The current connection and recording state of the device <see cref="DeviceState"/>.
        /// </summary>
        public DeviceState State
        {
            get => _state;
            internal set => _state = value;
        }

        /// <summary>
        /// False until a BLE device object exists, since only that object can report support.
        /// </summary>
        public bool SignalLevelSupported => BleDevice != null && BleDevice.SignalLevelSupported;

        /// <summary>
        /// Uses the connected device's name once one exists, otherwise the name from the
        /// advertisement.
        /// </summary>
        public string Name => BleDevice != null ? BleDevice.Name : BleDeviceAdvertisement.Name;

        public string Id => BleDeviceAdvertisement.Id;

        /// <summary>
        /// Read from the advertisement, not from State, so it can differ from the Connected flag
        /// this class keeps.
        /// </summary>
        public bool IsConnected => BleDeviceAdvertisement.IsConnected;

        public bool IsConnectable => BleDeviceAdvertisement.IsConnectable;

        public bool IsPaired => BleDeviceAdvertisement.IsPaired;

        public int BatteryLevel => _batteryLevel.CurrentLevel;

        /// <inheritdoc />
        public IFirmwareInfo FirmwareVersion
        {
            get => _firmwareVersion;
            internal set => _firmwareVersion = value;
        }

        /// <inheritdoc />
        public int Gain
        {
            get => _gain;
            set => _gain = value;
        }

        /// <summary>
        /// The event fired when a device packet has a sequence number error.
        /// </summary>
        public event EventHandler<SequenceNumberErrorEventArgs> SequenceNumberError;

        public abstract bool IsPairingRequired { get; }

        /// <summary>
        /// Event fired when data is received from the Ixsavio device. Data will always be available with each event event is not guaranteed to be fired every seconds. Data events are usually batched by interval.
        /// </summary>
        public event EventHandler<IxsavioDeviceDataReceivedEventArgs> DeviceDataReceived;

        /// <summary>
        /// Event fired when the battery level changed.
        /// </summary>
        public event EventHandler<BatteryLevelChangedEventArgs> BatteryLevelChanged;

        /// <summary>
        /// Event fired when the signal level changed.
        /// </summary>
        public event EventHandler<SignalLevelChangedEventArgs> SignalLevelChanged;

        /// <summary>
        /// Event fired every second to inform subscribers of the current sample rate, base on bytes recieved from the device.
        /// </summary>
        public event EventHandler<SampleRateUpdateEventArgs> SampleRateUpdate;

        /// <summary>
        /// Event fired when the device is recording and provides an update of the percentage of the recording that has completed.
        /// </summary>
        public event EventHandler<RecordingProgressEventArgs> RecordingProgress;

        /// <summary>
        /// Event fired when the device is recording and has completed recording the file and wrote it to the file stream.
        /// </summary>
        public event EventHandler RecordingCompleted;

        /// <summary>
        /// Event fired when the ble adapter detects the device has disconnected.
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Event fired when the device reports a codec reset.
        /// </summary>
        public event EventHandler CodecReset;

        /// <summary>
        /// Releases only the BLE device object through OnClose; unlike DisconnectAsync it leaves
        /// the State flags, the characteristic subscription and the device container as they were.
        /// </summary>
        public void Close()
        {
            OperationExceptionHandler.ExecuteOperation(Constants.OperationForOperationExceptionHandler, () =>
            {
                OnClose();
            }, true, nameof(Close));
        }

        /// <inheritdoc />
        public virtual async Task ConnectAsync(bool encryptConnection = false)
        {
            await OperationExceptionHandler.ExecuteOperationAsync(Constants.OperationForOperationExceptionHandler, async () =>
            {
                // The lock keeps a connect from overlapping a disconnect or a streaming change.
                using (await _recordingLock.LockAsync())
                {
                    // A second connect on a connected device only logs a warning and returns
                    // without error.
                    if (State.IsInState(DeviceState.Connected))
                    {
                        Log.Warning(Constants.DeviceAlreadyConnected);
                        return;
                    }

                    Log.Debug(Constants.ConnectingDevice + Id + Constants.EndParenthesisWithDot);
                    try
                    {
                        // Reuses a device object already made, for example by pairing; the
                        // constructor's encryption flag goes to the adapter, while the method
                        // argument goes to the connect call below.
                        await CreateBleDeviceAsync();
                        await BleDevice.ConnectAsync(encryptConnection);
                        await SetUpMonitoringAsync();
                        // Connected is set only once the services are found; if that lookup
                        // throws, the flag stays clear and the error is wrapped as a connect
                        // exception.
                        State = State | DeviceState.Connected;

                    }
                    catch (Exception ex)
                    {
                        // Every failure, including a missing service or characteristic from
                        // SetUpMonitoringAsync, reaches the caller as
                        // IxsavioDeviceConnectException with the original as inner exception; the
                        // BLE device object created so far is kept for the next attempt.
                        throw new IxsavioDeviceConnectException(Constants.ErrorConnectingToDevice, ex);
                    }
                }
            }, true, nameof(ConnectAsync));
        }

        /// <inheritdoc />
        public virtual async Task DisconnectAsync()
        {
            await OperationExceptionHandler.ExecuteOperationAsync(Constants.OperationForOperationExceptionHandler, async () =>
            {
                await InternalCloseAsync();
            }, true, nameof(DisconnectAsync));
        }

        /// <inheritdoc />
        public async Task StartStreamDataAsync()
        {
            await OperationExceptionHandler.ExecuteOperationAsync(Constants.OperationForOperationExceptionHandler, async () =>
            {
                using (await _recordingLock.LockAsync())
                {
                    // Streaming needs a connection because GattCharacteristic is only found while
                    // connecting; a repeat start while subscribed only warns.
                    if (State.IsNotInState(DeviceState.Connected))
                    {
                        Log.Warning(Constants.DeviceNotConnected);
                        return;
                    }

                    if (State.IsInState(DeviceState.Subscribed))
                    {
                        Log.Warning(Constants.DeviceAlreadySubscribed);
                        return;
                    }

                    _runtime.Start();
                    // The dispatcher is started before packets can arrive, so data it is handed
                    // has a running consumer.
                    _packetDispatcher.Start();

                    // The handler is attached before indications are enabled, so the first packets
                    // are not missed; it is detached again if enabling them throws.
                    GattCharacteristic.ValueChanged += GattCharacteristicValueChanged;
                    try
                    {
                        await EnableGattIndications();
                    }
                    catch
                    {
                        GattCharacteristic.ValueChanged -= GattCharacteristicValueChanged;
                        throw;
                    }

                    // Subscribed is set only after indications are enabled, so a failure leaves
                    // the device connected but not subscribed.
                    State = State | DeviceState.Subscribed;
                }

                // Reached only when the subscription succeeded, since the early returns above
                // leave the whole lambda; the counters restart and subscribers get a zeroed
                // sequence-error and sample-rate baseline.
                _sampleRateCounter.Reset();
                _sequenceCounter.Reset();
                OnSequenceNumberError(0);
                OnSampleRateUpdate(0, 0);
            }, true, nameof(StartStreamDataAsync));
        }

        /// <inheritdoc />
        public async Task StopStreamingDataAsync()
        {
            await OperationExceptionHandler.ExecuteOperationAsync(Constants.OperationForOperationExceptionHandler, async () =>
            {
                await InternalStopStreamingDataAsync();
            }, true, nameof(StopStreamingDataAsync));
        }

        /// <inheritdoc />
        /// <summary>
        /// Starts a recording and will stop the recording after the given time is reached.
        /// </summary>
        /// <param name="fileName">The path where a wav file will be written to.</param>
        /// <param name="recordingTime">Time in seconds for how long to record.</param>
        /// <returns></returns>
        public bool StartRecording(string fileName, int recordingTime)
        {
            // Returns false, with a logged warning, when the device is not connected, not
            // streaming or already recording; true means the file is open and packets are now
            // being written.
            return OperationExceptionHandler.ExecuteOperation(Constants.OperationForOperationExceptionHandler, () =>
            {
                using (_recordingLock.Lock())
                {
                    if (State.IsNotInState(DeviceState.Connected))
                    {
                        Log.Warning(Constants.DeviceNotConnected);
                        return false;
                    }

                    if (State.IsNotInState(DeviceState.Subscribed))
                    {
                        Log.Warning(Constants.DeviceNotSubscribed);
                        return false;
                    }

                    if (State.IsInState(DeviceState.Recording))
                    {
                        Log.Warning(Constants.DeviceAlreadyRecording);
                        return false;
                    }

                    // Any stream still assigned is flushed and closed before a new one replaces
                    // it.
                    if (WavFileStream != null)
                    {
                        Log.Debug(Constants.CleanupRecordingFiles);
                        CleanUpRecording();
                    }

                    // Progress is reported relative to this recording, starting from zero.
                    _previousPercentage = 0;
                    Log.Debug(string.Format(Constants.StartRecording, fileName, recordingTime));
                    // 16-bit samples, as the data holds them; 10 seconds gives 80,000 bytes.
                    var settings = new WavFileSettings(audioFormatTag: 1, sampleRate: SampleRate, bitsPerSample: 16,
                        secondsToRecord: recordingTime);
                    // FileMode.Create overwrites an existing file, FileShare.None keeps other
                    // handles off it while recording, and the buffer size equals the whole
                    // expected recording length.
                    WavFileStream = new WavFileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None,
                        settings.MaxBytesToRecord, FileOptions.SequentialScan, settings);
                    // The Recording flag is set only after the stream is assigned, because
                    // SaveData writes whenever it sees the flag.
                    State = State | DeviceState.Recording;

                    return true;
                }
            }, true, nameof(StartRecording));
        }

        /// <summary>
        /// Stops the recording when it is executed. This will throw error or Exceptions if called 
        /// </summary>
        public void StopRecording()
        {
            OperationExceptionHandler.ExecuteOperation(Constants.OperationForOperationExceptionHandler, () =>
            {
                using (_recordingLock.Lock())
                {
                    // When not connected or not recording this only logs a warning; otherwise it
                    // clears Recording and closes the file.
                    DisconnectRecordingIfRecording();
                }
            }, true, nameof(StopRecording));
        }

        /// <inheritdoc />
        public virtual async Task PairAsync()
        {
            // Only obtains the BLE device object; the call that pairs is in PairInternalAsync,
            // which also skips devices already paired or not needing it.
            await CreateBleDeviceAsync();
        }

        // Default Dispose allows inheriting objects to override its implimentation.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #region protected

        /// <summary>
        /// Handler for encapsulating resource cleanup.
        /// When overriden, should call the base class Dispose method.
        /// /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return at once because _disposed is set on the first.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // The dispatcher no longer targets OnPacketReady, so later deliveries do not reach
                // DeviceDataReceived from here.
                _packetDispatcher.DispatchAction = null;
                // A recording still open is flushed and closed, as stopping it would.
                DisconnectRecording();
                if (GattCharacteristic != null)
                {
                    GattCharacteristic.ValueChanged -= GattCharacteristicValueChanged;
                    // AsyncContext.Run blocks the disposing thread until notifications are
                    // disabled, as Dispose cannot await.
                    AsyncContext.Run(async () => await GattCharacteristic.DisableNotificationAsync(false));
                    GattCharacteristic = null;
                }

                // Dispose does not take _recordingLock or clear the State flags; it releases the
                // recording, the characteristic and the BLE device directly.
                OnClose();
                _bleAdapter = null;
            }

            _disposed = true;
        }

        /// <summary>
        /// Method for reseting the filters and resampling for the incoming audio data.
        /// </summary>
        protected internal virtual void ResetCodecsAndFilters()
        {
            // Called when the device reports a codec reset; overrides can reset further per-device
            // state.
            Log.Warning(Constants.ResetCodecsAndFilters);

            Codec.Reset();
            Filter.ResetFilters();
        }

        /// <summary>
        /// Runs once per notification on the thread the BLE stack raises it on: parse, handle codec
        /// reset, check sequence, convert, record, queue, battery, then rate counting, in that
        /// order.
        /// </summary>
        internal void GattCharacteristicValueChanged(object sender, GattValueChangedEventArgs e)
        {
            // The gap since the previous notification, in milliseconds, is only formatted when
            // verbose logging is on.
            if (Log.IsEnabled(LogEventLevel.Verbose))
            {
                Log.Verbose(string.Format(Constants.RadioCommandReceived, Constants.OperationForOperationExceptionHandler, Constants.GattCharacteristicValueChanged,
                    _runtime.Elapsed.TotalMilliseconds - _previousElapsedTime));
            }

            // Updated on every notification, even with verbose logging off, so the next gap is
            // measured from this one.
            _previousElapsedTime = _runtime.Elapsed.TotalMilliseconds;

            OperationExceptionHandler.ExecuteOperation(Constants.OperationForOperationExceptionHandler, () =>
            {
                // A notification without a buffer is dropped with a warning and counts toward
                // nothing.
                if (e.CharacteristicValue == null)
                {
                    Log.Warning(Constants.PacketBufferEmpty);
                    return;
                }

                var dataLen = e.CharacteristicValue.Length;
                if (dataLen < MaxPacketLength)
                {
                    Log.Warning(string.Format(Constants.CharacteristicValueBufferLengthExpected, e.CharacteristicValue.Length));
                }

                // Parse data into type IProtocolPacket
                var packet = ParseProtocolPacketFromBuffer(e.CharacteristicValue);
                // Handled before the sequence check, so a packet flagged as a codec reset clears
                // Resetting and restarts the counter before its own number is checked.
                OnCodecReset(packet.CodecReset);

                // Validate sequence number
                if (!_sequenceCounter.Check(packet.SequenceNumber) || State.IsInState(DeviceState.Resetting))
                {
                    Log.Warning(string.Format(Constants.SequenceNumberAndDeviceState, packet.SequenceNumber, State));
                    OnSequenceNumberError(packet.SequenceNumber);

                    // While Resetting is set no further reset is requested, so a run of bad
                    // packets sends one request until the device answers with a reset-flagged
                    // packet.
                    if (State.IsInState(DeviceState.Resetting))
                    {
                        Log.Warning(Constants.DeviceIsResetting);
                    }
                    else
                    {
                        Log.Warning(Constants.InvalidSequenceNumber);
                        RequestCodecReset(packet.SequenceNumber);
                    }
                }

                // Transform values into an IxsavioDeviceData instance
                var data = ConvertProtocolPacketIntoDeviceData(packet);

                SaveData(data);

                // DeviceDataReceived is raised later, when the dispatcher hands this item back to
                // OnPacketReady, not on this thread.
                _packetDispatcher.EnqueueForDispatch(data);

                // Update batter level if packet has the value in it
                UpdateBatteryLevel(packet.BatteryLevel);

                OnRadioCommandReceived();
            }, false, nameof(GattCharacteristicValueChanged));
        }

        /// <summary>
        /// Only a lost connection raises Disconnected; the State flags are not changed here.
        /// </summary>
        internal void BleDeviceConnectionStateChanged(object sender, ConnectionStatusEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(Constants.OperationForOperationExceptionHandler, () =>
            {
                Log.Debug(string.Format(Constants.ConnectionForDevice, Constants.OperationForOperationExceptionHandler, nameof(BleDeviceConnectionStateChanged), Id, e.IsConnected));
                if (!e.IsConnected)
                {
                    OnDisconnected();
                }
            }, true, nameof(BleDeviceConnectionStateChanged));
        }

        /// <summary>
        /// Replaces the advertisement that Id, Name and the connected, connectable and paired flags
        /// are read from.
        /// </summary>
        internal void UpdateAdvertisement(BleDeviceAdvertisement advertisement)
        {
            BleDeviceAdvertisement = advertisement;
        }
        #endregion

        /// <summary>
        /// Does nothing once a device exists, so the handlers are attached once per device object;
        /// OnClose detaches them and clears the field, letting the next call build a new one.
        /// </summary>
        internal async Task CreateBleDeviceAsync()
        {
            if (BleDevice != null) return;
            BleDevice = await _bleAdapter.CreateBleDeviceAsync(BleDeviceAdvertisement.Id, _encryptConnection);
            BleDevice.ConnectionStateChanged += BleDeviceConnectionStateChanged;
            BleDevice.SignalLevelChanged += BleDeviceSignalLevelChanged;
        }

        #region private

        /// <summary>
        /// Treats the list as little-endian 16-bit samples, read in pairs, and writes each
        /// transformed sample back into the same two positions; bytes 0xFE, 0xFF read as 0xFFFE,
        /// which the short cast makes -2, and a result of 4 is written back as 0x04, 0x00.
        /// </summary>
        private protected void CopyByteArrayAndApplyTransform(IList<byte> byteList, Func<short, short> transform)
        {
            for (var i = 0; i < byteList.Count; i += 2)
            {
                var readValue = (short)((byteList[i + 1] << 8) + byteList[i]);
                var transformedValue = transform(readValue);
                byteList[i + 1] = (byte)(transformedValue >> 8);
                byteList[i] = (byte)(transformedValue);
            }
        }

        private protected void OnSignalLevelChanged(SignalLevelChangedEventArgs args)
        {
            SignalLevelChanged?.Invoke(this, args);
        }

        protected void OnDisconnected()
        {
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        #region Private methods

        /// <summary>
        /// Subclass hooks: EnableGattIndications runs when streaming starts and
        /// DisableGattIndications when it stops, ProcessBatteryLevelValue maps the raw battery
        /// byte, and each notification buffer goes through ParseProtocolPacketFromBuffer and then
        /// ConvertProtocolPacketIntoDeviceData.
        /// </summary>
        private protected abstract Task DisableGattIndications();

        private protected abstract Task EnableGattIndications();

        private protected abstract byte ProcessBatteryLevelValue(byte rawBatteryValue);

        private protected abstract IProtocolPacket ParseProtocolPacketFromBuffer(byte[] buffer);

        private protected abstract IxsavioDeviceData ConvertProtocolPacketIntoDeviceData(IProtocolPacket packet);

        /// <summary>
        /// Default reset request is a fixed four-byte write to the same characteristic that the
        /// packets arrive on; RequestCodecReset blocks on it while handling a packet.
        /// </summary>
        private protected virtual async Task ResetCodecsForSequenceNumber(byte sequenceNumber)
        {
            await GattCharacteristic.WriteValueAsync(new byte[] { 0x80, 0x00, 0x00, 0x00 }, true);
        }

        /// <summary>
        /// Called last during connect, once the service and characteristic are known; the default
        /// does nothing.
        /// </summary>
        private protected virtual Task OnServicesDiscovered(IGattService service)
        {
            return Task.CompletedTask;
        }

        private async Task SetUpMonitoringAsync()
        {
            await OperationExceptionHandler.ExecuteOperationAsync(Constants.OperationForOperationExceptionHandler, async () =>
            {
                // A missing service or characteristic throws
                // IxsavioDeviceServiceNotFoundException, which ConnectAsync wraps, so Connected is
                // never set without a characteristic.
                var service = await BleDevice.GetGattServiceAsync(DataServiceId);
                if (service == null)
                {
                    throw new IxsavioDeviceServiceNotFoundException(string.Format(Constants.UnableToFindGattServiceWithGuid, DataServiceId));
                }

                GattCharacteristic = await service.GetGattCharacteristicAsync(DataServiceCharacteristicId);

                if (GattCharacteristic == null)
                {
                    throw new IxsavioDeviceServiceNotFoundException(string.Format(Constants.UnableToGetGattCharacteristicWith, DataServiceCharacteristicId));
                }

                await OnServicesDiscovered(service);
            }, true, nameof(SetUpMonitoringAsync));
        }

        /// <summary>
        /// The lock makes a write and the Recording check one step against CleanUpRecording;
        /// packets with no audio bytes are skipped.
        /// </summary>
        private void SaveData(IDeviceData data)
        {
            lock (_wavFileStreamLock)
            {
                if (State.IsInState(DeviceState.Recording) && data.StethoscopeData.Count > 0)
                {
                    var bytes = data.StethoscopeData.ToArray();
                    WavFileStream.Write(bytes, 0, bytes.Length);
                    // Progress is bytes written over the recording's byte budget; for a 10-second
                    // recording, 8000 of 80,000 bytes gives 10.
                    var percentage = (double)WavFileStream.BytesRecorded / WavFileStream.Settings.MaxBytesToRecord * 100;
                    // Reported only after a rise of more than one point since the last report, and
                    // rounded; for example 0 to 1.2 fires and reports 1, and the next report needs
                    // more than 2.2.
                    if (percentage - _previousPercentage > 1)
                    {
                        if (Log.IsEnabled(LogEventLevel.Debug))
                        {
                            Log.Debug(string.Format(Constants.PercentageComplete, percentage));
                        }

                        _previousPercentage = percentage;
                        RecordingProgress?.Invoke(this, new RecordingProgressEventArgs(Math.Round(percentage)));
                    }

                    // Once the byte budget is used up the recording closes itself;
                    // CleanUpRecording takes the same lock again, which C# lock allows on the
                    // holding thread, and RecordingCompleted fires after the file is closed.
                    if (WavFileStream.BytesToRecord <= 0)
                    {
                        DisconnectRecording();
                        RecordingCompleted?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on packets with the reset flag: it ends a pending reset, restarts sequence
        /// checking and resets codec and filters before telling subscribers.
        /// </summary>
        private void OnCodecReset(bool isCodecReset)
        {
            if (isCodecReset)
            {
                Log.Warning(Constants.OnCodecResetReceived);
                if (State.IsInState(DeviceState.Resetting))
                {
                    State = State & ~DeviceState.Resetting;
                }
                _sequenceCounter.Reset();
                ResetCodecsAndFilters();
                CodecReset?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion



        /// <summary>
        /// Callers hold _recordingLock; without a connection or subscription it only warns.
        /// </summary>
        private async Task TerminateMonitoringAsync()
        {
            if (State.IsNotInState(DeviceState.Connected))
            {
                Log.Warning(Constants.DeviceNotConnected);
                return;
            }

            if (State.IsNotInState(DeviceState.Subscribed))
            {
                Log.Warning(Constants.DeviceNotSubscribed);
                return;
            }

            Log.Debug(Constants.SendingTerminateCommand);

            // The handler is detached before indications are disabled, so no packet is processed
            // while shutting down; Subscribed is cleared and the dispatcher and stopwatch stop
            // afterwards.
            GattCharacteristic.ValueChanged -= GattCharacteristicValueChanged;
            await DisableGattIndications();

            State = State & ~DeviceState.Subscribed;
            _packetDispatcher.Stop();
            _runtime.Stop();
        }

        private async Task InternalStopStreamingDataAsync()
        {
            using (await _recordingLock.LockAsync())
            {
                await TerminateMonitoringAsync();
            }
        }

        /// <summary>
        /// Warns without closing when not connected, so an open file stays open until a connected
        /// stop, completion or Dispose closes it.
        /// </summary>
        private void DisconnectRecordingIfRecording()
        {
            if (State.IsNotInState(DeviceState.Connected))
            {
                Log.Warning(Constants.DeviceNotConnected);
                return;
            }

            if (State.IsNotInState(DeviceState.Recording))
            {
                Log.Warning(Constants.DeviceNotRecording);
            }
            else
            {
                DisconnectRecording();
            }
        }
        
        /// <summary>
        /// Recording is cleared before the file is closed, so packets that follow skip the write.
        /// </summary>
        private void DisconnectRecording()
        {
            State = State & ~DeviceState.Recording;
            CleanUpRecording();
        }

        /// <summary>
        /// Flushes, closes and disposes the stream and clears the field; with no stream open it
        /// only clears the field.
        /// </summary>
        private void CleanUpRecording()
        {
            lock (_wavFileStreamLock)
            {
                WavFileStream?.Flush();
                WavFileStream?.Close();
                WavFileStream?.Dispose();
                WavFileStream = null;
            }
        }

        /// <summary>
        /// Events are detached before disposing so the released device calls back into nothing
        /// here; clearing the field makes CreateBleDeviceAsync create a new device next time.
        /// </summary>
        private void OnClose()
        {
            if (BleDevice != null)
            {
                Log.Debug(Constants.ClossingDevice + BleDevice.Id + Constants.EndParenthesisWithDot);
                BleDevice.ConnectionStateChanged -= BleDeviceConnectionStateChanged;
                BleDevice.SignalLevelChanged -= BleDeviceSignalLevelChanged;
                BleDevice.Dispose();
                BleDevice = null;
            }
        }

        private void BleDeviceSignalLevelChanged(object sender, SignalLevelChangedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(Constants.OperationForOperationExceptionHandler, () =>
            {
                OnSignalLevelChanged(e);
            }, true, nameof(BleDeviceSignalLevelChanged));
        }

        /// <summary>
        /// The dispatcher's callback, set in the constructor and cleared on dispose.
        /// </summary>
        private void OnPacketReady(IDeviceData data)
        {
            DeviceDataReceived?.Invoke(this, new IxsavioDeviceDataReceivedEventArgs(data));
        }

        /// <summary>
        /// Counts one per processed notification and raises SampleRateUpdate each time the counter
        /// reports its threshold reached.
        /// </summary>
        private void OnRadioCommandReceived()
        {
            _sampleRateCounter.Increment();
            if (_sampleRateCounter.ThresholdReached())
            {
                if (Log.IsEnabled(LogEventLevel.Debug))
                {
                    Log.Debug(string.Format(Constants.TotalSamplesLastThreshold, _sampleRateCounter.TotalSamples) +
                              string.Format(Constants.SamplesPerSecondHasReachedThreshold, _sampleRateCounter.SamplesPerSecond) +
                              string.Format(Constants.HasReachedOnLastRun, _sampleRateCounter.ThresholdReached()));
                }

                OnSampleRateUpdate(_sampleRateCounter.SamplesPerSecond, _sampleRateCounter.TotalSamples);
            }
        }

        /// <summary>
        /// Reports the last good number, the number received and the running error total; the
        /// stream start sends number 0 as a baseline.
        /// </summary>
        private void OnSequenceNumberError(byte sequenceNumber)
        {
            SequenceNumberError?.Invoke(this, new SequenceNumberErrorEventArgs((byte)_sequenceCounter.LastSequenceNumber, sequenceNumber, _sequenceCounter.TotalSequenceNumberErrors));
        }

        private void OnSampleRateUpdate(ushort samplesPerSecond, ulong totalSamples)
        {
            SampleRateUpdate?.Invoke(this, new SampleRateUpdateEventArgs(samplesPerSecond, totalSamples));
        }

        /// <summary>
        /// A null value means the packet carried no battery reading; the subclass maps the raw
        /// byte, and BatteryLevelChanged fires only when UpdateAndCheck returns true.
        /// </summary>
        internal void UpdateBatteryLevel(byte? batteryLevel)
        {
            if (batteryLevel != null)
            {
                if (_batteryLevel.UpdateAndCheck(ProcessBatteryLevelValue(batteryLevel.Value)))
                {
                    if (Log.IsEnabled(LogEventLevel.Debug))
                    {
                        Log.Debug(string.Format(Constants.BatteryLevelIsNow, _batteryLevel.CurrentLevel));
                    }
                    BatteryLevelChanged?.Invoke(this, new BatteryLevelChangedEventArgs(_batteryLevel.CurrentLevel));
                }
            }
        }

        /// <summary>
        /// Resetting is set before the request is sent, so packets arriving meanwhile do not
        /// request again; AsyncContext.Run blocks the notification thread until the write
        /// completes.
        /// </summary>
        private void RequestCodecReset(int sequenceNumber)
        {
            State = State | DeviceState.Resetting;
            AsyncContext.Run(() => ResetCodecsForSequenceNumber((byte)sequenceNumber));
        }

        /// <summary>
        /// Skips pairing with a warning when already paired or not required; otherwise ensures the
        /// BLE device exists and pairs it.
        /// </summary>
        internal async Task PairInternalAsync()
        {
            await OperationExceptionHandler.ExecuteOperationAsync(GetType().Name, async () =>
            {
                if (IsPaired || !IsPairingRequired)
                {
                    Log.Warning(Constants.UnableToPairDevice + Name + Constants.SpacedParenthesis + Id +
                                Constants.PairingIsSkipped + string.Format(Constants.Colon, Constants.IsPairingRequired, IsPairingRequired) +
                                string.Format(Constants.CommaSpacedFormatDual, Constants.IsPaired, IsPaired));
                }
                else
                {
                    await CreateBleDeviceAsync();
                    await BleDevice.PairAsync();
                }
            }, true, nameof(PairInternalAsync));
        }

        /// <summary>
        /// Holds the lock for the whole teardown: stop streaming, close the recording, release the
        /// BLE device, clear Connected and leave the device container.
        /// </summary>
        private async Task InternalCloseAsync()
        {
            using (await _recordingLock.LockAsync())
            {
                if (State.IsNotInState(DeviceState.Connected))
                {
                    Log.Warning(Constants.DeviceNotConnected);
                    return;
                }

                Log.Debug(Constants.DisconnectingDevice + BleDevice.Id + Constants.EndParenthesisWithDot);
                if (State.IsInState(DeviceState.Subscribed))
                {
                    // TerminateMonitoringAsync is called directly rather than
                    // InternalStopStreamingDataAsync, since the non-reentrant lock is already held
                    // here.
                    await TerminateMonitoringAsync();
                }

                if (State.IsInState(DeviceState.Recording))
                {
                    // Connected is still set at this point, so this closes the recording file.
                    DisconnectRecordingIfRecording();
                }

                OnClose();
                State = State & ~DeviceState.Connected;
                _devices.Remove(this);
            }

            // Raised after the lock is released, and only when a connected device was torn down,
            // since the early return skips it.
            OnDisconnected();
        }

        #endregion
    }
}
