/*
 * Contract for asynchronously handling one BleCommand.
 */
using System.Threading.Tasks;

namespace Valvavan.BLE.Common
{
    public interface IBleCommandProcessor
    {
        Task ProcessCommandAsync(BleCommand command);
    }
}
