using System;
using System.Diagnostics;
using Microsoft.Extensions.Hosting.WindowsServices;
using MQTTBrokerService.Logging;

namespace MQTTBrokerService.Lifecycle;

/// <summary>
/// Schedules a Windows service to restart itself, so applying a configuration change restarts
/// the service automatically instead of leaving a stale identity in place.
/// </summary>
public static class ServiceRestarter
{
    private const string ServiceName = "MQTTLocalBroker";
    private const string EventLogSource = "MQTTLocalBroker";

    /// <summary>
    /// True when this process is running as a Windows service. Self-restart only applies
    /// then — an interactive process has no service to restart.
    /// </summary>
    public static bool CanSelfRestart => WindowsServiceHelpers.IsWindowsService();

    /// <summary>
    /// Schedules a restart if the runtime can do it. Returns false — having logged — when it
    /// cannot, so the caller keeps running on the value it started with and says what is needed.
    /// </summary>
    public static bool ScheduleRestart(string reason, IBrokerLogger logger)
    {
        if (!CanSelfRestart)
        {
            logger.Log(
                $"Configuration change detected ({reason}), but this is not running as a Windows " +
                "service, so it cannot restart itself. The process keeps running on its previous " +
                "identity; restart it manually to pick up the change.", "WARN");
            return false;
        }

        try
        {
            // A service cannot restart itself from within its own process, so spawn a detached
            // helper that WAITS for the service to stop, then starts it again. The helper starts
            // before the caller stops the service, so only a service seen running again after it
            // left the running state ends the wait.
            var script =
                $"$n='{ServiceName}'; $left = $false; for ($i = 0; $i -lt 60; $i++) {{ " +
                "  $s = Get-Service -Name $n -ErrorAction SilentlyContinue; " +
                "  if ($s -and $s.Status -ne 'Running') { $left = $true } " +
                "  if ($left -and $s -and $s.Status -eq 'Running') { break } " +
                "  if ($s -and $s.Status -eq 'Stopped') { " +
                "    try { Start-Service -Name $n -ErrorAction Stop; break } catch { } " +
                "  } " +
                "  Start-Sleep -Seconds 2 }";

            var startInfo = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // ArgumentList passes the script as one argument, so its quotes and semicolons are not
            // re-split by command-line parsing.
            startInfo.ArgumentList.Add("-NoProfile");
            startInfo.ArgumentList.Add("-NonInteractive");
            startInfo.ArgumentList.Add("-WindowStyle");
            startInfo.ArgumentList.Add("Hidden");
            startInfo.ArgumentList.Add("-Command");
            startInfo.ArgumentList.Add(script);

            using var helper = Process.Start(startInfo);
            if (helper is null)
            {
                logger.Log("Could not start the restart helper; the service will not restart itself.", "ERROR");
                return false;
            }

            // Written only after the helper has started, so the entry never claims a restart for
            // which no helper exists.
            WriteExpectedRestartEventLogEntry(reason, logger);
            logger.Log(
                $"Restart scheduled (helper pid {helper.Id}). Stopping gracefully; the helper will " +
                $"start {ServiceName} once it reaches the stopped state.", "INFO");
            // True means only that the helper is running; the caller must still stop the service
            // itself, or the helper just waits until its loop ends.
            return true;
        }
        catch (Exception ex)
        {
            logger.Log($"Could not schedule a restart: {ex.Message}. The service will keep running.", "ERROR");
            return false;
        }
    }

    /// <summary>
    /// Explains the restart to an operator reading the Event Viewer.
    /// </summary>
    /// <remarks>
    /// Self-restart is unusual for a Windows service, and the SCM entries that follow could be
    /// mistaken for a fault. This entry states that the restart is expected.
    ///
    /// <para><b>Requires the source to exist</b>, which the installer must register. When the
    /// source is absent the entry is skipped and a note goes to the broker's own log.</para>
    /// </remarks>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static void WriteExpectedRestartEventLogEntry(string reason, IBrokerLogger logger)
    {
        try
        {
            // SourceExists can throw without enough permission; that case falls to the catch
            // below, and the restart continues.
            if (!System.Diagnostics.EventLog.SourceExists(EventLogSource))
            {
                // Logged to the broker's own log rather than thrown: a missing source must not
                // be what stops the restart — the restart is the point, this entry is a courtesy.
                logger.LogToFile(
                    $"Event log source '{EventLogSource}' is not registered; skipping the explanatory " +
                    "event entry. Register it in the installer to enable this.", "INFO");
                return;
            }

            EventLog.WriteEntry(
                EventLogSource,
                "EXPECTED RESTART - this is not an error.\n\n" +
                $"The MQTT Local Broker detected a device configuration change ({reason}) and is " +
                "restarting itself so it can re-read its identity and reconnect to the correct " +
                "environment.\n\n" +
                "The service stops with exit code 0 and is started again immediately, so the " +
                "accompanying Service Control Manager entries are Information (7036), not errors. " +
                "If you are investigating a fault, this restart is not its cause.\n\n" +
                "Details are in the broker log under the MQTT logs directory.",
                EventLogEntryType.Information);
        }
        catch (Exception ex)
        {
            logger.LogToFile($"Could not write the expected-restart event entry: {ex.Message}", "WARN");
        }
    }
}
