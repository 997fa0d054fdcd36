/*
 * Unlocks a workstation with stored VSC credentials over a SignalR-backed messenger. Run reads the
 * PIN for the credential id, then sends an unlock request carrying a request id created for this
 * instance. It returns the Success flag of the first unlock result that carries the same id,
 * waiting at most 15 s.
 */
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.Logon;
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using Valvavan.SDK.Communication.Utils;

namespace CyneZa.Procedures
{
    class PassworlessPcLogonUsingCloudServerProc
    {
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        readonly IVscWsCredentialsService _vscAuthCredentialsService;
        readonly ServerMessenger _serverMessenger;
        readonly string _serverConnectionId;
        readonly string _unlockRequestId;

        public PassworlessPcLogonUsingCloudServerProc(IVscWsCredentialsService vscAuthCredentialsService, SignalRClientConnection signalRClientConnection)
        {
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = new ServerMessenger(signalRClientConnection);
            _serverConnectionId = signalRClientConnection.GetConnectionId();
            // A new GUID for each instance; unlock results carrying any other id are ignored.
            _unlockRequestId = Guid.NewGuid().ToString();
        }

        public async Task<bool> Run(VscWsCredentialsModel vscAuthCredentialsModel, string workstationConnectionId, string mobileDeviceId, string routingId = null)
        {
            try
            {
                // Attached before the PIN lookup and the send, and detached in finally even if
                // either of them throws.
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                string vscAuthPin = await _vscAuthCredentialsService.GetPinAsync(vscAuthCredentialsModel.Id);

                // A null routingId is sent as an empty string. The offline-password-update flag
                // comes from the stored credentials model.
                await _serverMessenger.SendMessage(workstationConnectionId,
                                    new UnlockWithVscSharedMessage(_serverConnectionId,
                                                                        mobileDeviceId,
                                                                        _unlockRequestId,
                                                                        routingId ?? string.Empty,
                                                                        vscAuthPin,
                                                                        vscAuthCredentialsModel.UserName,
                                                                        vscAuthCredentialsModel.Domain,
                                                                        vscAuthCredentialsModel.IsOfflinePasswordUpdateNecessary),
                                    typeof(UnlockWithVscSharedMessage));

                // Waits at most 15000 ms (15 s). The value returned is the workstation's Success
                // flag, not merely the fact that a reply arrived.
                return await _tcs.Task.TimeoutAfter(15000);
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
                if (msg is UnlockResultSharedMessage unlockResultMessage && unlockResultMessage.UnlockRequestId == _unlockRequestId)
                {
                    // Once the first matching result has completed the task, TrySetResult ignores
                    // any later one.
                    _tcs.TrySetResult(unlockResultMessage.Success);
                }
            }
        }
    }
}
