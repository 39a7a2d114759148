// Stand-in: a simulated Ixsavio stethoscope (Core, Duo or Core 2) in range of the simulated radio.
// It speaks the GATT protocol the SDK reads and writes: streaming starts and stops on the commands
// written to its data characteristic, and its packets carry ADPCM audio encoded from the samples
// it is given (and ECG samples on a Duo), a sequence number, the codec-reset flag and the battery.
using System.Diagnostics;
using System.Text;
using Ixsavio.Sdk.Ble.Core;

namespace SimulatedBluetooth;

public enum StethoscopeModel
{
    Core,
    Duo,
    Core2,
}

/// <summary>
/// The stethoscope's GATT table: the data service (the Core 2's also holds the ANC
/// characteristic), the battery service and the device-information service with the firmware
/// revision. Audio and Ecg are played in a loop, in real time, while the SDK has streaming on.
/// </summary>
public sealed class SimulatedStethoscope : IDisposable
{
    /// <summary>
    /// Audio samples per second.
    /// </summary>
    public const int SampleRate = 4000;

    /// <summary>
    /// ECG samples per second of the Duo.
    /// </summary>
    public const int EcgSampleRate = 500;

    private const byte CodecResetFlag = 0x80;
    private const byte StreamCommand = 0x40;

    private readonly object m_lock = new object();
    private readonly AdpcmEncoder m_encoder = new AdpcmEncoder();
    private readonly SimulatedCharacteristic m_data;
    private readonly SimulatedCharacteristic m_battery;
    private readonly SimulatedCharacteristic m_anc;
    private readonly SimulatedCharacteristic m_firmware;
    private short[] m_audio = Array.Empty<short>();
    private short[] m_ecg = Array.Empty<short>();
    private int m_audioPosition;
    private int m_ecgPosition;
    private byte m_batteryLevel = 87;
    private byte m_counter;
    private bool m_resetPending;
    private bool m_skipPending;
    private CancellationTokenSource m_streaming;

    public SimulatedStethoscope(StethoscopeModel model, ulong address, string name = null)
    {
        Model = model;
        Peripheral = new SimulatedPeripheral(address, name ?? DefaultName(model));

        bool core2 = model == StethoscopeModel.Core2;
        SimulatedService data = Peripheral.AddService(core2 ? IxsavioGattServicesUuids.Core2DataServiceUuid : IxsavioGattServicesUuids.DataServiceUuid);
        m_data = data.AddCharacteristic(core2 ? IxsavioGattCharacteristicUuids.Core2DataCharacteristicUuid : IxsavioGattCharacteristicUuids.DataCharacteristicUuid,
            CharacteristicProperties.Notify | CharacteristicProperties.Write | CharacteristicProperties.WriteWithoutResponse);
        m_data.WriteHandler = OnCommand;
        if (core2)
        {
            m_anc = data.AddCharacteristic(IxsavioGattCharacteristicUuids.AncCharacteristicsUuid,
                CharacteristicProperties.Read | CharacteristicProperties.Write, new byte[] { 0 });
        }

        m_battery = Peripheral.AddService(BluetoothGattServiceUuids.BatteryServiceUuid)
            .AddCharacteristic(BluetoothGattCharacteristicUuids.BatteryCharacteristicUuid,
                CharacteristicProperties.Read | CharacteristicProperties.Notify, new[] { m_batteryLevel });
        m_firmware = Peripheral.AddService(BluetoothGattServiceUuids.DeviceInformationServiceUuid)
            .AddCharacteristic(BluetoothGattCharacteristicUuids.SoftwareRevisionCharacteristicUuid, CharacteristicProperties.Read);
        FirmwareRevision = model == StethoscopeModel.Duo ? "Ixsavio Duo v1.4" : "2.10.7";

        Peripheral.ConnectionChanged += p =>
        {
            if (!p.IsConnected)
            {
                StopStreaming();
            }
        };
    }

    public StethoscopeModel Model { get; }

