/*
 * Holds two byte streams from the device, stethoscope and ECG. Add appends another data object's
 * bytes to both streams in place.
 */
using System.Collections.Generic;

namespace Ixsavio.Sdk.Core.Protocol
{
    public class IxsavioDeviceData : IDeviceData
    {
        private readonly List<byte> _stethoscope;
        private readonly List<byte> _ecg;

        /// <summary>
        /// The constructors chain down to the two-list form, so either stream that is left out
        /// starts as an empty list, never null.
        /// </summary>
        public IxsavioDeviceData() : this(new List<byte>())
        {
        }

        public IxsavioDeviceData(List<byte> stethoscope) : this(stethoscope, new List<byte>())
        {
        }

        public IxsavioDeviceData(List<byte> stethoscope, List<byte> ecg)
        {
            // The lists are kept by reference, so later changes the caller makes to them show up
            // here.
            _stethoscope = stethoscope;
            _ecg = ecg;
        }

        /// <summary>
        /// Returns the live list as IList, so callers can change the stored bytes.
        /// </summary>
        public IList<byte> StethoscopeData => _stethoscope;

        public IList<byte> EcgData => _ecg;

        /// <summary>
        /// Appends both streams from data. For example, with stethoscope [1,2] and incoming [3],
        /// the result is [1,2,3].
        /// </summary>
        internal void Add(IDeviceData data)
        {
            _stethoscope.AddRange(data.StethoscopeData);
            _ecg.AddRange(data.EcgData);
        }
    }
}
