/*
 * Implements IPlatformService with start and stop foreground-service methods that both finish at
 * once and do nothing else.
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
