/*
 * Enrolls a workstation for Entra ID passwordless sign-in over a SignalR connection and saves the
 * resulting virtual smart card credentials locally. Run sends the provisioning request to the
 * workstation's connection, starts a 20-second timer and awaits a TaskCompletionSource. Incoming
 * messages are dispatched to handlers that do one of four things: relay a certificate request to
 * the server and send the signed result back, restart the timer on progress, fail on a failure
 * report, or save the credentials and reply. Success, failure reports, handler errors and the
 * timer all settle that one source, and the first to settle it decides how Run ends.
 */
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using CyneZa.Communication.DTO;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Utils;
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Threading.Tasks;
using CmdMsg = Valvavan.SharedMessages.VscProvisioning.EntraId;
using CyneZa.Communication;

namespace CyneZa.Procedures
{
    internal class EnrollPcEntraIdPasswordlessAuthProcUsingCloudServerProc
    {
        private readonly IVscWsCredentialsService _vscAuthCredentialsService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ServerMessenger _serverMessenger;
        private readonly PCEntraIdPasswordlessAuthEnrollParams _enrollParams;
        private readonly SignalRClientConnection _signalRClientConnection;
        private readonly string _serverConnectionId;
        /// <summary>
        /// Shared by Run and every handler. Because each setter is a Try call, only the first
        /// outcome sticks, so a late failure after a successful save is ignored.
        /// </summary>
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        /// <summary>
        /// 20000 ms without progress counts as a lost connection. Progress messages restart the
        /// timer and a credentials-save message stops it.
        /// </summary>
        private readonly Timer _timer = new Timer(20000);

        public EnrollPcEntraIdPasswordlessAuthProcUsingCloudServerProc(PCEntraIdPasswordlessAuthEnrollParams pcPasswordlessAuthEnrollParams,
                                                              IVscWsCredentialsService vscAuthCredentialsService,
                                                              SignalRClientConnection signalRClientConnection,
                                                              IDiagnosticService diagnosticService)
        {
            _enrollParams = pcPasswordlessAuthEnrollParams;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _diagnosticService = diagnosticService;
    
            _signalRClientConnection = signalRClientConnection;
            // A new messenger wraps the connection that was passed in. Its connection id, read on
            // the next line, is the first argument of the provisioning request and of the save
            // reply.
            _serverMessenger = new ServerMessenger(signalRClientConnection);
            _serverConnectionId = signalRClientConnection.GetConnectionId();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps the auto-resetting timer from raising Elapsed again. The
            // exception then surfaces from the await in Run.
            _timer.Stop();
            _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.ConnectionLost"));
        }

        public async Task Run(string mobileDeviceName, string mobileDeviceId)
        {
            try
            {
                // Both handlers are attached before the request goes out so an early reply is not
                // missed. The finally block detaches them whatever the outcome.
                _timer.Elapsed += Timer_Elapsed;
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;
                
                // Addressed to the workstation's connection id, with the smart card CSP name as
                // the last argument and the message type passed explicitly.
                await _serverMessenger.SendMessage(_enrollParams.WorkstationConnectionId,
                    message: new CmdMsg.ProvisionEntraIdVscAuthSharedMessage(_serverConnectionId,
                                                                      _enrollParams.Username,
                                                                      _enrollParams.Domain, 
                                                                      mobileDeviceName, 
                                                                      mobileDeviceId,
                                                                      _enrollParams.Token,
                                                                      "Microsoft Base Smart Card Crypto Provider"),
                    messageType: typeof(CmdMsg.ProvisionEntraIdVscAuthSharedMessage));

                // The timer starts only after the send completes, so the 20 seconds count from
                // then. If the send throws, the exception leaves Run directly.
                _timer.Start();
                // Completes when a handler or the timer settles the source. An exception set there
                // is rethrown here.
                await _tcs.Task;
            }
            finally
            {
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived; ;
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Stop();
            }
        }

        private void ServerMessenger_MessageReceived(object sender, object e)
        {
            if (e is ISharedMessage msg)
            {
                if (msg is SaveVscAuthCredentialsSharedMessage msgAuthCredentialsSaving)
                {
                    OnSaveVscAuthCredentials(msgAuthCredentialsSaving);
                }
                else if (msg is VscAuthProvisioningFailedSharedMessage msgAuthProvisioningFailed)
                {
                    OnVscAuthProvisioningFailed(msgAuthProvisioningFailed);
                }
                else if (msg is ProvisioningInProgressSharedMessage msgProvisioningInProgress)
                {
                    OnProvisioningInProgress(msgProvisioningInProgress);
                }
                else if (msg is CmdMsg.CreateCertificateForEntraIdSharedMessage createCertMsg)
                {
                    OnCreateCertificateForEntraId(createCertMsg);
                }
            }
        }

