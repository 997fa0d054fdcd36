/*
 * Asks a workstation, through the server messenger, to disable virtual smart card authentication
 * for one named card, and reports whether the workstation confirmed it. Run subscribes to incoming
 * messages, sends the disable request and then waits on a TaskCompletionSource. The message
 * handler completes that source only for a reply whose sender is the workstation and whose card
 * name matches. The finally block detaches the handler whether Run succeeds or throws.
 */
using Valvavan.SDK.Communication.Utils;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace CyneZa.Procedures
{
    internal class DisableVscAuthProc
    {
        private readonly IHesMessenger _serverMessenger;
        private readonly ILogger _log;
        private readonly IVscWsCredentialsService _vscAuthCredentialsService;
        private readonly string _workstationId;
        /// <summary>
        /// Set once by the matching reply. A completed source stays completed, so each instance
        /// serves a single Run.
        /// </summary>
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        /// <summary>
        /// Stored before subscribing so the handler can compare each reply against the card name
        /// that was requested.
        /// </summary>
        private string _vscName = string.Empty;

        public DisableVscAuthProc(string workstationId, IVscWsCredentialsService vscAuthCredentialsService, IHesMessenger serverMessenger, ILogger log)
        {
            _workstationId = workstationId;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _serverMessenger = serverMessenger;
            _log = log;

            _serverMessenger.AddTypeToWhitelist(typeof(DisableVscAuthSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(DisableVscAuthReplySharedMessage));
        }

        public async Task<bool> Run(VscWsCredentialsModel credentialsModel, string swVaultId, string mobileDeviceId)
        {
            try
            {
                _vscName = credentialsModel.VscName;
                // Subscribing before sending means a reply that arrives right after the request
                // goes out is not missed.
                _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                try
                {
                    await _serverMessenger.SendMessage(_workstationId, new DisableVscAuthSharedMessage(swVaultId, mobileDeviceId, _vscName));

                    // Waits on the reply with the limit of 10000 passed to TimeoutAfter. Any
                    // exception from sending or waiting is logged below and turned into false.
                    return await DotNETUtils.TimeoutAfter(_tcs.Task, 10000);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex.Message);
                    return false;
                }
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
                if (msg is DisableVscAuthReplySharedMessage msgDisableVscAuthReply)
                {
                    // Replies from other senders or for other card names are ignored. TrySetResult
                    // turns a duplicate reply into a no-op.
                    if (msgDisableVscAuthReply.SenderId == _workstationId && msgDisableVscAuthReply.VscName == _vscName)
                    {
                        _tcs.TrySetResult(true);
                    }
                }
            }
        }
    }
}
