using Valvavan.BLE.Common.Commands;

namespace Valvavan.BLE.Common
{
    /// <summary>
    /// Interface for BLE device connection operations
    /// </summary>
    public interface IBleConnection
    {
        /// <summary>
        /// Unique identifier of the BLE device
        /// </summary>
        string DeviceId { get; }

        /// <summary>
        /// Sends a response to the BLE device
        /// </summary>
        /// <param name="response">Response to send</param>
        Task SendResponseAsync(BleIncomingCommandResponse response);
    }
}
