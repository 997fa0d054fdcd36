/*
 * Renews the passwordless credentials a workstation holds, through the HES messenger. Run looks up
 * the stored credentials for the user, domain, workstation and server, reads their PIN, sends a
 * renew request tagged with a per-instance GUID, starts a 20-second timer, and awaits one
 * completion source. A reply with the matching id finishes it, as success when Renewed is true and
 * as an exception otherwise. Progress messages from the workstation mark that it has answered and
 * restart the timer. When the timer elapses, the error text depends on whether any progress
 * message ever arrived.
 */
using Communication.Security;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using System;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace CyneZa.Procedures
{
    internal sealed class RenewPcPasswordlessAuthProcWithHes
    {
        private readonly IVscWsCredentialsService _vscAuthCredentialsService;
        private readonly IHesMessenger _serverMessenger;
        private readonly PCPasswordlessAuthEnrollParams _enrollParams;
        private readonly string _renewRequestId;
        /// <summary>
        /// Set only by the progress handler and read only by Timer_Elapsed to choose the error
        /// message.
        /// </summary>
        private bool _didWorkstationReply = false;
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        /// <summary>
        /// 20000 ms of silence fails the renewal.
        /// </summary>
        private readonly Timer _timer = new Timer(20000);

        public RenewPcPasswordlessAuthProcWithHes(PCPasswordlessAuthEnrollParams pcPasswordlessAuthEnrollParams,
            IVscWsCredentialsService vscAuthCredentialsService, IHesMessenger serverMessenger)
        {
            _enrollParams = pcPasswordlessAuthEnrollParams;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = serverMessenger;

            _serverMessenger.AddTypeToWhitelist(typeof(RenewVscAuthSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(RenewVscAuthReplySharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(RenewInProgressSharedMessage));

            _renewRequestId = Guid.NewGuid().ToString();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();

            // With no progress message in the first 20 seconds, the renewal fails with the
            // delete-and-recreate message; after at least one progress message and then 20 silent
            // seconds, it fails with the connection-lost message.
            if (_didWorkstationReply)
                _tcs.TrySetException(new Exception("Connection with workstation lost."));
            else
                _tcs.TrySetException(new Exception("Failed to update. You need to delete your existing workstation account and create it again."));
        }

        public async Task Run(string certificateTemplateId, string certificateConfig, string swVaultId, string mobileDeviceId)
        {
            try
            {
                // Attached before anything is sent so no reply is missed.
                _timer.Elapsed += Timer_Elapsed;
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                // If the lookup or PIN read throws, Run fails before the timer starts, and the
                // finally block still detaches and disposes.
                var credentialsToUpdate = await _vscAuthCredentialsService.GetVscCredentials(_enrollParams.Username,
                                    _enrollParams.Domain, _enrollParams.WorkstationId, _enrollParams.ServerUrl);

                var vscAuthPin = await _vscAuthCredentialsService.GetPinAsync(credentialsToUpdate.Id);

                await _serverMessenger.SendMessage(_enrollParams.WorkstationId, new RenewVscAuthSharedMessage(
                    swVaultId, mobileDeviceId, _renewRequestId, credentialsToUpdate.VscName, vscAuthPin,
                    certificateTemplateId, certificateConfig, _enrollParams.Token));
                
                _timer.Start();

                // Rethrows the exception from the timer or from a refused renewal.
                await _tcs.Task;
            }
            finally
            {
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived;
                _timer.Elapsed -= Timer_Elapsed;
                // Disposing also stops the timer, so no elapse outlives Run.
                _timer.Dispose();
            }
        }

        private void ServerMessenger_MessageReceived(object sender, object e)
        {
            if (e is ISharedMessage sharedMessage)
            {
                if(sharedMessage is RenewVscAuthReplySharedMessage renewVscAuthMsg)
                {
                    OnRenewVscAuthReply(renewVscAuthMsg);
                }
                else if(sharedMessage is RenewInProgressSharedMessage progressMsg)
                {
                    OnProviosioningInProgress(progressMsg);
                }
            }
        }

        private void OnRenewVscAuthReply(RenewVscAuthReplySharedMessage msg)
        {
            // Replies are matched by request id only, not by sender.
            if (msg.RenewRequestId == _renewRequestId)
            {
                if (msg.Renewed)
                    _tcs.TrySetResult(true);
                else
                    _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
            }
        }

        private void OnProviosioningInProgress(RenewInProgressSharedMessage msg)
        {
            // Progress counts only from the target workstation, and it restarts the timer only
            // while the timer is running.
            if (msg.SenderId == _enrollParams.WorkstationId)
            {
                _didWorkstationReply = true;

                if (_timer.Enabled)
                {
                    _timer.Stop();
                    _timer.Start();
                }
            }
        }
    }
}
