/*
 * Contract for handling a received command; the connection is passed in so replies can be sent.
 */
using Valvavan.BLE.Common.Commands;
using System.Threading.Tasks;

namespace Valvavan.BLE.Common
{
    /// <summary>
    /// Processes commands
    /// </summary>
    public interface IBleCommandProcessor
    {
        Task ProcessCommandAsync(IBleConnection device, BleIncomingCommand command);
    }
}
