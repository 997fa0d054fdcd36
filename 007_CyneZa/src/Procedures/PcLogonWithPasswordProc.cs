/*
 * Unlocks a workstation with a user name and password and returns the workstation's Success flag.
 * Run attaches the handler, sends the request with this instance's GUID request id, and awaits the
 * completion source bounded by TimeoutAfter(15000). The handler completes it only for an
 * UnlockResultSharedMessage whose id matches, and the finally block detaches it whatever the
 * outcome.
 */
using Valvavan.SDK.Communication.Utils;
using CyneZa.Communication.ServerMessaging;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.Logon;
using System;
using System.Threading.Tasks;

namespace CyneZa.Procedures
{
    internal class PcLogonWithPasswordProc
    {
        private readonly IServerMessenger _serverMessenger;
        private readonly string _workstationId;
        private readonly string _unlockRequestId;
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        public PcLogonWithPasswordProc(string workstationId, IServerMessenger serverMessenger)
        {
            _workstationId = workstationId;
            _serverMessenger = serverMessenger;

            _serverMessenger.AddTypeToWhitelist(typeof(UnlockWithPasswordSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(UnlockResultSharedMessage));

            // Generated once per instance, so each unlock attempt is matched only to its own
            // result.
            _unlockRequestId = Guid.NewGuid().ToString();
        }

        public async Task<bool> Run(string userName, string password, string swVaultId)
        {
            try
            {
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                await _serverMessenger.SendMessage(_workstationId,
                    new UnlockWithPasswordSharedMessage(swVaultId, _unlockRequestId, string.Empty, userName, password));

                return await _tcs.Task.TimeoutAfter(15000);
            }
            finally
            {
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived;
            }
        }

        private void ServerMessenger_MessageReceived(object sender, object e)
        {
            if (e is ISharedMessage msg)
            {
                if (msg is UnlockResultSharedMessage unlockResult && unlockResult.UnlockRequestId == _unlockRequestId)
                {
                    // TrySetResult keeps a duplicate matching result from throwing.
                    _tcs.TrySetResult(unlockResult.Success);
                }
            }
        }
    }
}
