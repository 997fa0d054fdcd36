/*
 * Renews an Entra ID passwordless credential on a workstation over a SignalR-backed messenger. Run
 * looks up the stored credentials for the enrollment's user, domain, workstation and server URL,
 * and reads their PIN. It then sends a renew request with an id created for this instance, starts
 * a 20-second timer and waits on a completion source. While it waits, a certificate request from
 * the workstation is served from the server, progress messages restart the timer, and a renew
 * reply with the matching id completes or fails the wait.
 */
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using CyneZa.Communication;
using CyneZa.Communication.DTO;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using Valvavan.SharedMessages.VscProvisioning.EntraId;

namespace CyneZa.Procedures
{
    class RenewPcEntraIdPasswordlessAuthProcWithCloudServerProc
    {
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        readonly IVscWsCredentialsService _vscAuthCredentialsService;
        readonly IServerMessenger _serverMessenger;
        readonly IDiagnosticService _diagnosticService;
        readonly SignalRClientConnection _signalRClientConnection;
        readonly PCEntraIdPasswordlessAuthEnrollParams _enrollParams;
        /// <summary>
        /// 20000 ms = 20 s without progress ends the wait with an error; each progress message
        /// resets it.
        /// </summary>
        readonly System.Timers.Timer _timer = new System.Timers.Timer(20000);
        readonly string _serverConnectionId;
        readonly string _renewRequestId;
        /// <summary>
        /// Set by the first progress message from the workstation connection and never cleared;
        /// only Timer_Elapsed reads it.
        /// </summary>
        bool _didWorkstationReply;

        public RenewPcEntraIdPasswordlessAuthProcWithCloudServerProc(PCEntraIdPasswordlessAuthEnrollParams pcPasswordlessAuthEnrollParams,
                                                                IVscWsCredentialsService vscAuthCredentialsService,
                                                                SignalRClientConnection signalRClientConnection, 
                                                                IDiagnosticService diagnosticService)
        {
            _enrollParams = pcPasswordlessAuthEnrollParams;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _signalRClientConnection = signalRClientConnection;
            _diagnosticService = diagnosticService;
            _serverMessenger = new ServerMessenger(signalRClientConnection);
            _serverConnectionId = signalRClientConnection.GetConnectionId();
            _renewRequestId = Guid.NewGuid().ToString();
        }

        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // AutoReset is left at its default of true, so this Stop keeps the timer from firing
            // again.
            _timer.Stop();
            
            // If no progress message ever arrived, the timeout selects the DeleteAccountManually
            // message instead of ConnectionLost.
            if(_didWorkstationReply)
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.ConnectionLost"));
            else
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.DeleteAccountManually"));
        }

        public async Task Run(string mobileDeviceId)
        {
            try
            {
                _timer.Elapsed += Timer_Elapsed;

                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                var credentialsToUpdate = await _vscAuthCredentialsService.GetVscCredentials(_enrollParams.Username, _enrollParams.Domain, _enrollParams.WorkstationId, _enrollParams.ServerUrl);

                // The stored credentials' PIN is sent as cachedPassword and their VscName as
                // offlineId.
                string pin = await _vscAuthCredentialsService.GetPinAsync(credentialsToUpdate.Id);

                await _serverMessenger.SendMessage(_enrollParams.WorkstationConnectionId,
                                            new RenewEntraIdVscAuthSharedMessage(senderId: _serverConnectionId,
                                                                              routingId: mobileDeviceId,
                                                                              renewRequestId: _renewRequestId,
                                                                              offlineId: credentialsToUpdate.VscName,
                                                                              cachedPassword: pin,
                                                                              token: _enrollParams.Token),
                                            typeof(RenewEntraIdVscAuthSharedMessage));
                // Started after the send finishes, so time spent on the lookups and the send does
                // not count toward the 20 s.
                _timer.Start();

                // Exceptions that the handlers or the timer set on _tcs are rethrown here to the
                // caller.
                await _tcs.Task;
            }
            finally
            {
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived;
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Stop();
            }
        }

        void ServerMessenger_MessageReceived(object sender, object e)
        {
            if (e is ISharedMessage msg)
            {
                if (msg is RenewVscAuthReplySharedMessage renewVscAuthReply)
                {
                    OnRenewVscAuthReply(renewVscAuthReply);
                }
                else if (msg is RenewInProgressSharedMessage prov)
                {
                    OnProvisioningInProgress(prov);
                }
                else if (msg is CreateCertificateForEntraIdSharedMessage createCertMsg)
                {
                    OnCreateCertificateForEntraId(createCertMsg);
                }
            }
        }

        /// <summary>
        /// This is async void, so every failure is turned into a failed _tcs here. The timer is not
        /// stopped, so the 20 s window keeps running while the certificate is fetched unless a
        /// progress message resets it.
        /// </summary>
        async void OnCreateCertificateForEntraId(CreateCertificateForEntraIdSharedMessage msg)
        {
            try
            {
                // Forwards the tenant id and CSR from the workstation's request to the server.
                var response = await _signalRClientConnection.GetCertificateFromServer(msg.TenantId, msg.CSR);

                if (response == null)
                {
                    // A null response fails the whole renewal, and no reply is sent to the
                    // workstation.
                    _tcs.TrySetException(new LocalizationException("Exception.CertificateRetrieval"));
                    return;
                }

                // The signed certificate and the CA public certificate go back to the workstation
                // connection as the reply.
                await _serverMessenger.SendMessage(_enrollParams.WorkstationConnectionId, new CreateCertificateForEntraIdSharedMessageReply(response.SignedCertificate, response.CaPublicCertificate), typeof(CreateCertificateForEntraIdSharedMessageReply));
            }
            catch (Exception ex)
            {
                _diagnosticService.TrackError(ex);
                // The original exception is only tracked; the caller sees the generic
                // workstation-failed error.
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
            }
        }

        void OnRenewVscAuthReply(RenewVscAuthReplySharedMessage msg)
        {
            // Replies are matched by request id, not by sender.
            if (msg.RenewRequestId == _renewRequestId)
            {
                if (msg.Renewed)
                {
                    this._tcs.TrySetResult(true);
                }
                else
                {
                    // Renewed = false fails the wait with the workstation-failed error.
                    _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
                }
            }
        }

        void OnProvisioningInProgress(RenewInProgressSharedMessage msg)
        {
            if (msg.SenderId == _enrollParams.WorkstationConnectionId)
            {
                _didWorkstationReply = true;

                // Only a running timer is reset. Once it has elapsed and stopped, a late progress
                // message does not re-arm it.
                if (_timer.Enabled)
                {
                    _timer.Stop();
                    _timer.Start();
                }
            }
        }
    }
}
