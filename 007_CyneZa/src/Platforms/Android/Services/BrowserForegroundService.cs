/*
 * Sends the app's task to the background on Android, so that the app beneath it, such as the
 * browser, returns to the foreground.
 */
using Android.Runtime;
using CyneZa.Interfaces.NFC;
using CyneZa.Interfaces.Services;
using Java.Lang;
using Java.Util.Concurrent;
using Microsoft.Extensions.Logging;

namespace CyneZa.Platforms.Android.Services
{
    public class BrowserForegroundService: IBrowserForegroundService
    {
        private readonly ILogger<BrowserForegroundService> _log;
        public BrowserForegroundService(ILogger<BrowserForegroundService> log)
        {
            _log = log;
        }

        public bool CanReturnToBrowser
        {
            // Always available on Android.
            get
            {
                return true;
            }
        }

        public bool TryReturnToBrowser()
        {
            global::Android.App.Activity activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            // A missing, finishing or destroyed activity is rejected before MoveTaskToBack is
            // called, and false is returned.
            if (activity == null || activity.IsFinishing || activity.IsDestroyed)
            {
                _log.LogInformation("Cannot hand the foreground back: no usable Activity");
                return false;
            }

            // Passing true lets the move work even when this activity is not the root of its task.
            // The result is passed straight back to the caller.
            bool moved = activity.MoveTaskToBack(true);
            _log.LogInformation($"Handing the foreground back to the browser: moveTaskToBack returned {moved}");
            return moved;
        }
    }
}
