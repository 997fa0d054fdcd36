/*
 * Replaces a workstation's offline one-time-code data. It generates a fresh HOTP secret, sends it
 * to the workstation through the HES messenger together with the code settings, PIN and user, and
 * waits up to 15 seconds for a reply carrying this instance's request id. The secret is stored
 * locally only when the workstation reports success. The first Run overload reads the PIN from the
 * credentials service and delegates to the second.
 */
using Communication.Security;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using Valvavan.SDK.Communication.Utils;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using System;
using System.Threading.Tasks;

namespace CyneZa.Procedures
{
    internal class UpdateOfflineAuthDataUsingHesProc
    {
        private readonly string _updateRequestId;
        private readonly string _workstationId;
        private readonly IVscWsCredentialsService _vscAuthCredentialsService;
        private readonly IHesMessenger _serverMessenger;
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        public UpdateOfflineAuthDataUsingHesProc(string workstationId,
            IVscWsCredentialsService vscAuthCredentialsService, IHesMessenger serverMessenger)
        {
            _workstationId = workstationId;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = serverMessenger;

            _serverMessenger.AddTypeToWhitelist(typeof(UpdateOfflineAuthDataSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(UpdateOfflineAuthDataReplySharedMessage));

            // A per-instance GUID ties the reply to this request; the handler ignores any other
            // id.
            _updateRequestId = Guid.NewGuid().ToString();
        }

        public async Task<bool> Run(VscWsCredentialsModel vscAuthCredentialsModel, string swVaultId, string mobileDeviceId)
        {
            var vscAuthPin = await _vscAuthCredentialsService.GetPinAsync(vscAuthCredentialsModel.Id);

            // The PIN-reading overload adds no handling of its own, so its failures propagate to
            // the caller.
            return await Run(vscAuthCredentialsModel, vscAuthPin, swVaultId, mobileDeviceId);
        }

        public async Task<bool> Run(VscWsCredentialsModel vscAuthCredentialsModel, string vscAuthPin, string swVaultId, string mobileDeviceId)
        {
            try
            {
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                // Generating a new Hotp secret
                byte[] hotpSecret = Hotp.GenerateSecret(20);
                // These values are sent to the workstation and saved locally with the secret, so
                // both sides use the same settings.
                byte maxCounts = 50;  
                byte codeLength = 6;

                // A null secret returns false without contacting the workstation; the finally
                // block still detaches the handler.
                if(hotpSecret != null)
                {
                    await _serverMessenger.SendMessage(_workstationId, new UpdateOfflineAuthDataSharedMessage(swVaultId, _updateRequestId,
                        mobileDeviceId, vscAuthCredentialsModel.OfflineId, hotpSecret, codeLength, maxCounts, vscAuthPin, vscAuthCredentialsModel.UserName, vscAuthCredentialsModel.Domain));

                    bool res = await _tcs.Task.TimeoutAfter(15000);
                    // Saving only after a successful reply means a refused update leaves the
                    // previously stored secret unchanged, and false is returned.
                    if (res)
                    {
                        await _vscAuthCredentialsService.UpdateHotpSecret(vscAuthCredentialsModel, hotpSecret, codeLength, maxCounts);
                    }
                    return res;
                }
                return false;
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
                // Both type and request id must match before the reply's Success flag completes
                // the wait.
                if (msg is UpdateOfflineAuthDataReplySharedMessage authDataReply && authDataReply.UpdateRequestId == _updateRequestId)
                {
                    _tcs.TrySetResult(authDataReply.Success);
                }
            }
        }

    }
}
