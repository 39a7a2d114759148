/*
 * Lists enum types whose numbers travel across COM as plain integers. A name maps to the server's
 * meaning only by its value, so renumbering or reordering a member silently changes what it means.
 * A value the server sends that has no name here still converts to the enum, so switches need a
 * default case.
 */
namespace MelreFen
{
    /// <summary>
    /// As in the other enums of the component, NONE is 0 and UNKNOWN is 1 wherever they occur;
    /// the values must match the server.
    /// </summary>
    public enum ClinicianExtStatus
    {
        /// <summary>
        /// Has only NONE, so any status the server reports other than 0 arrives as an unnamed
        /// number.
        /// </summary>
        CLINICIANEXTSTATUS_NONE = 0
    }

    public enum ClinicianMethod
    {
        /// <summary>
        /// CustomDataMethod and HeartRateMethod use the same numbers for MANUAL, DEVICE and REMOTE,
        /// so an int cast from one to another keeps the matching name.
        /// </summary>
        CLINICIANMETHOD_NONE = 0,
        CLINICIANMETHOD_UNKNOWN = 1,
        CLINICIANMETHOD_MANUAL = 2,
        CLINICIANMETHOD_DEVICE = 3,
        CLINICIANMETHOD_REMOTE = 4
    }

    public enum ClinicianMode
    {
        /// <summary>
        /// Only NONE and UNKNOWN are named; other modes show as bare numbers in ToString.
        /// </summary>
        CLINICIANMODE_NONE = 0,
        CLINICIANMODE_UNKNOWN = 1
    }

    public enum ClinicianSource
    {
        CLINICIANSOURCE_NONE = 0,
        CLINICIANSOURCE_UNKNOWN = 1
    }

    public enum ConfirmedStates
    {
        CONFIRMED_NONE = 0,
        CONFIRMED_UNKNOWN = 1
    }

    public enum CuffLocations
    {
        CUFFLOCATION_NONE = 0,
        CUFFLOCATION_UNKNOWN = 1
    }

    public enum CuffSizes
    {
        CUFFSIZE_NONE = 0,
        CUFFSIZE_UNKNOWN = 1
    }

    public enum CustomDataExtStatus
    {
        CUSTOMDATAEXTSTATUS_NONE = 0
    }

    public enum CustomDataMethod
    {
        CUSTOMDATAMETHOD_NONE = 0,
        CUSTOMDATAMETHOD_UNKNOWN = 1,
        CUSTOMDATAMETHOD_MANUAL = 2,
        CUSTOMDATAMETHOD_DEVICE = 3,
        CUSTOMDATAMETHOD_REMOTE = 4
    }

    public enum CustomDataMode
    {
        CUSTOMDATAMODE_NONE = 0,
        CUSTOMDATAMODE_UNKNOWN = 1
    }

    public enum CustomDataSource
    {
        CUSTOMDATASOURCE_NONE = 0,
        CUSTOMDATASOURCE_UNKNOWN = 1
    }

    /// <summary>
    /// Outcome of the last Request on a data object: DS_SUCCESS when it holds a new reading,
    /// DS_ERROR or DS_ABORTED when the measurement failed and GetErrorData tells why.
    /// </summary>
    public enum DataStatus
    {
        /// <summary>
        /// default(DataStatus) is DS_NONE, so a field that was never set reads as "no outcome"
        /// rather than success.
        /// </summary>
        DS_NONE = 0,
        DS_UNKNOWN = 1,
        /// <summary>
        /// Only this value means a new reading; test for it directly rather than for "not an
        /// error", because NONE and UNKNOWN are neither.
        /// </summary>
        DS_SUCCESS = 2,
        /// <summary>
        /// DS_ERROR and DS_ABORTED are the two cases that call for GetErrorData.
        /// </summary>
        DS_ERROR = 3,
        DS_ABORTED = 4
    }

    public enum DeviceDisplayDateFormat
    {
        DATEFORMAT_NONE = 0,
        DATEFORMAT_UNKNOWN = 1
    }

    public enum DeviceDisplayTimeFormat
    {
        TIMEFORMAT_NONE = 0,
        TIMEFORMAT_UNKNOWN = 1
    }

    public enum DeviceLanguage
    {
        LANGUAGE_NONE = 0,
        LANGUAGE_UNKNOWN = 1
    }

    public enum DeviceLineFrequency
    {
        LINEFREQUENCY_NONE = 0,
        LINEFREQUENCY_UNKNOWN = 1
    }

    public enum DeviceMode
    {
        DEVICEMODE_NONE = 0,
        DEVICEMODE_UNKNOWN = 1
    }

    public enum DeviceSupplyVoltage
    {
        SUPPLYVOLTAGE_NONE = 0,
        SUPPLYVOLTAGE_UNKNOWN = 1
    }

    public enum HeartRateExtStatus
    {
        /// <summary>
        /// Like the other ExtStatus enums, this one names only 0.
        /// </summary>
        HREXTSTATUS_NONE = 0
    }

    public enum HeartRateMethod
    {
        /// <summary>
        /// The same five numbers as ClinicianMethod, from NONE = 0 through REMOTE = 4.
        /// </summary>
        HRMETHOD_NONE = 0,
        HRMETHOD_UNKNOWN = 1,
        HRMETHOD_MANUAL = 2,
        HRMETHOD_DEVICE = 3,
        HRMETHOD_REMOTE = 4
    }

    public enum HeartRateMode
    {
        HRMODE_NONE = 0,
        HRMODE_UNKNOWN = 1
    }

    public enum HeartRateSource
    {
        HRSOURCE_NONE = 0,
        HRSOURCE_UNKNOWN = 1
    }
}
