/*
 * Unlocks a workstation using a stored PIN and reports the workstation's answer as a bool. Run
 * attaches the message handler, reads the PIN for the given credentials, sends an unlock request
 * tagged with this instance's request id, and awaits the completion source bounded by
 * TimeoutAfter(15000). Only an UnlockResultSharedMessage carrying the same id completes it.
 */
using Valvavan.SDK.Communication.Utils;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Services;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.Logon;
using System;
using System.Threading.Tasks;
using CyneZa.Models;

namespace CyneZa.Procedures
{
    internal class PassworlessPcLogonProc
    {
        private readonly IServerMessenger _serverMessenger;
        private readonly string _workstationId;
        private readonly IVscAuthCredentialsService _vscAuthCredentialsService;
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        private readonly string _unlockRequestId;

        public PassworlessPcLogonProc(string workstationId,
            IVscAuthCredentialsService vscAuthCredentialsService, IServerMessenger serverMessenger)
        {
            _workstationId = workstationId;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = serverMessenger;

            _serverMessenger.AddTypeToWhitelist(typeof(UnlockWithVscSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(UnlockResultSharedMessage));

            // A fresh GUID per instance lets the handler ignore unlock results meant for other
            // requests on the same messenger.
            _unlockRequestId = Guid.NewGuid().ToString();
        }

        public async Task<bool> Run(VscAuthCredentialsModel vscAuthCredentialsModel, string swVaultId, string mobileDeviceId)
        {
            try
            {
                // Attached before the send; the finally block removes it even when GetPinAsync or
                // SendMessage throws.
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;
                
                var vscAuthPin = await _vscAuthCredentialsService.GetPinAsync(vscAuthCredentialsModel);

                await _serverMessenger.SendMessage(_workstationId, new UnlockWithVscSharedMessage(swVaultId, 
                            mobileDeviceId, _unlockRequestId, vscAuthPin, vscAuthCredentialsModel.UserName,
                            vscAuthCredentialsModel.Domain));

                // The value is the workstation's Success flag; 15000 ms bounds the wait.
                return await _tcs.Task.TimeoutAfter(15000);
            }
            finally
            {
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived;
            }
        }

        private void ServerMessenger_MessageReceived(object sender, object e)
        {
            if(e is ISharedMessage msg)
            {
                // Both type and request id must match; the sender is not checked here.
                if(msg is UnlockResultSharedMessage unlockResult && unlockResult.UnlockRequestId == _unlockRequestId)
                {
                    _tcs.TrySetResult(unlockResult.Success);
                }
            }
        }
    }
}
