using System;
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace CyneZa.Services
{
    /// <summary>
    /// A Bluetooth permission that requests the set appropriate to the Android version:
    /// BLUETOOTH_SCAN and BLUETOOTH_CONNECT on API 31 and later.
    ///
    /// On Android 6-11 Bluetooth Low Energy scanning is allowed under ACCESS_FINE_LOCATION only,
    /// so we keep that permission there.
    /// </summary>
    public sealed class ValvavanBluetoothPermission : BasePlatformPermission
    {
#if ANDROID
        /// <summary>
        /// Evaluated on every read, so the set always follows the running OS version.
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => GetRequiredPermissions();

        public static (string androidPermission, bool isRuntime)[] GetRequiredPermissions()
        {
            // API 31 is Android 12, where scanning and connecting need their own runtime
            // permissions.
            if (OperatingSystem.IsAndroidVersionAtLeast(31))
            {
                return new[]
                {
                    (global::Android.Manifest.Permission.BluetoothScan, true),
                    (global::Android.Manifest.Permission.BluetoothConnect, true)
                };
            }

            return new[]
            {
                (global::Android.Manifest.Permission.AccessFineLocation, true)
            };
        }
#endif
    }
}
