using Microsoft.Extensions.Logging;

namespace CyneZa.Utils;

/// <summary>
/// Keeps a rendering failure from re-printing its trace at the screen frame rate while
/// letting the first few occurrences, the ones that carry the analysis, through.
/// </summary>
internal static class RepeatingFailureLogThrottle
{
    private const int AllowedPerBurst = 2;
    private const int ReportEvery = 10;
    private static readonly TimeSpan BurstGap = TimeSpan.FromSeconds(5);

    private static readonly object _sync = new();
    private static DateTime _lastSeenUtc;
    private static int _allowedInBurst;
    private static int _suppressedInBurst;

    /// <summary>
    /// Says whether this occurrence should be logged, and how many repeats were held
    /// back since the last one that was let through.
    /// </summary>
    public static bool ShouldLog()
    {
        var suppressed = 0;
        lock (_sync)
        {
            var now = DateTime.UtcNow;
            if (now - _lastSeenUtc > BurstGap)
            {
                suppressed = _suppressedInBurst;
                _allowedInBurst = 0;
                _suppressedInBurst = 0;
            }
            _lastSeenUtc = now;

            if (_allowedInBurst < AllowedPerBurst)
            {
                _allowedInBurst++;
                ReportSuppressed(suppressed);
                return true;
            }

            _suppressedInBurst++;
            if (_suppressedInBurst % ReportEvery == 0)
                suppressed = _suppressedInBurst;
        }

        ReportSuppressed(suppressed);
        return false;
    }

    private static void ReportSuppressed(int suppressed)
    {
        if (suppressed <= 0)
            return;
        try
        {
            IPlatformApplication.Current?.Services?.GetService<ILoggerFactory>()?
                .CreateLogger(nameof(RepeatingFailureLogThrottle))
                .LogWarning("Suppressed {Count} repeats of the rendering failure logged above; see that entry for the reason",
                    suppressed);
        }
        catch
        {
            // Diagnostics only, whatever happens here must not reach the caller.
        }
    }
}
