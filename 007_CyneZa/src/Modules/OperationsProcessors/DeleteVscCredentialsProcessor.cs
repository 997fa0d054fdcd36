/*
 * Deletes one workstation credential entry as a confirmable operation and reports the outcome.
 * GetModel wraps Start and OnSuccess into a GenericOperationModel, so nothing is deleted until
 * that operation runs. Start deletes the entry through the credentials service first. For
 * cloud-server entries it then only tries to disconnect the Bluetooth device. For other entries it
 * resolves the SSO account, disables the credential on the server, tracks the event and drops the
 * server connection. Exceptions go to the shared server-error handler, with OnError logging and
 * reporting them.
 */
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using CyneZa.Procedures;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneZa.Modules.OperationsProcessors
{
    class DeleteVscCredentialsProcessor
    {
        readonly IVscWsCredentialsService _credentialsService;
        readonly IHesConnectionsManager _hesConnectionsManager;
        readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        readonly Valvavan.BLE.Mobile.BluetoothService _bluetoothService;
        readonly IPhoneInfoService _phoneInfoService;
        readonly IDiagnosticService _diagnosticService;
        readonly INavigationService _navigationService;
        readonly ILogger _log;

        public DeleteVscCredentialsProcessor(INavigationService navigationService,
                                             IVscWsCredentialsService credentialsService,
                                             IHesConnectionsManager hesConnectionsManager,
                                             IValvavanSSOAccountService valvavanSSOAccountService,
                                             Valvavan.BLE.Mobile.BluetoothService bluetoothService,
                                             IPhoneInfoService phoneInfoService,
                                             IDiagnosticService diagnosticService,
                                             ILogger log)
        {
            _navigationService = navigationService;
            _credentialsService = credentialsService;
            _hesConnectionsManager = hesConnectionsManager;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _bluetoothService = bluetoothService;
            _phoneInfoService = phoneInfoService;
            _diagnosticService = diagnosticService;
            _log = log;
        }

        /// <summary>
        /// The lambda captures credentialsModel and workstationId, so Start later runs against
        /// these exact objects; the model shows the user name with a localized confirmation text.
        /// </summary>
        public GenericOperationModel GetModel(VscWsCredentialsModel credentialsModel, string workstationId)
        {
            return new GenericOperationModel(credentialsModel.UserName,
                                             LocalizedResources.Instance["Label.DeleteConfirmationPage.Content"],
                                             () => Start(credentialsModel, workstationId),
                                             OnSuccess);
        }

        async Task OnSuccess()
        {
            // The credentials page is closed before stepping back from the confirmation page.
            await _navigationService.Close<VscCredentialsInfoPage>(true);
            await _navigationService.NavigateBack();
        }

        /// <summary>
        /// Local deletion comes before the account lookup and the server call, so an exception from
        /// either still leaves the entry already deleted from the phone.
        /// </summary>
        async Task<OperationResult> Start(VscWsCredentialsModel credentialsModel, string workstationId)
        {
            return await ErrorsHandler.HandleHesServerOperationErrors(
                operation: async () =>
                {
                    // remove from phone
                    await _credentialsService.DeleteVscCredentialsAsync(credentialsModel);

                    // Cloud-server entries stop here: there is no account lookup, server
                    // procedure, event tracking or connection removal, and the success message
                    // shows for 3000 ms.
                    if (credentialsModel.IsCloudServer)
                    {
                        // disconnect ble device if it is connected
                        await DisconnectBleDeviceIfNeeded(workstationId);

                        return new OperationResult(true, LocalizedResources.Instance["Label.DeleteConfirmationPage.Result.Success"], resultDisplayTimeout: 3000);
                    }

                    // remove from server
                    ValvavanSSOAccountModel? ssoAccountModel;
                    // Both branches give the same result. An account is found, or a
                    // LocalizationException with the authorization key is thrown and ends up in
                    // the error handler.
                    if (string.IsNullOrEmpty(credentialsModel.V3SSOAccountId))
                    {
                        // old data - find account by server url
                        var ssoAccounts = await _valvavanSSOAccountService.GetAllIncludingMigrated();
                        ssoAccountModel = ssoAccounts.FirstOrDefault(a => a.ServerUrl == credentialsModel.ServerUrl);
                        if (ssoAccountModel == null)
                        {
                            throw new LocalizationException("Toast.Error.Authorization");
                        }
                    }
                    else
                    {
                        ssoAccountModel = await _valvavanSSOAccountService.GetByIdOrNull(credentialsModel.V3SSOAccountId);
                        if (ssoAccountModel == null)
                        {
                            throw new LocalizationException("Toast.Error.Authorization");
                        }
                    }

                    var serverMessenger = await _hesConnectionsManager.GetServerMessenger(ssoAccountModel);
                    var phoneId = _phoneInfoService.GetId();
                    var procedure = new DisableVscAuthProc(workstationId, _credentialsService, serverMessenger, _log);
                    // The null-forgiving operator is backed by the checks above: both branches
                    // throw before this line when no account was found.
                    bool removedFromServer = await procedure.Run(credentialsModel, ssoAccountModel!.SwVaultId, phoneId);
                    // The procedure's result picks the message. True means removed on the server
                    // as well. False means removed from the phone only, shown with a separate
                    // localized text.
                    string successMessage = removedFromServer ? LocalizedResources.Instance["Label.DeleteConfirmationPage.Result.Success"]
                                                              : LocalizedResources.Instance["Label.DeleteConfirmationPage.Result.LocalOnlySuccess"];
                    // The local-only outcome stays on screen longer (5000 ms against 3000 ms), and
                    // the value is passed as resultDisplayTimeout.
                    int vibrateTimeMs = removedFromServer ? 3000 : 5000;

                    _diagnosticService.TrackEvent("DeletedWsAccount");

                    // For old entries without an account id, an empty or null V3SSOAccountId is
                    // passed here together with the server URL.
                    await _hesConnectionsManager.RemoveConnection(credentialsModel.ServerUrl, credentialsModel.V3SSOAccountId);

                    return new OperationResult(true, successMessage, resultDisplayTimeout: vibrateTimeMs);
                },
            onError: OnError);
        }

        /// <summary>
        /// Failures here never fail the deletion. For example, a workstationId that isn't a GUID
        /// makes Guid.Parse throw, and that is only logged.
        /// </summary>
        async Task DisconnectBleDeviceIfNeeded(string workstationId)
        {
            try
            {
                var connectionId = Guid.Parse(workstationId);
                if (_bluetoothService.IsConnectedToDevice(connectionId))
                {
                    _log.LogInformation("Disconnecting BLE device because VSC credentials are deleted");
                    await _bluetoothService.DisconnectAsync(connectionId);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Exception when trying to disconnect BLE device after VSC credentials deletion");
            }
        }

        /// <summary>
        /// Records the exception message and full type name as properties, so reported errors can
        /// be grouped by exception type.
        /// </summary>
        void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to delete VSC credentials");
            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("Message", ex.Message);
            properties.Add("ErrorType", ex.GetType().FullName);
            _diagnosticService.TrackError(ex, properties);
        }
    }
}
