namespace CyneZa.Services
{
    /// <summary>
    /// Determines whether the OS permission dialog should be shown rather than opening app settings.
    /// </summary>
    internal static class BluetoothPermissionPromptAvailability
    {
        private static readonly string _requestedKey = "valvavan.bluetooth_os_prompt_shown";

        public static bool IsOsBluetoothPermissionDialogUnavailable(PermissionStatus status)
        {
            if (status == PermissionStatus.Granted)
                return false;

            return status switch
            {
                PermissionStatus.Denied => true,
                PermissionStatus.Restricted => true,
                PermissionStatus.Disabled => true,
                _ => false
            };
        }

        /// <summary>
        /// Call after each OS Bluetooth permission request attempt (platform implementations).
        /// </summary>
        public static void MarkOsPromptAttemptFinished()
        {
        }
    }
}
