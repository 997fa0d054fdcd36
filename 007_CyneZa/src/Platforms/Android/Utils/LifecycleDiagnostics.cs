using Android.App;
using Android.Content;
using CyneZa.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using System;
using System.Threading;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace CyneZa.Platforms.Android.Utils
{
    /// <summary>
    /// Diagnostics for the activity lifecycle.
    ///
    /// Activity construction, the intents that reach activities and foreground changes are all
    /// logged under one tag so that filtering by <see cref="Category"/> shows a complete timeline.
    /// </summary>
    internal static class LifecycleDiagnostics
    {
        internal const string Category = "ValvavanLifecycle";

        private static int _activityCounter;

        /// <summary>Returns a process-wide unique, increasing id for a newly constructed activity.</summary>
        public static int NextActivityId() => Interlocked.Increment(ref _activityCounter);

        public static int ActivityCount => Volatile.Read(ref _activityCounter);

        public static void Log(string message)
        {
            try
            {
                var logService = IPlatformApplication.Current?.Services
                    ?.GetService(typeof(Microsoft.Extensions.Logging.ILoggerFactory))
                    as Microsoft.Extensions.Logging.ILoggerFactory;
                ILogger logger = logService?.CreateLogger(Category);
                if (logger != null)
                {
                    logger.LogInformation("{Message}", message);
                    return;
                }
            }
            catch
            {
                // Diagnostics must never break the caller, use plain logcat below.
            }

            // Fallback when the host or its logger factory isn't ready yet, or lookup threw.
            global::Android.Util.Log.Info(Category, message);
        }

        /// <summary>
        /// Unwraps a <see cref="Context"/> down to the <see cref="Activity"/> behind its wrappers,
        /// so the lifecycle of the Activity actually backing it can be checked.
        /// </summary>
        public static Activity FindActivity(Context context)
        {
            while (context != null)
            {
                if (context is Activity activity)
                {
                    return activity;
                }

                if (context is ContextWrapper wrapper)
                {
                    // Follows BaseContext through the wrapper chain, e.g. a themed wrapper around
                    // an Activity.
                    context = wrapper.BaseContext;
                }
                else
                {
                    // A non-wrapper, non-Activity context, such as the application's base, has no
                    // Activity.
                    return null;
                }
            }

            return null;
        }

        public static string Describe(Activity activity)
        {
            if (activity == null)
            {
                return "none";
            }

            string type = activity is MainActivity main ? $"MainActivity#{main.InstanceId}" : activity.GetType().Name;
            try
            {
                // Reading the state can throw for a native object that is already released, so it
                // is guarded.
                return $"{type}(destroyed={activity.IsDestroyed}, finishing={activity.IsFinishing})";
            }
            catch (Exception ex)
            {
                return $"{type}(state unreadable: {ex.GetType().Name})";
            }
        }
    }
}
