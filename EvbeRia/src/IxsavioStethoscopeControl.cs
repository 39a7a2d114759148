/*
 * Declares a contract for a stethoscope controller covering setup, scanning, connecting with a
 * gain multiplier, gain changes, audio capture and callback registration, plus three internal
 * delegate signatures.
 */
using System.Collections.Concurrent;
using Windows.Foundation;

namespace EvbeRia
{
    public interface IxsavioStethoscopeControl
    {
        void Initialize();
        /// <summary>
        /// The id is passed by ref, so an implementation can assign the caller's variable.
        /// </summary>
        bool Connect(int gainMultiplier, ref string id);
        bool Disconnect();
        void StopConnecting();
        bool StartScanning();
        bool StopScanning();
        bool SetGain(int gainMultiplier);
        /// <summary>
        /// Every callback setter takes a long rather than a delegate, so the interface fixes no
        /// signature for what is registered.
        /// </summary>
        void SetStethoscopeReadDataCallback(long callback);
        void SetStethoscopeReadDataStoppedCallback(long callback);
        bool StartOrStopAudioCapture(bool start);
        void SetStethoscopeLogCallback(long callback);
        void SetStethoscopeFatalErrorCallback(long callback);
        void SetStethoscopeExceptionCallback(long callback);
        void SetStethoscopeUnhandledExceptionCallback(long callback);
        void SetStethoscopeBatteryLevelChangedCallback(long callback);
        void SetStethoscopeSignalLevelChangedCallback(long callback);
        void SetStethoscopeSignalLevelSupportedCallback(long callback);
        void SetStethoscopeSampleRateChangedCallback(long callback);
        void SetStethoscopeUpdateNameCallback(long callback);
        void SetStethoscopeUpdateListCallback(long callback);
    }

    internal delegate void IntCallbackDelegate(int value);
    /// <summary>
    /// String arguments travel with a separate int length.
    /// </summary>
    internal delegate void StringCallbackDelegate(string value, int length);
    internal delegate void UpdateListCallbackDelegate(string id, int idLength, string name, int nameLength, bool addDevice);
}
