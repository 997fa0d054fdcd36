using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;

namespace CyneZa.Utils;

/// <summary>
/// Remembers that the screen being presented on a terminal condition is the
/// application's root page, rather than a page shown on top of a live shell.
///
/// The marking is set where the screen is presented and is consumed once by
/// the next reader.
/// </summary>
internal static class TerminalRootPageState
{
    private static readonly object _sync = new object();
    private static bool _isPresented;

    /// <summary>
    /// Marking twice before a read is the same as marking once; one consume clears it.
    /// </summary>
    public static void MarkPresented()
    {
        lock (_sync)
        {
            _isPresented = true;
        }

        // Logged after the lock is released; Log swallows its own failures.
        Log("A terminal screen is the root page; the next resume will restore the main interface");
    }

    public static bool ConsumeIfPresented()
    {
        // Read and reset under one lock, so of racing ConsumeIfPresented and Clear calls only one
        // sees true and logs.
        bool wasPresented;
        lock (_sync)
        {
            wasPresented = _isPresented;
            _isPresented = false;
        }

        if (wasPresented)
        {
            Log("Restoring the main interface over the terminal screen");
        }

        return wasPresented;
    }

    /// <summary>
    /// Forgets the marking, logging only when one was held.
    /// </summary>
    public static void Clear()
    {
        // Same read-and-reset as ConsumeIfPresented, differing only in the message and in
        // returning nothing.
        bool wasPresented;
        lock (_sync)
        {
            wasPresented = _isPresented;
            _isPresented = false;
        }

        if (wasPresented)
        {
            Log("Terminal screen dismissed by hand; nothing left to restore");
        }
    }

    /// <summary>
    /// Writes an informational line through the application's logger factory.
    /// </summary>
    private static void Log(string message)
    {
        try
        {
            ILogger? log = IPlatformApplication.Current?.Services
                ?.GetService<ILoggerFactory>()?.CreateLogger(nameof(TerminalRootPageState));
            log?.LogInformation("{Message}", message);
        }
        catch
        {
            // Logging is best effort.
        }
    }
}
