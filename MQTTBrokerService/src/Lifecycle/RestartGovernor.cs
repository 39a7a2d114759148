using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MQTTBrokerService.Lifecycle;

/// <summary>
/// Guards against self-restart storms: a device whose configuration keeps changing
/// (or whose change keeps failing to apply) must not bounce the service in a loop.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why a file, not memory:</b> the decision has to survive the very event it is
/// deciding about — the service restarting itself. A small history file survives, and
/// writing it does not itself restart anything.
/// </para>
/// </remarks>
public sealed class RestartGovernor
{
    private const int MaxRestarts = 5;

    private readonly string _historyPath;

    /// <summary>
    /// At most <see cref="MaxRestarts"/> in any rolling hour. Five is enough for the real
    /// cases (a genuinely awkward apply, or an operator iterating), and small enough that a
    /// storm cannot last long — every bounce pulls cloud and local devices offline.
    /// </summary>
    public static readonly TimeSpan Window = TimeSpan.FromHours(1);

    public RestartGovernor(string historyPath)
    {
        _historyPath = historyPath;
    }

    /// <summary>The restarts recorded inside the window, oldest first. Never throws.</summary>
    public IReadOnlyList<DateTimeOffset> RecentRestarts(DateTimeOffset now)
    {
        try
        {
            if (!File.Exists(_historyPath))
            {
                return Array.Empty<DateTimeOffset>();
            }

            // Rolling window: with now at 10:30, only stamps after 09:30 and not after 10:30
            // count, so a stamp of exactly 09:30 has already expired.
            var cutoff = now - Window;
            var recent = new List<DateTimeOffset>();

            foreach (var line in File.ReadAllLines(_historyPath))
            {
                // Unparseable lines and future-dated stamps are skipped rather than failing the
                // read, so a bad clock entry cannot permanently block restarts.
                if (DateTimeOffset.TryParse(line.Trim(), CultureInfo.InvariantCulture,
                        DateTimeStyles.RoundtripKind, out var stamp) && stamp > cutoff && stamp <= now)
                {
                    recent.Add(stamp);
                }
            }

            return recent;
        }
        catch
        {
            // An unreadable history must not be what stops a legitimate change applying at all.
            // Erring toward "no records" errs toward allowing a restart, which is the safe side
            // to fail on here: the alternative failure mode is a service that will not restart.
            return Array.Empty<DateTimeOffset>();
        }
    }

    /// <summary>True when another restart is allowed at <paramref name="now"/>.</summary>
    public bool IsRestartAllowed(DateTimeOffset now) => RecentRestarts(now).Count < MaxRestarts;

    /// <summary>
    /// Records a restart, dropping anything already outside the window.
    /// </summary>
    /// <remarks>
    /// Called BEFORE restarting, not after the service is back up: a background restart that
    /// fails to restart the service would otherwise never be recorded, and the next attempt
    /// would not see it. Recording an attempt that produced no restart merely spends budget;
    /// the reverse failure re-creates the storm.
    /// </remarks>
    public void RecordRestart(DateTimeOffset now)
    {
        try
        {
            // Rewriting from RecentRestarts prunes expired and unparseable lines, so the file
            // never grows beyond the recent stamps plus this one.
            var kept = RecentRestarts(now).Append(now).Select(s => s.ToString("o", CultureInfo.InvariantCulture));

            var directory = Path.GetDirectoryName(_historyPath);
            // A bare file name yields an empty directory, meaning the current directory, which
            // needs no creation.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Round-trip "o" format keeps the offset so RecentRestarts parses the same instant
            // back with RoundtripKind.
            File.WriteAllLines(_historyPath, kept);
        }
        catch
        {
            // Failing to record must not stop the restart.
        }
    }
}
