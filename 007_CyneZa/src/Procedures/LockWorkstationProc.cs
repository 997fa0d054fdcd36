/*
 * Asks a workstation, through the Hes messenger, to lock its session, and reports the result to
 * the user. Run shows a loading popup, sends a lock request tagged with an id created for this
 * instance, and waits up to 10 s for a lock-result message carrying that id. Popups are closed
 * before any toast is shown. Each failure is logged and tracked through OnError, then shown as an
 * error toast whose text depends on the exception type.
 */
using Microsoft.Extensions.Logging;
using Valvavan.SDK.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Modules;
using CyneZa.Localization;
using CyneZa.Utils;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.Logon;
using CyneZa.Interfaces.Services;
using Valvavan.SDK.Communication.Utils;

namespace CyneZa.Procedures
{
    class LockWorkstationProc
    {
        /// <summary>
        /// Set to true by the handler when a lock result for this request arrives.
        /// </summary>
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        readonly IHesMessenger _serverMessenger;
        readonly IToastsManager _toastsManager;
        readonly IPopUpsManager _popUpsManager;
        readonly IDiagnosticService _diagnosticService;
        readonly ILogger _logger;

        readonly string _workstationId;
        readonly string _lockRequestId;

        public LockWorkstationProc(string workstationId, IHesMessenger serverMessenger, IToastsManager toastsManager, IPopUpsManager popUpsManager, IDiagnosticService diagnosticService, ILogger logger)
        {
            _workstationId = workstationId;
            _serverMessenger = serverMessenger;
            _toastsManager = toastsManager;
            _popUpsManager = popUpsManager;
            _diagnosticService = diagnosticService;
            _logger = logger;

            // Both the outgoing request type and the expected reply type are registered with the
            // messenger before any message is sent.
            _serverMessenger.AddTypeToWhitelist(typeof(LockSessionSharedMessage));
            _serverMessenger.AddTypeToWhitelist(typeof(LockResultSharedMessage));

            // A new GUID for each instance, so the handler can tell this request's result from the
            // results of other requests.
            _lockRequestId = Guid.NewGuid().ToString();
        }

        public async Task Run(string swVaultId)
        {
            try
            {
                bool result = false;
                try
                {
                    await _popUpsManager.ShowLoadingPopup();
                    // Attached before the send so an early result is not missed; the outer finally
                    // detaches it.
                    _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;

                    await _serverMessenger.SendMessage(_workstationId, new LockSessionSharedMessage(swVaultId, _lockRequestId));
                    // Waits at most 10000 ms (10 s) for the handler to set _tcs.
                    result = await _tcs.Task.TimeoutAfter(10000);
                }
                finally
                {
                    // Closes the loading popup on every path, before any toast is shown.
                    await _popUpsManager.CloseAllPopups();
                }

                if (result)
                {
                    _toastsManager.ShowSuccessToast(LocalizedResources.Instance["Toast.Success.Locked"], 3000);
                    _diagnosticService.TrackEvent("SuccessfulWsLock");
                }
                else
                {
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.Failed"], "", false, 3000);
                }
            }
            catch (TimeoutException ex)
            {
                OnError(ex);
                _toastsManager.ShowErrorToast( LocalizedResources.Instance["ServerException.NoConnectionWithWorkstation"], "", false, 3000);
            }
            catch (HesException ex)
            {
                OnError(ex);

                // The toast text for a HesException comes from the helper rather than from
                // ex.Message.
                var message = ErrorMessageHelper.GetMessageFromHesException(ex);
                _toastsManager.ShowErrorToast(message, "", false, 3000);
            }
            catch (ValvavanException ex) when (ex.ErrorCode == ValvavanErrorCode.HesNotConnected)
            {
                OnError(ex);
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["ValvavanException.ServerNotConnected"], "", false, 3000);
                // The outer finally still runs after this return, so the handler is detached and
                // popups are closed.
                return;
            }
            catch (Exception ex)
            {
                OnError(ex);
                _toastsManager.ShowErrorToast(ex.Message, "", false, 3000);
            }
            finally
            {
                _serverMessenger.MessageReceived -= ServerMessenger_MessageReceived;
                await _popUpsManager.CloseAllPopups();
            }
        }

        void ServerMessenger_MessageReceived(object sender, object e)
        {
            if (e is ISharedMessage sharedMsg)
            {
                // Only the request id is checked; the rest of the result message is not read.
                if (sharedMsg is LockResultSharedMessage resultMsg && resultMsg.LockRequestId == _lockRequestId)
                {
                    this._tcs.TrySetResult(true);
                }
            }
        }

        void OnError(Exception ex)
        {
            // Only the message text is logged; the full exception goes to the diagnostic service.
            _logger.LogError(ex.Message);
            _diagnosticService.TrackError(ex);
        }
    }
}
