/*
 * Checks and requests the Bluetooth permission, each reporting the outcome as a boolean.
 */
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile.Interface

{
    public interface IPermissionService
    {
        Task<bool> RequestBluetoothPermissionAsync();
        Task<bool> IsBluetoothPermissionGrantedAsync();
    }
}