        /// <summary>
        /// Because this method is async void, its failures would not reach Run on their own. They
        /// are caught below and placed into _tcs.
        /// </summary>
        private async void OnCreateCertificateForEntraId(CmdMsg.CreateCertificateForEntraIdSharedMessage msg)
        {
            try
            {
                // The tenant id and CSR sent by the workstation are passed to the server for
                // signing. A null response fails the enrollment instead of relaying nothing.
                EntraIdWorkstationPasswordlessSigningResponse response = await _signalRClientConnection.GetCertificateFromServer(msg.TenantId, msg.CSR);
                if (response == null)
                {
                    _tcs.TrySetException(new LocalizationException("Exception.CertificateRetrieval"));
                    return;
                }


                // Relays the signed certificate and the CA certificate. The procedure then keeps
                // waiting for the later save or failure message.
                await _serverMessenger.SendMessage(_enrollParams.WorkstationConnectionId,
                    new CmdMsg.CreateCertificateForEntraIdSharedMessageReply(
                        response.SignedCertificate,
                        response.CaPublicCertificate), typeof(CmdMsg.CreateCertificateForEntraIdSharedMessageReply));
            }
            catch (Exception ex)
            {
                _diagnosticService.TrackError(ex);

                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
            }
        }

        private void OnVscAuthProvisioningFailed(VscAuthProvisioningFailedSharedMessage msg)
        {
            // Only failure reports from the enrolling workstation's connection count.
            if (msg.SenderId == _enrollParams.WorkstationConnectionId)
            {
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
            }
        }

        private async void OnSaveVscAuthCredentials(SaveVscAuthCredentialsSharedMessage msg)
        {
            if (msg.SenderId != _enrollParams.WorkstationConnectionId)
            {
                return;
            }

            try
            {
                // Stops the timeout before the local save so that a slow save is not reported as a
                // lost connection.
                _timer.Stop();

                bool isSuccessful = true;
                try
                {
                    OperationStatusMessageHelper.UpdateStatusMessage(LocalizedResources.Instance["Label.ProgressIndicatorPage.CredentialsSaving"]);

                    await _vscAuthCredentialsService.CreateAndSaveVscCredentialsAsync(_enrollParams.WorkstationId, _enrollParams.DesktopName, msg.VscName,
                        _enrollParams.Username, _enrollParams.Domain, _enrollParams.Domain, msg.Pin, msg.OfflineId, _enrollParams.ServerUrl, true, _enrollParams.SSOAccount.Id);
                }
                catch (Exception)
                {
                    // Any save error becomes false, so the workstation still receives a reply
                    // before the enrollment fails.
                    isSuccessful = false;
                }


                // The reply is sent in both cases. If sending throws, the outer catch fails the
                // enrollment with that exception.
                await _serverMessenger.SendMessage(_enrollParams.WorkstationConnectionId,
                    message: new SaveVscCredentialsReplySharedMessage(_serverConnectionId, isSuccessful),
                    messageType: typeof(SaveVscCredentialsReplySharedMessage));

                if (isSuccessful)
                {
                    _tcs.TrySetResult(true);
                }
                else
                {
                    // Thrown only to reach the outer catch, which makes it the exception Run
                    // rethrows.
                    throw new LocalizationException("Exception.PCPasswordlessEnroll.SavingCredentials");
                }
            }
            catch (Exception ex)
            {
                _tcs.TrySetException(ex);
            }
        }

        private void OnProvisioningInProgress(ProvisioningInProgressSharedMessage msg)
        {
            // VSC sends this message if the screen was unlocked and Windows prompted the user to enter a PIN.
            if (msg.SenderId == _enrollParams.WorkstationConnectionId && _timer.Enabled)
            {
                // The timer is restarted only while Enabled, so progress cannot revive a timer
                // already stopped by a save or by elapsing. Stop then Start begins a fresh
                // 20-second interval.
                _timer.Stop();
                _timer.Start();
            }
        }
    }
}
