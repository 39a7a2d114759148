namespace MQTTBrokerService;

/// <summary>
/// Central version information. Change version here to update everywhere.
/// This is the SINGLE SOURCE OF TRUTH for version numbering.
/// DO NOT modify version numbers in other files.
/// </summary>
public static class VersionInfo
{
    // ========================================
    // CONFIGURABLE VERSION STRINGS
    // To update version, change these lines ONLY:
    // ========================================

    public const int Major = 2;
    /// <summary>
    /// Minor and Build read with Major as "2.2.5" in VersionString; each part is printed as a plain
    /// integer with no padding, so Build 10 gives "2.2.10", not "2.2.010".
    /// </summary>
    public const int Minor = 2;
    public const int Build = 5;

    // ========================================
    // DERIVED VALUES (automatically generated)
    // ========================================

    /// <summary>
    /// Main version string for display in UI and logs
    /// </summary>
    public static string VersionString => $"{Major}.{Minor}.{Build}";
}
