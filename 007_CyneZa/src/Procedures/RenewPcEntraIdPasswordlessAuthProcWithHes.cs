/*
 * Renews the stored virtual smart card credential for Entra ID passwordless sign-in by messaging
 * the target workstation and waiting for its answer. Run attaches the message and timer handlers,
 * loads the stored credentials and PIN, and sends a renew request tagged with a fresh request id.
 * It then awaits a shared TaskCompletionSource. The message handlers complete it, forward
 * certificate signing requests to the server connection, or restart the 20-second timeout when the
 * workstation reports progress. The finally block detaches both handlers and disposes the timer.
 */
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using System.Threading.Tasks;
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using Valvavan.SharedMessages.VscProvisioning.EntraId;

namespace CyneZa.Procedures
{
    class RenewPcEntraIdPasswordlessAuthProcWithHes
    {
        /// <summary>
        /// The timer and the message handlers can each complete this. TrySet calls turn every
        /// completion after the first into a no-op, so whichever acts first decides the outcome.
        /// </summary>
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        /// <summary>
        /// The interval is 20000 ms. Run fails if 20 seconds pass without a progress message from
        /// the workstation.
        /// </summary>
        readonly Timer _timer = new Timer(20000);
        readonly IVscWsCredentialsService _vscAuthCredentialsService;
        readonly IHesMessenger _serverMessenger;
        readonly IDiagnosticService _diagnosticService;
        readonly HesMobileConnection _connection;
        readonly PCEntraIdPasswordlessAuthEnrollParams _enrollParams;
        /// <summary>
        /// A new GUID per instance. A reply carrying a different id is ignored, so it cannot
        /// complete this renewal.
        /// </summary>
        readonly string _renewRequestId;
        /// <summary>
        /// Set by the first progress message from the workstation. It chooses which timeout error
        /// is reported.
        /// </summary>
        bool _didWorkstationReply;

        public RenewPcEntraIdPasswordlessAuthProcWithHes(PCEntraIdPasswordlessAuthEnrollParams pcPasswordlessAuthEnrollParams,
                                                         IVscWsCredentialsService vscAuthCredentialsService,
                                                         HesMobileConnection connection,
                                                         IHesMessenger serverMessenger,
                                                         IDiagnosticService diagnosticService)
        {
            _enrollParams = pcPasswordlessAuthEnrollParams;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _connection = connection;
            _serverMessenger = serverMessenger;
            _diagnosticService = diagnosticService;

            // Registers with the messenger every message type that this procedure sends or
            // handles.
            _serverMessenger.AddTypeToWhitelist(typeof(RenewEntraIdVscAuthSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(CreateCertificateForEntraIdSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(RenewVscAuthReplySharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(RenewInProgressSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(CreateCertificateForEntraIdSharedMessageReply));
            _renewRequestId = Guid.NewGuid().ToString();
        }

        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();

            // If the workstation sent progress before the timeout, the error uses the
            // ConnectionLost key. Otherwise it uses the DeleteAccountManually key.
            if (_didWorkstationReply)
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.ConnectionLost"));
            else
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.DeleteAccountManually"));
        }

        public async Task Run(string swVaultId, string mobileDeviceId)
        {
            try
            {
                // The handlers are attached before the request is sent, so a quick answer is not
                // missed.
                _timer.Elapsed += Timer_Elapsed;
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                var credentialsToUpdate = await _vscAuthCredentialsService
                    .GetVscCredentials(_enrollParams.Username, _enrollParams.Domain, _enrollParams.WorkstationId, _enrollParams.ServerUrl);

                string pin = await _vscAuthCredentialsService.GetPinAsync(credentialsToUpdate.Id);

                await _serverMessenger.SendMessage(_enrollParams.WorkstationId, new RenewEntraIdVscAuthSharedMessage(swVaultId, mobileDeviceId, _renewRequestId,
                    credentialsToUpdate.VscName, pin, _enrollParams.Token));

                // The timer starts only after the send. The credential and PIN lookups therefore
                // do not count against the 20 seconds.
                _timer.Start();
                // Returns only when a matching reply has Renewed set. Otherwise it throws the
                // LocalizationException set by a handler or by the timer.
                await _tcs.Task;
            }
            finally
            {
                // Runs after success, failure, or an exception from the lookups or the send, so no
                // handler stays attached to the shared messenger.
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived;
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Stop();
                _timer.Dispose();
            }
        }

        void ServerMessenger_MessageReceived(object sender, object e)
        {
            if (e is ISharedMessage msg)
            {
                if (msg is RenewVscAuthReplySharedMessage renewReply)
                    OnRenewVscAuthReply(renewReply);
                else if (msg is RenewInProgressSharedMessage inProgress)
                    OnProvisioningInProgress(inProgress);
                else if (msg is CreateCertificateForEntraIdSharedMessage createCertMsg)
                    OnCreateCertificateForEntraId(createCertMsg);
            }
        }

        /// <summary>
        /// This method is async void, so nothing awaits it. The catch logs any exception and fails
        /// the pending task instead.
        /// </summary>
        async void OnCreateCertificateForEntraId(CreateCertificateForEntraIdSharedMessage msg)
        {
            try
            {
                var signedResponse = await _connection.GetCertificateFromServer(msg.TenantId, msg.CSR);
                // A null response from the server fails the procedure with the
                // CertificateRetrieval key.
                if (signedResponse == null)
                {
                    _tcs.TrySetException(new LocalizationException("Exception.CertificateRetrieval"));
                    return;
                }
                var responseMessage = new CreateCertificateForEntraIdSharedMessageReply(signedResponse.SignedCertificate,
                    signedResponse.CaPublicCertificate);
                // Sends the signed certificate and the CA public certificate back to the
                // workstation that requested them.
                await _serverMessenger.SendMessage(_enrollParams.WorkstationId, responseMessage);
            }
            catch (Exception e)
            {
                _diagnosticService.TrackError(e, null);
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
            }
        }

        void OnRenewVscAuthReply(RenewVscAuthReplySharedMessage msg)
        {
            if (msg.RenewRequestId == _renewRequestId)
            {
                // If Renewed is false, the procedure fails with the WorkstationFailed key.
                if (msg.Renewed)
                    _tcs.TrySetResult(true);
                else
                    _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
            }
        }

        void OnProvisioningInProgress(RenewInProgressSharedMessage msg)
        {
            // Only progress messages from the target workstation are counted.
            if (msg.SenderId == _enrollParams.WorkstationId)
            {
                _didWorkstationReply = true;
                // Stop followed by Start resets the countdown to a full 20 seconds. The Enabled
                // check ensures that a progress message arriving before Run starts the timer, or
                // after the timer has fired, does not start it.
                if (_timer.Enabled)
                {
                    _timer.Stop();
                    _timer.Start();
                }
            }
        }
    }
}
