/*
 * Unlocks a workstation with stored VSC credentials through the Hes messenger. Run reads the PIN
 * and sends an unlock request addressed by workstation id, with swVaultId as the sender and a
 * request id created for this instance. It returns the Success flag of the first matching unlock
 * result that arrives within 15 s.
 */
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.Logon;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using Valvavan.SDK.Communication.Utils;

namespace CyneZa.Procedures
{
    class PassworlessPcLogonUsingHesProc
    {
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        readonly IHesMessenger _serverMessenger;
        readonly string _workstationId;
        readonly IVscWsCredentialsService _vscAuthCredentialsService;
        readonly string _unlockRequestId;

        public PassworlessPcLogonUsingHesProc(string workstationId, IVscWsCredentialsService vscAuthCredentialsService, IHesMessenger serverMessenger)
        {
            _workstationId = workstationId;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = serverMessenger;
            // Both the request type and the expected reply type are registered with the messenger
            // before anything is sent.
            _serverMessenger.AddTypeToWhitelist(typeof(UnlockWithVscSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(UnlockResultSharedMessage));
            _unlockRequestId = Guid.NewGuid().ToString();
        }

        public async Task<bool> Run(VscWsCredentialsModel vscAuthCredentialsModel, string swVaultId, string mobileDeviceId)
        {
            try
            {
                // Attached before the PIN lookup and detached in finally on every path.
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                string vscAuthPin = await _vscAuthCredentialsService.GetPinAsync(vscAuthCredentialsModel.Id);

                // On this path the routing id is always empty and the offline-password-update flag
                // is always false.
                await _serverMessenger.SendMessage(_workstationId, 
                                    new UnlockWithVscSharedMessage(swVaultId,
                                                                        mobileDeviceId,
                                                                        _unlockRequestId,
                                                                        string.Empty,
                                                                        vscAuthPin,
                                                                        vscAuthCredentialsModel.UserName,
                                                                        vscAuthCredentialsModel.Domain,
                                                                        false));

                // Waits at most 15000 ms (15 s) and returns the workstation's Success flag.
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
                // Results for other request ids are ignored; the first matching one settles the
                // task.
                if (msg is UnlockResultSharedMessage unlockResultMessage && unlockResultMessage.UnlockRequestId == _unlockRequestId)
                {
                    _tcs.TrySetResult(unlockResultMessage.Success);
                }
            }
        }
    }
}