    public SimulatedPeripheral Peripheral { get; }

    /// <summary>
    /// Audio samples at SampleRate, played in a loop; silence while empty.
    /// </summary>
    public short[] Audio
    {
        get { return m_audio; }
        set { lock (m_lock) { m_audio = value ?? Array.Empty<short>(); m_audioPosition = 0; } }
    }

    /// <summary>
    /// ECG samples at EcgSampleRate, played in a loop by a Duo; zero while empty.
    /// </summary>
    public short[] Ecg
    {
        get { return m_ecg; }
        set { lock (m_lock) { m_ecg = value ?? Array.Empty<short>(); m_ecgPosition = 0; } }
    }

    /// <summary>
    /// Battery level in percent: in every packet's status byte on a Core or Duo, and in the battery
    /// characteristic.
    /// </summary>
    public byte BatteryLevel
    {
        get { return m_batteryLevel; }
        set { m_batteryLevel = value; m_battery.Notify(new[] { value }); }
    }

    /// <summary>
    /// The software revision string of the device-information service.
    /// </summary>
    public string FirmwareRevision
    {
        get { return Encoding.UTF8.GetString(m_firmware.Value); }
        set { m_firmware.Value = Encoding.UTF8.GetBytes(value); }
    }

    /// <summary>
    /// Whether active noise cancelling is on (Core 2), as last written by the central.
    /// </summary>
    public bool NoiseCancelling => m_anc != null && m_anc.Value.Length > 0 && m_anc.Value[0] == 1;

    public bool IsStreaming => m_streaming != null;

    /// <summary>
    /// The channel mask of the last streaming command (1 audio, 2 ECG).
    /// </summary>
    public byte Channels { get; private set; }

    /// <summary>
    /// Codec-reset commands received.
    /// </summary>
    public int CodecResets { get; private set; }

    /// <summary>
    /// Audio samples in one packet.
    /// </summary>
    public int SamplesPerPacket => Model switch
    {
        StethoscopeModel.Core => 36,
        StethoscopeModel.Duo => 24,
        _ => 18,
    };

    /// <summary>
    /// Makes the next packet skip a sequence number, as if one had been lost on the air.
    /// </summary>
    public void SkipSequenceNumber()
    {
        m_skipPending = true;
    }

