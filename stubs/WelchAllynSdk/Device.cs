// Stand-in for the vital-signs monitor's COM SDK: one attached monitor, its modules and the
// readings it measures. Readings are the ones its caller gives it, queued per measurement; each
// Request on a data object takes the next one, or finds none (DS_NONE).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MelreFen;

namespace WelchAllynSdk
{
    public sealed class Device : WADeviceData
    {
        public Device(string deviceID)
        {
            DeviceID = deviceID;
            m_datum = new Datum(this);
            m_modules = new ModuleList(this);
        }

        public string DeviceID { get; }

        /// <summary>
        /// A module of the monitor, as its device-info request reports it.
        /// </summary>
        public void AddModule(ModuleSpecies species, string description, string version)
        {
            lock (m_moduleInfo)
            {
                m_moduleInfo[species] = new[] { description, version };
            }
        }

        /// <summary>
        /// A blood pressure measurement; the monitor derives the mean arterial pressure from it.
        /// </summary>
        public void AddNIBP(int systolic, int diastolic, int heartRate)
        {
            int map = (int)Math.Round((systolic + 2.0 * diastolic) / 3.0);
            Add(WASDKObjectID.WA_NIBPDataID, new Reading(DataStatus.DS_SUCCESS, null, systolic, diastolic, heartRate, map));
        }

        public void AddSpO2(int heartRate, int saturation)
        {
            Add(WASDKObjectID.WA_SpO2DataID, new Reading(DataStatus.DS_SUCCESS, null, heartRate, saturation));
        }

        public void AddTemperature(float temperature)
        {
            Add(WASDKObjectID.WA_TempDataID, new Reading(DataStatus.DS_SUCCESS, null, temperature));
        }

        /// <summary>
        /// A measurement that ended with DS_ERROR or DS_ABORTED; GetErrorData then tells why.
        /// </summary>
        public void AddFailure(WASDKObjectID id, DataStatus status, int errorCode, string errorText, string description)
        {
            Add(id, new Reading(status, new ErrorData(errorCode, (int)id, errorText, description)));
        }

        internal Reading Take(WASDKObjectID id)
        {
            lock (m_readings)
            {
                Queue<Reading> queue;
                if (m_readings.TryGetValue(id, out queue) && queue.Count > 0)
                {
                    return queue.Dequeue();
                }
            }
            return new Reading(DataStatus.DS_NONE, null);
        }

        internal string[] ModuleInfo(ModuleSpecies species)
        {
            lock (m_moduleInfo)
            {
                string[] info;
                return m_moduleInfo.TryGetValue(species, out info) ? info : null;
            }
        }

        private void Add(WASDKObjectID id, Reading reading)
        {
            lock (m_readings)
            {
                if (!m_readings.ContainsKey(id))
                {
                    m_readings[id] = new Queue<Reading>();
                }
                m_readings[id].Enqueue(reading);
            }
        }

        public WADatum GetDatum()
        {
            return m_datum;
        }

        public WAModules GetModules()
        {
            return m_modules;
        }

        public void Request(object pParamSet) { throw new NotSupportedException(); }
        public ISDKConfig Properties() { throw new NotSupportedException(); }
        public ISDKParams GetParams(WASDKParamSetID id) { throw new NotSupportedException(); }
        public void Execute(WASDKCommandID commandID, object pParams) { throw new NotSupportedException(); }
        public WAErrorData GetErrorData(object pParams) { throw new NotSupportedException(); }
        public WAPatientData ActivePatient() { throw new NotSupportedException(); }
        public WAClinicianData ActiveClinician() { throw new NotSupportedException(); }
        public WAComponents GetComponents() { throw new NotSupportedException(); }
        public WARecords GetRecords() { throw new NotSupportedException(); }

        internal const int E_INVALIDARG = unchecked((int)0x80070057);

        private readonly Datum m_datum;
        private readonly ModuleList m_modules;
        private readonly Dictionary<WASDKObjectID, Queue<Reading>> m_readings = new Dictionary<WASDKObjectID, Queue<Reading>>();
        private readonly Dictionary<ModuleSpecies, string[]> m_moduleInfo = new Dictionary<ModuleSpecies, string[]>();
    }

    /// <summary>
    /// The device's measurements by object id.
    /// </summary>
    internal sealed class Datum : WADatum
    {
        public Datum(Device device)
        {
            m_nibp = new NIBPData(device);
            m_spO2 = new SpO2Data(device);
            m_temperature = new TempData(device);
        }

        public ISDKData Item(WASDKObjectID id)
        {
            switch (id)
            {
                case WASDKObjectID.WA_NIBPDataID: return m_nibp;
                case WASDKObjectID.WA_SpO2DataID: return m_spO2;
                case WASDKObjectID.WA_TempDataID: return m_temperature;
            }
            throw new COMException("No measurement " + id + " on this device.", Device.E_INVALIDARG);
        }

        private readonly NIBPData m_nibp;
        private readonly SpO2Data m_spO2;
        private readonly TempData m_temperature;
    }

    /// <summary>
    /// The device's modules; Request with a module indexer parameter set picks one by species.
    /// </summary>
    internal sealed class ModuleList : WAModules
    {
        public ModuleList(Device device)
        {
            m_device = device;
        }

        public WAModuleData Item(WASDKObjectID id)
        {
            if (id != WASDKObjectID.WA_ModuleDataID)
            {
                throw new COMException("Object " + id + " is not module data.", Device.E_INVALIDARG);
            }
            return new ModuleData(m_device);
        }

        private readonly Device m_device;
    }

    internal sealed class ModuleData : WAModuleData
    {
        public ModuleData(Device device)
        {
            m_device = device;
        }

        public string Description { get; private set; }
        public string Version { get; private set; }

        public ISDKParams GetParams(WASDKParamSetID id)
        {
            if (id != WASDKParamSetID.WA_ModuleIndexerParamsID)
            {
                throw new COMException("Module data takes no parameter set " + id + ".", Device.E_INVALIDARG);
            }
            return new Params();
        }

        public void Request(object pParamSet)
        {
            ISDKParams sdkParams = pParamSet as ISDKParams;
            object species = sdkParams == null ? null : sdkParams.Get(WASDKParamID.ModuleIndexerSpeciesParam);
            string[] info = species == null ? null : m_device.ModuleInfo((ModuleSpecies)Convert.ToInt32(species));
            if (info == null)
            {
                throw new COMException("The device has no module of species " + species + ".", Device.E_INVALIDARG);
            }
            Description = info[0];
            Version = info[1];
        }

        public ISDKConfig Properties() { throw new NotSupportedException(); }
        public void Execute(WASDKCommandID commandID, object pParams) { throw new NotSupportedException(); }
        public WAErrorData GetErrorData(object pParams) { throw new NotSupportedException(); }

        private readonly Device m_device;
    }

    internal sealed class Params : ISDKParams
    {
        public void Set(WASDKParamID id, object newVal)
        {
            m_values[id] = newVal;
        }

        public object Get(WASDKParamID id)
        {
            object value;
            return m_values.TryGetValue(id, out value) ? value : null;
        }

        private readonly Dictionary<WASDKParamID, object> m_values = new Dictionary<WASDKParamID, object>();
    }

    internal sealed class ErrorData : WAErrorData
    {
        public ErrorData(int errorCode, int errClassID, string errorText, string description)
        {
            ErrorCode = errorCode;
            ErrClassID = errClassID;
            ErrorText = errorText;
            Description = description;
        }

        public int ErrorCode { get; }
        public int ErrClassID { get; }
        public string ErrorText { get; }
        public string Description { get; }
    }
}
