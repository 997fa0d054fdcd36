/*
 * Declares Task-returning send operations. SendVerifyCommand takes public-key and nonce arrays
 * plus the channel to verify. Remote and control commands take prebuilt request objects from
 * Device.Exchange.
 */
using Valvavan.SDK.Communication.Device.Exchange;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication
{
    public interface IRemoteCommands
    {
        Task SendVerifyCommand(byte[] pubKeyH, byte[] nonceH, byte verifyChannelNo);
        Task SendRemoteCommand(Device.Exchange.EncryptedRequest encryptedRequest);
        Task SendControlRemoteCommand(Device.Exchange.ControlRequest encryptedRequest);
        Task SendGetRootKeyCommand();
        Task SendResetChannel(byte verifyNo);
        Task SendGetCurveFormat();
    }
}
