using Valvavan.SDK.Communication.Device.Exchange;
using System;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Interfaces
{
    /// <summary>
    /// One link to a device (BLE or other transport) that carries requests and replies.
    /// </summary>
    public interface IConnectionController
    {
        string Id { get; }
        ConnectionState State { get; }

        event EventHandler DeviceIsBusy;
        event EventHandler<MessageBuffer> ResponseReceived;
        event EventHandler ConnectionStateChanged;

        /// <summary>
        /// True when the device on this link runs its bootloader.
        /// </summary>
        bool IsBoot();

        Task SendRequestAsync(EncryptedRequest request);
        Task SendRequestAsync(ControlRequest request);
    }
}
