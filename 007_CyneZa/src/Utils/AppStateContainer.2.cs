/*
 * Keeps one process-wide sleep flag and raises IsOnSleepChanged, with the current Application as
 * sender, only when an assignment actually changes the value.
 */
using Microsoft.Maui.Controls;

namespace CyneZa.Utils
{
    internal static class AppStateContainer
    {
        private static bool _isOnSleep;

        public static bool IsOnSleep
        {
            get => _isOnSleep;

            set
            {
                if (_isOnSleep != value)
                {
                    _isOnSleep = value;
                    IsOnSleepChanged?.Invoke(Application.Current, _isOnSleep);
                }
            }
        }

        public static event System.EventHandler<bool> IsOnSleepChanged;
    }
}
