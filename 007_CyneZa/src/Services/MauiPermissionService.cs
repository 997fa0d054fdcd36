using Valvavan.BLE.Mobile.Interface;
using CyneZa.Interfaces.Services;
using CyneZa.Pages;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Services
{
    // Bluetooth-permission flow: checks the OS state and, while the OS can still ask, shows
    // the BluetoothPermissionPrimerPage first and returns the user's answer from it.
    public sealed class MauiPermissionService : IPermissionService
    {
        private readonly INavigationService _navigationService;

        public MauiPermissionService(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async Task<bool> IsBluetoothPermissionGrantedAsync()
        {
            // Read-only check of the OS permission state; it does not take the gate.
            var isGranted = await MainThread.InvokeOnMainThreadAsync(CheckBluetoothStatusAsync) == PermissionStatus.Granted;
            
            return isGranted;
        }

        private static Task<PermissionStatus> CheckBluetoothStatusAsync() =>
#if IOS
            Permissions.CheckStatusAsync<Permissions.Bluetooth>();
#else
            // The phone's stand-in permission (stubs/Devices): not determined until the primer asks.
            StandIns.BluetoothPermissionStandIn.CheckStatusAsync();
#endif

        public async Task<bool> RequestBluetoothPermissionAsync()
        {
            // Hold the lock across the whole decide-and-prompt span, not just for re-entrancy.
            await _gate.WaitAsync();
            try
            {
                return await MainThread.InvokeOnMainThreadAsync(RequestBluetoothPermissionCoreAsync);
            }
            finally
            {
                _gate.Release();
            }
        }

        private async Task<bool> RequestBluetoothPermissionCoreAsync()
        {
            var status = await CheckBluetoothStatusAsync();

            // An already-granted permission returns without navigating anywhere.
            if (status == PermissionStatus.Granted)
                return true;

            // Re-asking where the OS no longer shows its dialog would only hit the same answer.
            if (BluetoothPermissionPromptAvailability.IsOsBluetoothPermissionDialogUnavailable(status))
                return false;

            // Go through the app's own explanation screen rather than firing the OS dialog cold;
            // the answer comes from the completion source the page resolves when the user leaves it.
            var args = new BluetoothPermissionPrimerArgs();
            await _navigationService.NavigateToPage<BluetoothPermissionPrimerPage>(args, true, true);
            // Until the page completes the source, the gate stays taken and any later request
            // waits.
            return await args.Completion.Task;
        }

        // Serializes the whole decide-and-prompt flow (check status -> navigate to the primer ->
        // await the user's answer), so two callers never stack overlapping prompts; a concurrent
        // caller simply waits its turn.
        private static readonly SemaphoreSlim _gate = new(1, 1);
    }
}
