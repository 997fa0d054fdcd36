/*
 * Implements the platform service with foreground-service start and stop methods that both
 * complete immediately without doing anything.
 */
using Valvavan.BLE.Mobile.Interface;

namespace CyneZa.Services
{
    public class MauiPlatformService : IPlatformService
    {
        public async Task StartForegroundServiceAsync()
        {
            await Task.CompletedTask;
        }

        public async Task StopForegroundServiceAsync()
        {
            await Task.CompletedTask;
        }
    }
}
