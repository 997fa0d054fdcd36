/*
 * Enrolls this PC for passwordless sign-in by asking a workstation, through the server messenger,
 * to provision credentials and then saving the credentials it sends back. Run attaches the
 * handlers, sends the provisioning request, starts a 20-second timer and awaits one shared
 * completion source. That source is finished by whichever comes first: the saved-credentials path,
 * a failure report from the workstation, or the timer elapsing. Progress messages from the
 * workstation restart the timer, so the limit measures silence rather than total time. Cleanup in
 * Run's finally disposes the timer and the source stays completed, so each enrollment needs a new
 * instance.
 */
using Communication.Security;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Utils;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace CyneZa.Procedures
{
    internal sealed class EnrollPcPasswordlessAuthProc
    {
        private readonly IVscAuthCredentialsService _vscAuthCredentialsService;
        private readonly IServerMessenger _serverMessenger;
        private readonly PCPasswordlessAuthEnrollParams _enrollParams;
        private readonly string _swVaultId;
        /// <summary>
        /// Completed at most once; every path uses TrySet*, so a later timeout, failure or result
        /// after the first is silently dropped.
        /// </summary>
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        /// <summary>
        /// 20000 ms, so 20 seconds without a progress message fails the enrollment through
        /// Timer_Elapsed.
        /// </summary>
        private readonly Timer _timer = new Timer(20000);

        public EnrollPcPasswordlessAuthProc(PCPasswordlessAuthEnrollParams pcPasswordlessAuthEnrollParams, string swVaultId,
            IVscAuthCredentialsService vscAuthCredentialsService, IServerMessenger serverMessenger)
        {
            _enrollParams = pcPasswordlessAuthEnrollParams;
            _swVaultId = swVaultId;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = serverMessenger;

            // Registers every message type this exchange sends or receives with the messenger,
            // once per instance, before Run sends anything.
            _serverMessenger.AddTypeToWhitelist(typeof(ProvisionVscAuthSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(SaveVscAuthCredentialsSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(SaveVscCredentialsReplySharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(VscAuthProvisioningFailedSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(ProvisioningInProgressSharedMessage));
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread and, by default, repeatedly;
        /// stopping first keeps a single timeout from firing again.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();

            _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.ConnectionLost"));
        }

        public async Task Run(string certificateTemplateId, string certificateConfig, string cspName, string mobileDeviceName, string mobileDeviceId)
        {
            try
            {
                // Handlers are attached before the request is sent so a fast reply cannot arrive
                // unobserved.
                _timer.Elapsed += Timer_Elapsed;
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                await _serverMessenger.SendMessage(_enrollParams.WorkstationId,
                    new ProvisionVscAuthSharedMessage(_swVaultId, certificateTemplateId, certificateConfig, cspName, _enrollParams.Username, _enrollParams.Domain,
                    mobileDeviceName, mobileDeviceId, _enrollParams.Token));

                // Started only after the send completes; if SendMessage throws, Run fails directly
                // and the finally block still cleans up.
                _timer.Start();

                // Rethrows whatever exception a failure path stored, so callers see the localized
                // error.
                await _tcs.Task;
            }
            finally
            {
                // Runs on success, failure and send errors alike, so later messages and elapses no
                // longer reach this instance.
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived;
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Stop();
                _timer.Dispose();
            }
        }

        private void ServerMessenger_MessageReceived(object sender, object e)
        {
            // Only three message types are acted on; anything else, including non-ISharedMessage
            // payloads, is ignored.
            if (e is ISharedMessage sharedMessage)
            {
                if (sharedMessage is SaveVscAuthCredentialsSharedMessage saveVscAuthCredentilasMsg)
                {
                    OnSaveVscAuthCredentials(saveVscAuthCredentilasMsg);
                }
                else if (sharedMessage is VscAuthProvisioningFailedSharedMessage provisioningFailed)
                {
                    OnVscAuthProvisioningFailed(provisioningFailed);
                }
                else if(sharedMessage is ProvisioningInProgressSharedMessage progressMsg)
                {
                    OnProviosioningInProgress(progressMsg);
                }
            }
        }

        private void OnVscAuthProvisioningFailed(VscAuthProvisioningFailedSharedMessage msg)
        {
            // A failure report counts only when it comes from the workstation being enrolled.
            if (msg.SenderId == _enrollParams.WorkstationId)
            {
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
            }
        }

        /// <summary>
        /// Declared async void, so nothing may escape: every exception is caught below and routed
        /// into _tcs for Run to rethrow.
        /// </summary>
        private async void OnSaveVscAuthCredentials(SaveVscAuthCredentialsSharedMessage msg)
        {
            try
            {
                // Stopped before the possibly slow local save, so the timeout cannot fail an
                // enrollment that is already being stored.
                _timer.Stop();
                
                bool isSuccesful = true;

                try
                {
                    OperationStatusMessageHelper.UpdateStatusMessage(LocalizedResources.Instance["Label.ProgressIndicatorPage.CredentialsSaving"]);
                    await _vscAuthCredentialsService.CreateAndSaveVscCredentialsAsync(_enrollParams.WorkstationId, _enrollParams.DesktopName, msg.VscName,
                        _enrollParams.Username, _enrollParams.Domain, _enrollParams.FullDomain, msg.Pin, msg.OfflineId, _enrollParams.ServerUrl);
                }
                catch (Exception)
                {
                    // A save error is turned into a flag rather than rethrown so the workstation
                    // still receives a reply, with false.
                    isSuccesful = false;
                }

                // Sending status back to requester
                await _serverMessenger.SendMessage(_enrollParams.WorkstationId, new SaveVscCredentialsReplySharedMessage(_swVaultId, isSuccesful));

                // Checking for successful complete
                if (isSuccesful)
                {
                    // Enrollment succeeds only after the save worked and the reply was sent; a
                    // failing send goes to the catch below instead.
                    _tcs.TrySetResult(true);
                }
                else
                {
                    // Caught by the outer catch and stored in _tcs.
                    throw new LocalizationException("Exception.PCPasswordlessEnroll.SavingCredentials");
                }
            }
            catch (Exception ex)
            {
                _tcs.TrySetException(ex);
            }
        }

        private void OnProviosioningInProgress(ProvisioningInProgressSharedMessage msg)
        {
            // The Enabled check keeps a late progress message from restarting the timer after the
            // credentials path has stopped it.
            if (msg.SenderId == _enrollParams.WorkstationId
                && _timer.Enabled)
            {
                _timer.Stop();
                _timer.Start();
            }
        }
    }
}
