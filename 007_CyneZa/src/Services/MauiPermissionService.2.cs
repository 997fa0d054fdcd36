/*
 * Checks and requests Bluetooth permission through the MAUI permissions API, running each platform
 * call on the main thread. A request takes a static semaphore, then returns true at once if
 * permission is already granted. It returns false if the status shows the OS dialog can't be
 * shown. Otherwise it opens a primer page and awaits the result reported through that page's args.
 */
using CommunityToolkit.Maui.Views;
using Valvavan.BLE.Mobile.Interface;
using CyneZa.Interfaces.Services;
using CyneZa.Pages;
using CyneZa.Services;
using Microsoft.Maui.ApplicationModel;
using Permissions = Microsoft.Maui.ApplicationModel.Permissions;

namespace CyneZa.Services
{
    public sealed class MauiPermissionService : IPermissionService
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Static, so one request runs at a time across every instance of the service, and later
        /// callers wait.
        /// </summary>
        private static readonly SemaphoreSlim _gate = new(1, 1);

        public MauiPermissionService(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async Task<bool> IsBluetoothPermissionGrantedAsync()
        {
            var status = await MainThread.InvokeOnMainThreadAsync(CheckBluetoothStatusAsync);
            return status == PermissionStatus.Granted;
        }

        private static Task<PermissionStatus> CheckBluetoothStatusAsync()
        {
            return Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.Bluetooth>();
        }

        public async Task<bool> RequestBluetoothPermissionAsync()
        {
            await _gate.WaitAsync();
            try
            {
                return await MainThread.InvokeOnMainThreadAsync(RequestBluetoothPermissionCoreAsync);
            }
            finally
            {
                // Releasing in finally keeps the gate usable when the request throws.
                _gate.Release();
            }
        }

        private async Task<bool> RequestBluetoothPermissionCoreAsync()
        {
            var status = await CheckBluetoothStatusAsync();
            if (status == PermissionStatus.Granted)
                return true;

            if (BluetoothPermissionPromptAvailability.IsOsBluetoothPermissionDialogUnavailable(status))
                return false;

            var args = new BluetoothPermissionPrimerArgs();

            await _navigationService.NavigateToPage<BluetoothPermissionPrimerPage>(args, true, true);
            // The answer arrives through the completion source in args, and this await keeps the
            // gate held until it is set.
            return await args.Completion.Task;
        }
    }
}
