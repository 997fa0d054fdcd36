using Microsoft.Extensions.Logging;

namespace CyneZa.Utils;

/// <summary>
/// Marks that one of the dedicated full-screen terminal screens is the root page,
/// so the next resume can restore the main interface over it, while a dismissal
/// by hand clears the record.
/// </summary>
internal static class TerminalRootPageState
{
    private static readonly object _sync = new();
    private static bool _isPresented;

    /// <summary>
    /// Records that a terminal screen is the root page, so the next resume restores
    /// the main interface over it.
    /// </summary>
    public static void MarkPresented()
    {
        lock (_sync)
            _isPresented = true;
        Log("A terminal screen is the root page; the next resume will restore the main interface");
    }

    /// <summary>
    /// Says whether a screen was presented and nothing dismissed it, clearing the
    /// record so the restoration happens only once.
    /// </summary>
    public static bool ConsumeIfPresented()
    {
        bool presented;
        lock (_sync)
        {
            presented = _isPresented;
            _isPresented = false;
        }
        if (presented)
            Log("Restoring the main interface over the terminal screen");
        return presented;
    }

    /// <summary>
    /// Drops the record after a dismissal that is already in hand, so the next
    /// resume does not navigate over a screen the user has left behind.
    /// </summary>
    public static void Clear()
    {
        bool presented;
        lock (_sync)
        {
            presented = _isPresented;
            _isPresented = false;
        }
        if (presented)
            Log("Terminal screen dismissed by hand; nothing left to restore");
    }

    private static void Log(string message)
    {
        try
        {
            IPlatformApplication.Current?.Services?.GetService<ILoggerFactory>()?
                .CreateLogger(nameof(TerminalRootPageState))?
                .LogInformation("{Message}", message);
        }
        catch
        {
            // Diagnostics only, whatever happens here must not reach the caller.
        }
    }
}
