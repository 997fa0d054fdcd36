/*
 * On Android, starts or stops a foreground service so that it matches whether any workstation link
 * is held; on other platforms nothing is subscribed and RefreshAsync returns at once. Each
 * disconnect triggers RefreshAsync without awaiting it, and callers can also call RefreshAsync
 * themselves. RefreshAsync checks the connected devices and either stops or starts the service,
 * and it logs any failure as a warning without rethrowing it.
 */
using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;

namespace CyneZa.Modules.Ble
{
    /// <summary>
    /// Shows a foreground (persistent) notification on Android while one or more workstation BLE links are held,
    /// stopping it again as the last link goes.
    /// </summary>
    public sealed class LinkNotificationCoordinator : ILinkNotificationCoordinator
    {
        private readonly BluetoothService _bluetoothService;
        private readonly IPlatformService _platformService;
        private readonly ILogger<LinkNotificationCoordinator> _log;

        public LinkNotificationCoordinator(BluetoothService bluetoothService, 
            IPlatformService platformService, ILogger<LinkNotificationCoordinator> log)
        {
            _bluetoothService = bluetoothService;
            _platformService = platformService;
            _log = log;

            // Only Android has a foreground notification to manage.
            if (OperatingSystem.IsAndroid())
                _bluetoothService.DeviceDisconnected += OnDeviceDisconnected;
        }

        /// <summary>
        /// The task is discarded safely because RefreshAsync catches its own exceptions, so a
        /// failure is logged and not left unobserved.
        /// </summary>
        private void OnDeviceDisconnected(object? sender, Guid workstationId) =>
            // Fire and forget.
            _ = RefreshAsync();

        public async Task RefreshAsync()
        {
            if (!OperatingSystem.IsAndroid())
                return;

            try
            {
                // A device that is still listed but whose IsConnected is false does not count as a
                // held link.
                bool hasLinks = _bluetoothService.GetConnectedDevices().Any(c => c.IsConnected);
                if (!hasLinks)
                {
                    _log.LogInformation("No workstation links held, stopping the foreground service");
                    await _platformService.StopForegroundServiceAsync();
                    return;
                }

                // This is called on every refresh that finds a link, not only when the count goes
                // from none to some.
                await _platformService.StartForegroundServiceAsync();
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Could not refresh the link notification; the links are unaffected");
            }
        }
    }
}
