/*
 * Runs a non-exported, unbound Android service that keeps an ongoing, low-importance notification
 * in the foreground. Each start intent chooses what happens by its action. STOP removes the
 * notification and stops the service, and DISCONNECT asks the app's BluetoothService to disconnect
 * all devices in the background. Any other intent, including the null one a sticky restart
 * delivers, enters the foreground. The notification's Disconnect button sends a DISCONNECT intent
 * back here through a PendingIntent. The channel is created in OnCreate, so it exists before
 * OnStartCommand posts the notification.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Valvavan.BLE.Mobile;
using CyneZa.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using System.Threading.Tasks;

namespace CyneZa.Platforms.Android.Services
{
    [Service(Exported = false, Name = "com.valvavan.hideezmobilekey.BluetoothForegroundService")]
    public class BluetoothForegroundService : Service
    {
        public const string START_FOREGROUND_ACTION = "com.valvavan.hideezmobilekey.START_FOREGROUND";
        public const string STOP_FOREGROUND_ACTION = "com.valvavan.hideezmobilekey.STOP_FOREGROUND";
        public const string DISCONNECT_ACTION = "com.valvavan.hideezmobilekey.DISCONNECT";
        /// <summary>
        /// Every StartForeground call uses this id, so entering the foreground again replaces the
        /// same notification instead of adding another.
        /// </summary>
        const int NOTIFICATION_ID = 1001;
        /// <summary>
        /// Together with UpdateCurrent, this fixed request code makes repeated notification builds
        /// reuse and update one PendingIntent.
        /// </summary>
        const int DISCONNECT_REQUEST_CODE = 2001;
        const string CHANNEL_ID = "bluetooth_service_channel";
        const string CHANNEL_NAME = "Workstation proximity";

        /// <summary>
        /// Binding is not supported; returning null gives binding clients no interface.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            CreateNotificationChannel();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // The intent is null when the system restarts a sticky service, so the
            // null-conditional yields no action and the call falls through to EnterForeground.
            if (intent?.Action == STOP_FOREGROUND_ACTION)
            {
                StopForeground(StopForegroundFlags.Remove);
                StopSelf();
                return StartCommandResult.NotSticky;
            }

            if (intent?.Action == DISCONNECT_ACTION)
            {
                DisconnectAll();
                // Disconnect leaves the foreground state and the notification as they are.
                return StartCommandResult.NotSticky;
            }

            EnterForeground();
            // Sticky lets the system recreate the service after it is killed; that restart brings
            // a null intent, which re-enters the foreground above.
            return StartCommandResult.Sticky;
        }

        void EnterForeground()
        {
            var notification = CreateNotification();

            // From API 29 the connected-device foreground type is passed; older versions use the
            // overload without a type.
            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                StartForeground(NOTIFICATION_ID, notification, global::Android.Content.PM.ForegroundService.TypeConnectedDevice);
            }
            else
            {
                StartForeground(NOTIFICATION_ID, notification);
            }
        }

        void DisconnectAll()
        {
            BluetoothService bluetoothService = ResolveBluetoothService();
            if (bluetoothService == null)
            {
                global::Android.Util.Log.Warn(nameof(CyneZa), "Disconnect from notification could not resolve the Bluetooth service");
                return;
            }

            // The disconnect runs on the thread pool and is not awaited, so OnStartCommand returns
            // at once; failures are only logged.
            _ = Task.Run(async () =>
            {
                try
                {
                    await bluetoothService.DisconnectAllAsync();
                }
                catch (System.Exception ex)
                {
                    global::Android.Util.Log.Error(nameof(CyneZa), $"Disconnect from notification failed: {ex}");
                }
            });
        }

        void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26; on older versions none is created, and
            // the channel id passed to the builder has no effect.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
            {
                //low importance, ongoing notification, no sound
                var channel = new NotificationChannel(CHANNEL_ID, CHANNEL_NAME, NotificationImportance.Low);
                var manager = GetSystemService(Context.NotificationService) as NotificationManager;
                manager?.CreateNotificationChannel(channel);
            }
        }

        global::Android.App.Notification CreateNotification()
        {
            // Icon 0 gives the Disconnect action no icon, only its localized title.
            return new NotificationCompat.Builder(this, CHANNEL_ID)
                .SetContentTitle(LocalizedResources.Instance["AndroidForegroundServiceNotification.Title"])
                .SetContentText(LocalizedResources.Instance["AndroidForegroundServiceNotification.Text"])
                .SetSmallIcon(Resource.Drawable.indicator_a_authenticator)
                .SetPriority(NotificationCompat.PriorityLow)
                .SetCategory(NotificationCompat.CategoryService)
                .SetOngoing(true)
                .SetShowWhen(false)
                .AddAction(new NotificationCompat.Action(
                    0,
                    LocalizedResources.Instance["Button.Disconnect"],
                    CreateDisconnectIntent()))
                .Build();
        }

        PendingIntent CreateDisconnectIntent()
        {
            var intent = new Intent(this, typeof(BluetoothForegroundService));
            intent.SetAction(DISCONNECT_ACTION);

            var flags = global::Android.App.PendingIntentFlags.UpdateCurrent;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= (int)global::Android.OS.BuildVersionCodes.S)
            {
                // Android 12+ requires the mutability of a pending intent to be stated
                flags |= global::Android.App.PendingIntentFlags.Immutable;
            }

            // The PendingIntent starts this service with DISCONNECT_ACTION, so a tap on the button
            // is handled in OnStartCommand.
            return PendingIntent.GetService(this, DISCONNECT_REQUEST_CODE, intent, flags);
        }

        /// <summary>
        /// Returns null when the service is not registered, and also when
        /// IPlatformApplication.Current is null, because the resulting exception is caught.
        /// </summary>
        static BluetoothService ResolveBluetoothService()
        {
            try
            {
                return IPlatformApplication.Current
                    .Services
                    .GetService<BluetoothService>();
            }
            catch
            {
                return null;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Remove the notification together with the service.
            StopForeground(StopForegroundFlags.Remove);
            StopSelf();
        }
    }
}
