using Valvavan.SDK.Communication.Device.Exchange;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Interfaces
{
    /// <summary>
    /// The device commands that set up a channel's encryption.
    /// </summary>
    public interface IDeviceCommands
    {
        Task ResetEncryption(byte channelNo);
        Task<DeviceCommandReplyResult> GetCurveFormat();
        Task<DeviceCommandReplyResult> VerifyEncryption(byte[] pubKeyH, byte[] nonceH, byte verifyChannelNo);
        Task<DeviceCommandReplyResult> GetRootKey();
    }
}
