using Communication.Security;
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using Valvavan.SDK.Communication.Utils;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;

namespace CyneZa.Procedures
{
    /// <summary>
    /// UpdateOfflineAuthDataUsingHesProc over the cloud server: the messages go through the
    /// SignalR connection to the workstation's connection id.
    /// </summary>
    class UpdateOfflineAuthDataUsingCloudServerProc
    {
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        readonly IVscWsCredentialsService _vscAuthCredentialsService;
        readonly ServerMessenger _serverMessenger;
        readonly string _serverConnectionId;
        readonly string _updateRequestId;

        public UpdateOfflineAuthDataUsingCloudServerProc(IVscWsCredentialsService vscAuthCredentialsService, SignalRClientConnection signalRClientConnection)
        {
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = new ServerMessenger(signalRClientConnection);
            _serverConnectionId = signalRClientConnection.GetConnectionId();
            _updateRequestId = Guid.NewGuid().ToString();
        }

        public async Task<bool> Run(VscWsCredentialsModel vscAuthCredentialsModel, string workstationConnectionId, string mobileDeviceId)
        {
            try
            {
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                string vscAuthPin = await _vscAuthCredentialsService.GetPinAsync(vscAuthCredentialsModel.Id);

                byte[] hotpSecret = Hotp.GenerateSecret(20);
                byte maxCounts = 50;
                byte codeLength = 6;

                await _serverMessenger.SendMessage(workstationConnectionId,
                                    new UpdateOfflineAuthDataSharedMessage(_serverConnectionId, _updateRequestId, mobileDeviceId,
                                                                           vscAuthCredentialsModel.OfflineId, hotpSecret, codeLength, maxCounts,
                                                                           vscAuthPin, vscAuthCredentialsModel.UserName, vscAuthCredentialsModel.Domain),
                                    typeof(UpdateOfflineAuthDataSharedMessage));

                bool res = await _tcs.Task.TimeoutAfter(15000);
                if (res)
                {
                    await _vscAuthCredentialsService.UpdateHotpSecret(vscAuthCredentialsModel, hotpSecret, codeLength, maxCounts);
                }
                return res;
            }
            finally
            {
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived;
            }
        }

        void ServerMessenger_MessageReceived(object sender, object e)
        {
            if (e is ISharedMessage msg)
            {
                if (msg is UpdateOfflineAuthDataReplySharedMessage authDataReply && authDataReply.UpdateRequestId == _updateRequestId)
                {
                    _tcs.TrySetResult(authDataReply.Success);
                }
            }
        }
    }
}
