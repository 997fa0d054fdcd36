/*
 * On Android, starts the platform foreground service while at least one workstation link is
 * connected, and stops it when none is. A device disconnect triggers RefreshAsync, and other
 * callers invoke it directly. On other platforms the constructor skips the subscription and
 * RefreshAsync returns at once.
 */
using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.Ble
{
    // Keeps the foreground service in step with the workstation links that are held.
    public sealed class LinkNotificationCoordinator : ILinkNotificationCoordinator
    {
        private readonly BluetoothService _bluetoothService;
        private readonly IPlatformService _platformService;
        private readonly ILogger<LinkNotificationCoordinator> _log;

        public LinkNotificationCoordinator(
            BluetoothService bluetoothService,
            IPlatformService platformService,
            ILogger<LinkNotificationCoordinator> log)
        {
            _bluetoothService = bluetoothService;
            _platformService = platformService;
            _log = log;

            if (OperatingSystem.IsAndroid())
                _bluetoothService.DeviceDisconnected += OnDeviceDisconnected;
        }

        /// <summary>
        /// The returned task is not awaited. RefreshAsync catches its own exceptions, so the
        /// handler returns without waiting.
        /// </summary>
        private void OnDeviceDisconnected(object sender, Guid workstationId) => RefreshAsync();

        public async Task RefreshAsync()
        {
            if (!OperatingSystem.IsAndroid())
                return;

            try
            {
                // Only entries whose IsConnected is true are counted, so a device that is listed
                // but dropped does not keep the service running.
                int connected = _bluetoothService.GetConnectedDevices().Count(c => c.IsConnected);
                if (connected == 0)
                {
                    _log.LogInformation("No workstation links held, stopping the foreground service");
                    await _platformService.StopForegroundServiceAsync();
                    return;
                }

                await _platformService.StartForegroundServiceAsync();
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Could not refresh the link notification; the links are unaffected");
            }
        }
    }
}
