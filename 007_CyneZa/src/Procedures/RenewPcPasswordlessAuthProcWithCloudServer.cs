using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Models;

namespace CyneZa.Procedures
{
    /// <summary>
    /// RenewPcPasswordlessAuthProcWithHes over the cloud server: the messages go through the
    /// SignalR connection to the workstation's connection id.
    /// </summary>
    class RenewPcPasswordlessAuthProcWithCloudServer
    {
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        readonly IVscWsCredentialsService _vscAuthCredentialsService;
        readonly IServerMessenger _serverMessenger;
        readonly PCPasswordlessAuthEnrollParams _enrollParams;
        readonly System.Timers.Timer _timer = new System.Timers.Timer(20000);
        readonly string _serverConnectionId;
        readonly string _renewRequestId;
        bool _didWorkstationReply;

        public RenewPcPasswordlessAuthProcWithCloudServer(PCPasswordlessAuthEnrollParams pcPasswordlessAuthEnrollParams,
                                                          IVscWsCredentialsService vscAuthCredentialsService,
                                                          SignalRClientConnection signalRClientConnection)
        {
            _enrollParams = pcPasswordlessAuthEnrollParams;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = new ServerMessenger(signalRClientConnection);
            _serverConnectionId = signalRClientConnection.GetConnectionId();
            _renewRequestId = Guid.NewGuid().ToString();
        }

        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _timer.Stop();

            if (_didWorkstationReply)
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.ConnectionLost"));
            else
                _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.DeleteAccountManually"));
        }

        public async Task Run(string certificateTemplateId, string certificateConfig, string mobileDeviceId)
        {
            try
            {
                _timer.Elapsed += Timer_Elapsed;
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                var credentialsToUpdate = await _vscAuthCredentialsService.GetVscCredentials(_enrollParams.Username,
                                    _enrollParams.Domain, _enrollParams.WorkstationId, _enrollParams.ServerUrl);

                var vscAuthPin = await _vscAuthCredentialsService.GetPinAsync(credentialsToUpdate.Id);

                await _serverMessenger.SendMessage(_enrollParams.WorkstationConnectionId,
                                            new RenewVscAuthSharedMessage(_serverConnectionId, mobileDeviceId, _renewRequestId,
                                                                          credentialsToUpdate.VscName, vscAuthPin, certificateTemplateId,
                                                                          certificateConfig, _enrollParams.Token),
                                            typeof(RenewVscAuthSharedMessage));
                _timer.Start();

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
            }
        }

        void OnRenewVscAuthReply(RenewVscAuthReplySharedMessage msg)
        {
            if (msg.RenewRequestId == _renewRequestId)
            {
                if (msg.Renewed)
                    _tcs.TrySetResult(true);
                else
                    _tcs.TrySetException(new LocalizationException("Exception.PCPasswordlessEnroll.WorkstationFailed"));
            }
        }

        void OnProvisioningInProgress(RenewInProgressSharedMessage msg)
        {
            if (msg.SenderId == _enrollParams.WorkstationConnectionId)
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