    /// <summary>
    /// Reads the samples of a 16-bit PCM WAV file (its first channel), resampled linearly to
    /// SampleRate.
    /// </summary>
    public static short[] ReadWav(string path)
    {
        using BinaryReader reader = new BinaryReader(File.OpenRead(path));
        if (new string(reader.ReadChars(4)) != "RIFF")
        {
            throw new InvalidDataException("Not a RIFF file.");
        }
        reader.ReadInt32();
        if (new string(reader.ReadChars(4)) != "WAVE")
        {
            throw new InvalidDataException("Not a WAVE file.");
        }
        int channels = 1, rate = SampleRate, bits = 16;
        while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
        {
            string chunk = new string(reader.ReadChars(4));
            int length = reader.ReadInt32();
            if (chunk == "fmt ")
            {
                reader.ReadInt16();
                channels = reader.ReadInt16();
                rate = reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt16();
                bits = reader.ReadInt16();
                reader.ReadBytes(length - 16);
            }
            else if (chunk == "data")
            {
                if (bits != 16)
                {
                    throw new InvalidDataException("Only 16-bit PCM is read.");
                }
                byte[] bytes = reader.ReadBytes(length);
                short[] samples = new short[bytes.Length / 2 / channels];
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] = BitConverter.ToInt16(bytes, i * 2 * channels);
                }
                return Resample(samples, rate);
            }
            else
            {
                reader.ReadBytes(length);
            }
        }
        throw new InvalidDataException("The file has no data chunk.");
    }

    public void Dispose()
    {
        StopStreaming();
    }

    private static string DefaultName(StethoscopeModel model) => model switch
    {
        StethoscopeModel.Core => "Ixsavio Core",
        StethoscopeModel.Duo => "Ixsavio Duo",
        _ => "Ixsavio 2",
    };

    private static short[] Resample(short[] samples, int rate)
    {
        if (rate == SampleRate || samples.Length == 0)
        {
            return samples;
        }
        short[] resampled = new short[(int)((long)samples.Length * SampleRate / rate)];
        for (int i = 0; i < resampled.Length; i++)
        {
            double position = (double)i * rate / SampleRate;
            int index = (int)position;
            double next = index + 1 < samples.Length ? samples[index + 1] : samples[index];
            resampled[i] = (short)Math.Round(samples[index] + (next - samples[index]) * (position - index));
        }
        return resampled;
    }

    /// <summary>
    /// A command written to the data characteristic: 0x80 resets the codec, 0x40 with a channel
    /// mask starts streaming those channels, and with mask 0 stops.
    /// </summary>
    private bool OnCommand(byte[] command)
    {
        if (command.Length == 0)
        {
            return false;
        }
        if ((command[0] & CodecResetFlag) != 0)
        {
            m_resetPending = true;
            CodecResets++;
            return true;
        }
        if ((command[0] & StreamCommand) != 0)
        {
            Channels = (byte)(command[0] & 0x3F);
            if (Channels != 0)
            {
                StartStreaming();
            }
            else
            {
                StopStreaming();
            }
            return true;
        }
        return false;
    }

    private void StartStreaming()
    {
        lock (m_lock)
        {
            if (m_streaming != null)
            {
                return;
            }
            m_streaming = new CancellationTokenSource();
            m_encoder.Reset();
            m_resetPending = true;
            CancellationToken token = m_streaming.Token;
            new Thread(() => Stream(token)) { IsBackground = true, Name = "SimulatedStethoscope" }.Start();
        }
    }

    private void StopStreaming()
    {
        lock (m_lock)
        {
            m_streaming?.Cancel();
            m_streaming = null;
        }
    }

    /// <summary>
    /// Sends packets at the rate the sample rate gives, until streaming stops.
    /// </summary>
    private void Stream(CancellationToken token)
    {
        double packetsPerSecond = (double)SampleRate / SamplesPerPacket;
        Stopwatch clock = Stopwatch.StartNew();
        long sent = 0;
        while (!token.IsCancellationRequested)
        {
            long due = (long)(clock.Elapsed.TotalSeconds * packetsPerSecond);
            while (sent < due && !token.IsCancellationRequested)
            {
                m_data.Notify(NextPacket());
                sent++;
            }
            Thread.Sleep(2);
        }
    }

    private byte[] NextPacket()
    {
        short[] audio;
        short[] ecg;
        lock (m_lock)
        {
            audio = Take(m_audio, ref m_audioPosition, SamplesPerPacket);
            ecg = Model == StethoscopeModel.Duo ? Take(m_ecg, ref m_ecgPosition, 3) : Array.Empty<short>();
        }

        byte flag = 0;
        if (m_resetPending)
        {
            m_resetPending = false;
            m_encoder.Reset();
            flag = CodecResetFlag;
        }
        byte[] adpcm = m_encoder.Encode(audio);

        m_counter += (byte)(m_skipPending ? 2 : 1);
        m_skipPending = false;

        List<byte> packet = new List<byte>();
        if (Model == StethoscopeModel.Core2)
        {
            packet.Add((byte)(flag | (m_counter & 0x0F)));
        }
        else
        {
            packet.Add((byte)(flag | (m_batteryLevel & 0x7F)));
            packet.Add(m_counter);
        }
        packet.AddRange(adpcm);
        foreach (short sample in ecg)
        {
            packet.AddRange(BitConverter.GetBytes(sample));
        }
        return packet.ToArray();
    }

    private static short[] Take(short[] source, ref int position, int count)
    {
        short[] samples = new short[count];
        for (int i = 0; i < count && source.Length > 0; i++)
        {
            samples[i] = source[position];
            position = (position + 1) % source.Length;
        }
        return samples;
    }
}
