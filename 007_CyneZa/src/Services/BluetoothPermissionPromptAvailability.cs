/*
 * Decides from a MAUI permission status whether the operating system's Bluetooth permission dialog
 * can no longer be shown: Denied, Restricted and Disabled count as unavailable, and every other
 * status does not.
 */
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Services;

internal static class BluetoothPermissionPromptAvailability
{
    private static readonly string _requestedKey = Defines.BLUETOOTH_OS_PROMPT_SHOWN;

    public static bool IsOsBluetoothPermissionDialogUnavailable(PermissionStatus status) =>
        status != PermissionStatus.Granted &&
        (status is PermissionStatus.Denied or PermissionStatus.Restricted or PermissionStatus.Disabled);

    public static void MarkOsPromptAttemptFinished()
    {
    }
}
