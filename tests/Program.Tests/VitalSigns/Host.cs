using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WelchAllynSdk;
using WelchAllynSDKWrapper;
using Xunit;

namespace Program.Tests.VitalSigns;

/// <summary>
/// The COM host's side: native-callable functions handed to the plug-in as function pointers,
/// each recording one line of what it received for the host of the running test.
/// </summary>
unsafe sealed class Host
{
    public Connectivity Sdk { get; } = new();
    public WelchAllynControlClass Plugin { get; }

    public Host(bool withSdk = true, bool nibpCallback = true)
    {
        s_current = this;
        Plugin = withSdk ? new WelchAllynControlClass(Sdk) : new WelchAllynControlClass();
        if (nibpCallback)
        {
            Plugin.SetNIBPCallback((IntPtr)(delegate* unmanaged<int, int, int, int, void>)&OnNIBP);
        }
        Plugin.SetSpO2Callback((IntPtr)(delegate* unmanaged<int, int, void>)&OnSpO2);
        Plugin.SetTemperatureCallback((IntPtr)(delegate* unmanaged<float, void>)&OnTemperature);
        Plugin.SetClearCallback((IntPtr)(delegate* unmanaged<void>)&OnClear);
        Plugin.SetLogCallback((IntPtr)(delegate* unmanaged<byte*, int, void>)&OnLog);
    }

    /// <summary>The lines recorded since the last call.</summary>
    public List<string> Take()
    {
        lock (m_lines)
        {
            var lines = new List<string>(m_lines);
            m_lines.Clear();
            return lines;
        }
    }

    /// <summary>Waits for a line starting with the prefix; the lines up to it are taken.</summary>
    public bool WaitFor(string prefix, int milliseconds = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (DateTime.UtcNow < until)
        {
            lock (m_lines)
            {
                int i = m_lines.FindIndex(l => l.StartsWith(prefix));
                if (i >= 0)
                {
                    m_lines.RemoveRange(0, i + 1);
                    return true;
                }
            }
            Thread.Sleep(20);
        }
        return false;
    }

    [UnmanagedCallersOnly]
    static void OnNIBP(int systolic, int diastolic, int heartRate, int map) => Record($"NIBP {systolic}/{diastolic} HR {heartRate} MAP {map}");

    [UnmanagedCallersOnly]
    static void OnSpO2(int heartRate, int saturation) => Record($"SpO2 {saturation} HR {heartRate}");

    [UnmanagedCallersOnly]
    static void OnTemperature(float temperature) => Record($"temperature {temperature}");

    [UnmanagedCallersOnly]
    static void OnClear() => Record("clear");

    [UnmanagedCallersOnly]
    static void OnLog(byte* value, int length) => Record("log " + Marshal.PtrToStringAnsi((IntPtr)value, length));

    static void Record(string line)
    {
        var lines = s_current.m_lines;
        lock (lines)
        {
            lines.Add(line);
        }
    }

    static Host s_current = null!;
    readonly List<string> m_lines = new();
}

/// <summary>The callbacks are static, so the tests that use them run one at a time.</summary>
[CollectionDefinition("VitalSigns")]
public class VitalSignsCollection
{
}
