/*
 * Runs one PC passwordless enrollment over a SignalR-backed messenger. Run sends a provisioning
 * request to the workstation connection, starts a 20-second timer and waits on a completion
 * source. Messages from that connection decide the outcome: a progress message restarts the timer,
 * a failure message fails the wait, and a credentials message stops the timer, saves the
 * credentials locally, tells the workstation whether saving worked, and then completes or fails
 * the wait. If the timer runs out first, the wait fails with a connection-lost error.
 */
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Utils;
using Timer = System.Timers.Timer;

namespace CyneZa.Procedures
{
    class EnrollPcPasswordlessAuthUsingCloudServerProc
    {
        /// <summary>
        /// The single outcome of Run. The handlers and the timer all use Try* calls, so whichever
        /// settles it first wins and any later attempt is ignored.
        /// </summary>
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        readonly PCPasswordlessAuthEnrollParams _enrollParams;
        readonly IVscWsCredentialsService _vscAuthCredentialsService;
        readonly ServerMessenger _serverMessenger;
        readonly string _serverConnectionId;
        /// <summary>
        /// 20000 ms = 20 s without word from the workstation counts as a lost connection; each
        /// progress message resets this window.
        /// </summary>
        readonly Timer _timer = new(20000);

        public EnrollPcPasswordlessAuthUsingCloudServerProc(PCPasswordlessAuthEnrollParams pcPasswordlessAuthEnrollParams, IVscWsCredentialsService vscAuthCredentialsService, SignalRClientConnection signalRClientConnection)
        {
            _enrollParams = pcPasswordlessAuthEnrollParams;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = new ServerMessenger(signalRClientConnection);
            _serverConnectionId = signalRClientConnection.GetConnectionId();
        }

        public async Task Run(string certificateTemplateId, string certificateConfig, string cspName, string mobileDeviceName, string mobileDeviceId)
        {
            try
            {
                // Handlers are attached before the request is sent, so a reply that arrives
                // quickly is not missed.
                _timer.Elapsed += Timer_Elapsed;
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;
                await _serverMessenger.SendMessage(_enrollParams.WorkstationConnectionId, 
                                            new ProvisionVscAuthSharedMessage(_serverConnectionId,
                                                                              certificateTemplateId,
                                                                              certificateConfig,
                                                                              cspName,
                                                                              _enrollParams.Username,
                                                                              _enrollParams.Domain,
                                                                              mobileDeviceName,
                                                                              mobileDeviceId,
                                                                              _enrollParams.Token),
                                            typeof(ProvisionVscAuthSharedMessage));
                // The timer starts only after the send has finished, so time spent sending does
                // not count toward the 20 s.
                _timer.Start();
                // An exception that a handler or the timer sets on _tcs is rethrown here to the
                // caller.
                await _tcs.Task;
            }
            finally
            {
                // Runs on every path, so the handlers and the timer are released even when the
                // wait fails.
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived;
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
            }
        }

        void ServerMessenger_MessageReceived(object sender, object e)
        {
            // Anything that is not a shared message, and any shared message of another type, is
            // ignored.
            if (e is ISharedMessage msg)
            {
                if (msg is SaveVscAuthCredentialsSharedMessage saveVscAuthCredentialsMessage)
                {
                    OnSaveVscAuthCredentials(saveVscAuthCredentialsMessage);
                }
                else if (msg is VscAuthProvisioningFailedSharedMessage vscAuthProvisioningFailed)
                {
                    OnVscAuthProvisioningFailed(vscAuthProvisioningFailed);
                }
                else if (msg is ProvisioningInProgressSharedMessage provisioningInProgressMessage)
                {
                    OnProvisioningInProgress(provisioningInProgressMessage);
                }
            }
        }

        void OnVscAuthProvisioningFailed(VscAuthProvisioningFailedSharedMessage msg)
        {
            // Failure reports from any other sender are ignored.
            if (msg.SenderId == _enrollParams.WorkstationConnectionId)
            {
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
            }
        }

        /// <summary>
        /// This is async void, so nothing can be thrown back to the messenger. The outer catch
        /// routes every failure into _tcs, including a failed reply send.
        /// </summary>
        private async void OnSaveVscAuthCredentials(SaveVscAuthCredentialsSharedMessage msg)
        {
            if (msg.SenderId != _enrollParams.WorkstationConnectionId)
            {
                return;
            }

            try
            {
                // The timer is stopped first so that a slow local save is not reported as a lost
                // connection.
                _timer.Stop();
                bool isSuccessful = true;

                try
                {
                    OperationStatusMessageHelper.UpdateStatusMessage(LocalizedResources.Instance["Label.ProgressIndicatorPage.CredentialsSaving"]);
                    // Combines the enrollment parameters with the VscName, Pin and OfflineId that
                    // the workstation sent back.
                    await _vscAuthCredentialsService.CreateAndSaveVscCredentialsAsync(
                        _enrollParams.WorkstationId,
                        _enrollParams.DesktopName,
                        msg.VscName,
                        _enrollParams.Username,
                        _enrollParams.Domain,
                        _enrollParams.FullDomain,
                        msg.Pin,
                        msg.OfflineId,
                        _enrollParams.ServerUrl,
                        true,
                        _enrollParams.SSOAccount.Id);
                }
                catch (Exception)
                {
                    // The cause is dropped here so the workstation still receives a reply; the
                    // caller later sees only the generic saving error.
                    isSuccessful = false;
                }

                // Sent whether or not the save worked, carrying isSuccessful so the workstation
                // learns the outcome.
                await _serverMessenger.SendMessage(_enrollParams.WorkstationConnectionId, new SaveVscCredentialsReplySharedMessage(_serverConnectionId, isSuccessful), typeof(SaveVscCredentialsReplySharedMessage));

                if(isSuccessful)
                    _tcs.TrySetResult(true);
                else
                    throw new LocalizationException("Exception.PCPasswordlessEnroll.SavingCredentials");
            }
            catch (Exception ex)
            {
                _tcs.TrySetException(ex);
            }
        }

        void OnProvisioningInProgress(ProvisioningInProgressSharedMessage msg)
        {
            if (msg.SenderId == _enrollParams.WorkstationConnectionId)
            {
                // Only a running timer is reset. Once credentials have arrived, or the timer has
                // elapsed, it is stopped, and a late progress message does not re-arm it.
                if (_timer.Enabled)
                {
                    // Stop followed by Start restarts the countdown from the full 20 s.
                    _timer.Stop();
                    _timer.Start();
                }
            }
        }

        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // AutoReset is left at its default of true, so without this Stop the timer would keep
            // firing every 20 s.
            _timer.Stop();
            _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.ConnectionLost"));
        }
    }
}
