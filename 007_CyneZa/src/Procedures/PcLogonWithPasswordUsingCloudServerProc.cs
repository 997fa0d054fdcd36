/*
 * Unlocks a workstation with a user name and password over a SignalR-backed messenger. Run sends
 * the credentials, with a request id created for this instance, to the workstation connection. It
 * returns the Success flag of the first unlock result carrying that id, waiting at most 15 s.
 */
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.Logon;
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using Valvavan.SDK.Communication.Utils;

namespace CyneZa.Procedures
{
    class PcLogonWithPasswordUsingCloudServerProc
    {
        readonly string _unlockRequestId;
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        readonly ServerMessenger _serverMessenger;
        readonly string _serverConnectionId;

        public PcLogonWithPasswordUsingCloudServerProc(SignalRClientConnection signalRClientConnection)
        {
            _serverMessenger = new ServerMessenger(signalRClientConnection);
            _serverConnectionId = signalRClientConnection.GetConnectionId();
            // A new GUID for each instance, used to match the reply to this request.
            _unlockRequestId = Guid.NewGuid().ToString();
        }

        public async Task<bool> Run(string userName, string password, string workstationConnectionId, string routingId = null)
        {
            try
            {
                // Attached before sending so an early reply is caught, and detached in finally.
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                // A null routingId is sent as an empty string.
                await _serverMessenger.SendMessage(workstationConnectionId,
                                    new UnlockWithPasswordSharedMessage(_serverConnectionId,
                                                                        _unlockRequestId,
                                                                        routingId ?? string.Empty,
                                                                        userName,
                                                                        password),
                                    typeof(UnlockWithPasswordSharedMessage));

                // Waits at most 15000 ms (15 s) for a matching result.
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
                // Only results carrying this instance's request id complete the task, and the
                // first one wins.
                if (msg is UnlockResultSharedMessage unlockResultMessage && unlockResultMessage.UnlockRequestId == _unlockRequestId)
                {
                    _tcs.TrySetResult(unlockResultMessage.Success);
                }
            }
        }
    }
}
