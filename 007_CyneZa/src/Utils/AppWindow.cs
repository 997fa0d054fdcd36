using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace CyneZa.Utils;

/// <summary>
/// The current <see cref="Window"/>. Use instead of the obsolete singleton Application.Current.MainPage
/// </summary>
internal static class AppWindow
{
    /// <summary> Use this property carefully, if the returned window is null the operation should not run. 
    /// To avoid explicit Window prefetching use <see cref="TryGet(out Window, string)"/> instead
    /// </summary>
    public static Window? Current => Application.Current?.Windows is { Count: > 0 } windows ? windows[0] : null;

    /// <summary>
    /// Only the first window is used, and every one of these is null until a window with a page
    /// exists.
    /// </summary>
    public static Page? RootPage => Current?.Page;
    /// <summary>
    /// Last page on the root page's navigation stack. Modal pages are on a separate stack and are
    /// excluded here.
    /// </summary>
    public static Page? CurrentPage => RootPage?.Navigation?.NavigationStack?.LastOrDefault();
    public static Page? CurrentModalPage => RootPage?.Navigation?.ModalStack?.LastOrDefault();

    /// <summary>
    /// Controls the situation of the semi-started application when the popup can inevitably appear too early. 
    /// If the current window doesn't exist yet - there are 2 ways:
    /// 1. skip popup and retriy it later.
    /// 2. Add window to Application.Current.Windows (won't work in case the application was started in background)
    /// </summary>
    public static bool TryGet(out Window? window, [System.Runtime.CompilerServices.CallerMemberName] string caller = null!)
    {
        // The caller parameter defaults to the calling member's name and appears only in the skip
        // log.
        window = Current;
        if (window is not null)
            return true;

        Log($"No window exists, '{caller}' was skipped");
        return false;
    }

    private static void Log(string message)
    {
        // Runs on UI paths that may execute before services are built. Any failure to resolve a
        // logger is swallowed.
        try
        {
            var logger = IPlatformApplication.Current?.Services?
                .GetService<ILoggerFactory>()?
                .CreateLogger(nameof(AppWindow));
            logger?.LogWarning("{Message}", message);
        }
        catch
        {
            // ignore logger resolution failure - never block the UI path.
        }
    }
}
