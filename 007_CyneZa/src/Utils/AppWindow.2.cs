using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CyneZa.Utils
{
    /// <summary>
    /// Gives a place to reach the app's single window.
    /// </summary>
    internal static class AppWindow
    {
        /// <summary>The application's window, if one exists yet. <b>May be null.</b></summary>
        public static Window Current =>
            Application.Current?.Windows is { Count: > 0 } windows ? windows[0] : null;

        /// <summary>
        /// The page the window is showing. <b>May be null</b>: before the window has a root there
        /// is no page at all, and pages are resolved lazily, so this can also be null just before
        /// the first one appears.
        /// </summary>
        public static Page RootPage => Current?.Page;

        /// <summary>The screen the user is looking at. <b>May be null.</b></summary>
        public static Page CurrentPage => RootPage?.Navigation?.NavigationStack?.LastOrDefault();

        public static Page CurrentModalPage => RootPage?.Navigation?.ModalStack?.LastOrDefault();

        /// <summary>
        /// Convenience guard for navigation code that must not run without a window.
        /// Logs what it skipped and why, so a startup failure stays diagnosable.
        /// </summary>
        public static bool TryGet(out Window window,
            [CallerMemberName] string caller = null)
        {
            window = Current;
            if (window is not null)
                return true;

            Log($"No window exists, '{caller}' was skipped");
            return false;
        }

        private static void Log(string message)
        {
            try
            {
                var logger = IPlatformApplication.Current?.Services
                    ?.GetService<Microsoft.Extensions.Logging.ILoggerFactory>()
                    ?.CreateLogger(nameof(AppWindow));
                logger?.LogWarning("{Message}", message);
            }
            catch
            {
            }
        }
    }
}
