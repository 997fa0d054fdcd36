/*
 * Unlocks a workstation with a user name and password through the Hes messenger. Run sends the
 * credentials addressed by workstation id, with swVaultId as the sender and an empty routing id.
 * It returns the Success flag of the first unlock result with a matching request id that arrives
 * within 15 s.
 */
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.Logon;
using CyneZa.Communication.ServerMessaging;
using Valvavan.SDK.Communication.Utils;

namespace CyneZa.Procedures
{
    class PcLogonWithPasswordUsingHesProc
    {
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        readonly IHesMessenger _serverMessenger;
        readonly string _workstationId;
        readonly string _unlockRequestId;

        public PcLogonWithPasswordUsingHesProc(string workstationId, IHesMessenger serverMessenger)
        {
            _workstationId = workstationId;
            _serverMessenger = serverMessenger;
            // The request and reply types are whitelisted here, before Run sends anything.
            _serverMessenger.AddTypeToWhitelist(typeof(UnlockWithPasswordSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(UnlockResultSharedMessage));
            _unlockRequestId = Guid.NewGuid().ToString();
        }

        public async Task<bool> Run(string userName, string password, string swVaultId)
        {
            try
            {
                // Attached before the send, and detached in finally on every path.
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                await _serverMessenger.SendMessage(_workstationId, new UnlockWithPasswordSharedMessage(swVaultId, _unlockRequestId, string.Empty, userName, password));

                // Waits at most 15000 ms (15 s).
                var result = await _tcs.Task.TimeoutAfter(15000);
                return result;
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
                // Results for other request ids are ignored.
                if (msg is UnlockResultSharedMessage unlockResultMessage && unlockResultMessage.UnlockRequestId == _unlockRequestId)
                {
                    _tcs.TrySetResult(unlockResultMessage.Success);
                }
            }
        }
    }
}
