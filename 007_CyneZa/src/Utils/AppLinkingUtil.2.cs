using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;

namespace CyneZa.Utils
{
    /// <summary>
    /// Carries deep links from the page that receives them to the one that consumes them.
    /// </summary>
    internal static class AppLinkingUtil
    {
        /// <summary>
        /// How long a link stays valid. A deep link is an integration intent, not state: one left
        /// over from an abandoned or failed attempt must not resurface as a request later.
        /// </summary>
        internal static readonly TimeSpan LinkLifetime = TimeSpan.FromMinutes(5);

        private static readonly object _sync = new object();
        private static string _data = string.Empty;
        private static DateTime _receivedUtc;

        public static event EventHandler<string> LinkRequested;

        public static void SetLinking(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                return;

            lock (_sync)
            {
                if (_data != string.Empty && _data != data)
                    Log($"Replacing a link that was never acted on: '{_data}'");

                _data = data;
                _receivedUtc = DateTime.UtcNow;
            }

            LinkRequested?.Invoke(null, data);
        }

        /// <summary>
        /// Returns true if there's a valid link waiting to be consumed.
        /// </summary>
        public static bool IsAppLinkRequested()
        {
            lock (_sync)
            {
                if (_data == string.Empty)
                    return false;

                TimeSpan age = DateTime.UtcNow - _receivedUtc;
                if (age <= LinkLifetime)
                    return true;

                Log($"Discarding a link that went stale after {age.TotalSeconds:F0}s: '{_data}'");
                ResetCore();
                return false;
            }
        }

        public static string GetLinkingData()
        {
            lock (_sync)
                return _data;
        }

        /// <summary>
        /// Clears the pending link.
        /// </summary>
        public static void Reset()
        {
            lock (_sync)
                ResetCore();
        }

        /// <summary>
        /// Callers must hold <see cref="_sync"/>.
        /// </summary>
        private static void ResetCore()
        {
            _data = string.Empty;
            _receivedUtc = default;
        }

        private static void Log(string message)
        {
            try
            {
                var logger = Microsoft.Maui.IPlatformApplication.Current?.Services
                    ?.GetService<Microsoft.Extensions.Logging.ILoggerFactory>()
                    ?.CreateLogger("AppLinkingUtil");
                logger?.LogInformation("{Message}", message);
            }
            catch
            {
            }
        }
    }
}
