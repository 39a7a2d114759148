/// <summary>
/// Classification of a network environment reading failure.
/// </summary>
public enum NetworkEnvironmentErrorType
{
    /// <summary>
    /// No error; the reading succeeded.
    /// </summary>
    None,

    /// <summary>
    /// The Config.ini file could not be located on disk.
    /// </summary>
    FileNotFound,

    /// <summary>
    /// The File:Network section was not present in Config.ini.
    /// </summary>
    SectionNotFound,

    /// <summary>
    /// The File:Network section was present but the FP key was missing.
    /// </summary>
    EnvironmentKeyNotFound,

    /// <summary>
    /// The FP value was present but empty after trimming whitespace.
    /// </summary>
    EnvironmentValueEmpty,

    /// <summary>
    /// An I/O, permission, or parsing exception occurred during the reading.
    /// </summary>
    ReadException
}

namespace MQTTBrokerService.Configuration
{
    /// <summary>
    /// Result of a network environment reading operation.
    /// </summary>
    public sealed class NetworkEnvironmentResult
    {
        /// <summary>
        /// True when the reading completed and produced usable environment data.
        /// </summary>
        public bool Success { get; init; }

        /// <summary>
        /// The canonical environment name (e.g. "Production", "Staging", "QA", "development"), or null on failure.
        /// </summary>
        public string? Environment { get; init; }

        /// <summary>
        /// The certificate fingerprint (hex SHA-1) for the detected environment, or null when not available.
        /// </summary>
        public string? CertificateFingerprint { get; init; }

        /// <summary>
        /// The IdP server host name for the detected environment, or null when not available.
        /// </summary>
        public string? IdpHost { get; init; }

        /// <summary>
        /// Derived IoT Hub namespace endpoint for the detected environment, or null when not available.
        /// </summary>
        public string? Endpoint { get; init; }

        /// <summary>
        /// Stable device identifier from the reading (reads System:Name / machine name), or null when not available.
        /// </summary>
        public string? DeviceId { get; init; }

        /// <summary>
        /// Error message describing why the reading failed, or null on success.
        /// </summary>
        public string? ErrorMessage { get; init; }

        /// <summary>
        /// Structured error classification, so callers can distinguish
        /// "not deployed" from "deployed but broken".
        /// </summary>
        public NetworkEnvironmentErrorType ErrorType { get; init; } = NetworkEnvironmentErrorType.None;

        /// <summary>
        /// Resolved path to Config.ini that was searched, or null when resolution failed early.
        /// </summary>
        public string? ConfigPath { get; init; }

        /// <summary>
        /// Resolved path to the DCE binary files that were searched, or null when resolution failed early.
        /// </summary>
        public string? DatFilesPath { get; init; }

        /// <summary>
        /// Construct a successful reading result carrying the detected environment data.
        /// </summary>
        /// <param name="environment">Canonical environment name.</param>
        /// <param name="fingerprint">Certificate fingerprint hex string.</param>
        /// <param name="idpHost">IdP server host name.</param>
        /// <param name="endpoint">Derived IoT Hub namespace endpoint.</param>
        /// <param name="deviceId">Stable device identifier.</param>
        /// <returns>A result instance with <see cref="Success"/> set to true.</returns>
        #pragma warning disable CA1034
        public static NetworkEnvironmentResult CreateSuccess(
            string environment,
            string fingerprint,
            string idpHost,
            string endpoint,
            string deviceId) => new()
        #pragma warning restore CA1034
        {
            Success = true,
            Environment = environment,
            CertificateFingerprint = fingerprint,
            IdpHost = idpHost,
            Endpoint = endpoint,
            DeviceId = deviceId,
            ErrorMessage = null
        };

        /// <summary>
        /// Construct a failure result with structured error classification.
        /// Persists environment, fingerprint, idpHost and endpoint when supplied
        /// (additional context learned before the failure was raised).
        /// </summary>
        /// <param name="errorType">Structured classification of the failure.</param>
        /// <param name="originalError">Human-readable error message describing the failure.</param>
        /// <param name="configPath">Path to Config.ini that was examined.</param>
        /// <param name="datFilesPath">Path to the DCE binary files that were examined.</param>
        /// <param name="environment">Optional partial environment string (e.g. from an older DCE binary layout).</param>
        /// <param name="fingerprint">Optional partial certificate fingerprint (e.g. from an older layout).</param>
        /// <param name="idpHost">Optional partial IdP host (e.g. from an older layout).</param>
        /// <param name="endpoint">Optional partial endpoint (e.g. from an older layout).</param>
        /// <returns>A result instance with <see cref="Success"/> set to false and all diagnostics populated from the supplied optional values.</returns>
        #pragma warning disable CA1034
        public static NetworkEnvironmentResult CreateError(
            NetworkEnvironmentErrorType errorType,
            string originalError,
            string? configPath,
            string? datFilesPath,
            string? environment = null,
            string? fingerprint = null,
            string? idpHost = null,
            string? endpoint = null) => new()
        #pragma warning restore CA1034
        {
            Success = false,
            Environment = environment,
            CertificateFingerprint = fingerprint,
            IdpHost = idpHost,
            Endpoint = endpoint,
            DeviceId = null,
            ErrorMessage = originalError,
            ErrorType = errorType,
            ConfigPath = configPath,
            DatFilesPath = datFilesPath
        };
    }
}
