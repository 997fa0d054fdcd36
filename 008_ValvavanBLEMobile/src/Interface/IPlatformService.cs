namespace Valvavan.BLE.Mobile.Interface
{
    /// <summary>
    /// Callers pair each StartForegroundServiceAsync with a StopForegroundServiceAsync.
    /// </summary>
    public interface IPlatformService
    {
        /// <summary>
        /// Запускает ForegroundService.
        /// </summary>
        Task StartForegroundServiceAsync();

        /// <summary>
        /// Останавливает ForegroundService.
        /// </summary>
        Task StopForegroundServiceAsync();
    }
}
