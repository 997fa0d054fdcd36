using System;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;

namespace CyneZa.Utils;

/// <summary>
/// Lets a fault that repeats at a fixed interval be logged twice per outburst of faults.
///
/// Faults less than <see cref="BurstGap"/> apart count as the same outburst; a quiet period
/// longer than that starts a new one in full. Repeats beyond the first two are not logged,
/// but their count is reported every <see cref="ReportEvery"/> faults and when a new
/// outburst begins.
/// </summary>
internal static class RepeatingFailureLogThrottle
{
    private static readonly TimeSpan BurstGap = TimeSpan.FromSeconds(5);
    private const int AllowedPerBurst = 2;
    private const int ReportEvery = 10;

    private static readonly object _sync = new object();
    private static DateTime _lastSeenUtc;
    private static int _allowedInBurst;
    private static int _suppressedInBurst;

    /// <summary>
    /// True for up to two faults of an outburst, false for the rest of it.
    /// </summary>
    public static bool ShouldLog()
    {
        // Carries the count to report past the end of the lock.
        int suppressed = 0;

        lock (_sync)
        {
            DateTime now = DateTime.UtcNow;
            // _lastSeenUtc starts at DateTime.MinValue, so the first fault always opens an
            // outburst. A gap of exactly 5 s stays in the same outburst.
            if (now - _lastSeenUtc > BurstGap)
            {
                // The previous outburst's suppressed total is written alongside its successor's
                // first logged fault.
                suppressed = _suppressedInBurst;
                _allowedInBurst = 0;
                _suppressedInBurst = 0;
            }
            // Every fault moves the clock, logged or not, so repeats 1 s apart keep one outburst
            // open indefinitely.
            _lastSeenUtc = now;

            if (_allowedInBurst < AllowedPerBurst)
            {
                _allowedInBurst++;
                ReportSuppressed(suppressed);
                return true;
            }

            _suppressedInBurst++;
            // Running totals are reported, not increments: 23 suppressed repeats log 10 and 20,
            // then 23 when the next outburst begins.
            if (_suppressedInBurst % ReportEvery == 0)
            {
                suppressed = _suppressedInBurst;
            }
        }

        ReportSuppressed(suppressed);
        return false;
    }

    /// <summary>
    /// Writes the count of suppressed repeats, so the trail records that repeats exist
    /// without every one of them.
    /// </summary>
    private static void ReportSuppressed(int suppressed)
    {
        if (suppressed <= 0)
        {
            return;
        }

        try
        {
            // Resolved on each call. Any failure here is swallowed, so ShouldLog never throws from
            // reporting.
            ILogger? log = IPlatformApplication.Current?.Services
                ?.GetService<ILoggerFactory>()?.CreateLogger(nameof(RepeatingFailureLogThrottle));
            log?.LogWarning("Suppressed {Count} repeats of the rendering failure logged above; see that entry for the reason", suppressed);
        }
        catch
        {
            // Logging is best effort.
        }
    }
}
