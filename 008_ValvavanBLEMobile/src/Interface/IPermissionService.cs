namespace Valvavan.BLE.Mobile.Interface
{
    /// <summary>
    /// Use the check where no dialog may appear; request only when prompting the user is
    /// acceptable.
    /// </summary>
    public interface IPermissionService
    {
        /// <summary>
        /// Запрашивает Bluetooth runtime-разрешения, если их ещё нет.
        /// Возвращает true, если все нужные разрешения выданы.
        /// </summary>
        Task<bool> RequestBluetoothPermissionAsync();

        /// <summary>
        /// Проверяет, выданы ли все нужные разрешения, без показа диалога.
        /// </summary>
        Task<bool> IsBluetoothPermissionGrantedAsync();
    }
}
