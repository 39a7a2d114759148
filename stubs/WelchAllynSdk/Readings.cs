// Stand-in for the vital-signs monitor's COM SDK: the NIBP, SpO2 and temperature data objects.
// Request latches the device's next reading for that measurement; the properties read it.
using System;
using MelreFen;

namespace WelchAllynSdk
{
    internal sealed class Reading
    {
        public Reading(DataStatus status, ErrorData error, params float[] values)
        {
            Status = status;
            Error = error;
            Values = values;
        }

        public DataStatus Status { get; }
        public ErrorData Error { get; }
        public float[] Values { get; }
    }

    internal abstract class Measurement
    {
        protected Measurement(Device device, WASDKObjectID id)
        {
            m_device = device;
            m_id = id;
            m_reading = new Reading(DataStatus.DS_NONE, null);
        }

        public DataStatus Status
        {
            get { return m_reading.Status; }
        }

        public void Request(object pParamSet)
        {
            m_reading = m_device.Take(m_id);
        }

        /// <summary>
        /// The error of the latched reading, or code 0 when it has none.
        /// </summary>
        public WAErrorData GetErrorData(object pParams)
        {
            return m_reading.Error ?? new ErrorData(0, (int)m_id, "", "");
        }

        public ISDKConfig Properties() { throw new NotSupportedException(); }
        public ISDKParams GetParams(WASDKParamSetID id) { throw new NotSupportedException(); }
        public void Execute(WASDKCommandID commandID, object pParams) { throw new NotSupportedException(); }

        protected float Value(int index)
        {
            Reading reading = m_reading;
            return index < reading.Values.Length ? reading.Values[index] : 0;
        }

        private readonly Device m_device;
        private readonly WASDKObjectID m_id;
        private volatile Reading m_reading;
    }

    internal sealed class NIBPData : Measurement, WANIBPData
    {
        public NIBPData(Device device) : base(device, WASDKObjectID.WA_NIBPDataID) { }

        public int Systolic { get { return (int)Value(0); } }
        public int Diastolic { get { return (int)Value(1); } }
        public int HR { get { return (int)Value(2); } }
        public int MAP { get { return (int)Value(3); } }
    }

    internal sealed class SpO2Data : Measurement, WASpO2Data
    {
        public SpO2Data(Device device) : base(device, WASDKObjectID.WA_SpO2DataID) { }

        public int HR { get { return (int)Value(0); } }
        public int Sat { get { return (int)Value(1); } }
    }

    internal sealed class TempData : Measurement, WATempData
    {
        public TempData(Device device) : base(device, WASDKObjectID.WA_TempDataID) { }

        public float TEMPERATURE { get { return Value(0); } }
    }
}
