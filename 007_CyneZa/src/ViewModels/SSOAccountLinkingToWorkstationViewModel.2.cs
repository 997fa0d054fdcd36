/*
 * Lets the user choose which SSO account to link to a workstation, then starts the matching
 * enrollment flow. OnNavigatingTo receives one of three parameter records. It stores that record,
 * fills Accounts newest first and builds the title from the server host. When an account is
 * picked, OnItemSelected runs on a background task. For accounts that are not Valvavan SSO
 * accounts, it first checks access on the server while a loading popup is shown. It then uses
 * whichever stored record is non-null: it either opens GenericOperationPage with an enrollment
 * operation and closes this page, or opens CreateNewPACredentialsPage. Errors are logged and sent
 * to the diagnostic service.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace CyneZa.ViewModels
{
    public class SSOAccountLinkingToWorkstationViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IDiagnosticService _diagnosticService;
        readonly IGenericOperationsFactory _genericOperationsFactory;
        readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        readonly IToastsManager _toastsManager;
        readonly IPopUpsManager _popUpsManager;
        readonly ILogger<SSOAccountSelectionViewModel>? _log;

        //Variables
        private ObservableCollection<SSOAccountModel>? _accounts;
        /// <summary>
        /// OnNavigatingTo assigns only the record whose type matches the navigation parameter.
        /// OnItemSelected checks these three fields in declaration order and uses the first
        /// non-null one.
        /// </summary>
        SSOAccountLinkingToWorkstationParams? _ssoAccountLinkingToWorkstationParams;
        SSOAccountLinkingToEntraIdWorkstationParams? _ssoAccountLinkingToEntraIdWorkstationParams;
        SSOAccountLinkingToWorkstationPCParams? _ssoAccountLinkingToWorkstationPCParams;

        private string? _title;

        public ObservableCollection<SSOAccountModel>? Accounts
        {
            get => _accounts;
            set => SetProperty(ref _accounts, value);
        }

        public string? Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public ICommand ItemSelectedCommand { get; }

        public ICommand CancelCommand { get; }

        public SSOAccountLinkingToWorkstationViewModel(IGenericOperationsFactory genericOperationsFactory,
                                                       INavigationService navigationService, 
                                                       IDiagnosticService diagnosticService,
                                                       ISSOAccountSynchronizationService ssoAccountSynchronizationService,
                                                       IToastsManager toastsManager,
                                                       IPopUpsManager popUpsManager,
                                                       ILogger<SSOAccountSelectionViewModel> log)
        {
            _genericOperationsFactory = genericOperationsFactory;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _toastsManager = toastsManager;
            _popUpsManager = popUpsManager;
            _log = log;

            // Cancel only navigates back; it leaves the stored parameters and Accounts as they
            // are.
            CancelCommand = new Command(async () => await Cancel());
            // The command parameter is cast to SSOAccountModel inside Task.Run. The command
            // therefore returns without awaiting the selection work, and OnItemSelected catches
            // its own exceptions.
            ItemSelectedCommand = new Command(account => Task.Run(() => OnItemSelected((SSOAccountModel)account)));
        }

        async Task OnItemSelected(SSOAccountModel account)
        {
            try
            {
                // Only non-Valvavan accounts are verified on the server; Valvavan accounts go
                // straight to building the operation.
                if (!account.IsValvavanSSOAccount)
                {
                    await _popUpsManager.ShowLoadingPopup();

                    try
                    {
                        // The action reports success only when VerifyAccountAccessAsync completes.
                        // How a thrown error becomes a failed OperationResult is decided by
                        // ErrorsHandler, which is given OnError and the server-action callback for
                        // this account id.
                        var verifyAccountAccessResult = await ErrorsHandler.HandleCloudServerOperationErrors(
                        action: async () =>
                        {
                            await _ssoAccountSynchronizationService.VerifyAccountAccessAsync(account.Id, account.ServerName);

                            return new OperationResult(true);
                        },
                        onError: OnError,
                        handleServerActionExceptionAsync: (ex) => OnServerActionExceptionAsync(ex, account.Id));

                        // A failed check shows ResultTitle as a toast and stops with no
                        // navigation. The finally block still closes the popup.
                        if (!verifyAccountAccessResult.Success)
                        {
                            _toastsManager.ShowErrorToast(verifyAccountAccessResult.ResultTitle);
                            return;
                        }
                    }
                    finally
                    {
                        // Placed in finally so the loading popup closes on success, on the early
                        // return and on an exception.
                        await _popUpsManager.CloseLoadingPopup();
                    }
                }

                // Stays null in the PC-credentials branch, so only the two passwordless branches
                // reach GenericOperationPage.
                GenericOperationModel? genericOperation = null;

                if (_ssoAccountLinkingToWorkstationParams is not null)
                {
                    // Only this variant passes FullDomain; the Entra ID variant below has no such
                    // argument.
                    genericOperation = _genericOperationsFactory.CreatePCPasswordlessAuthEnrollModel(
                            account,
                            _ssoAccountLinkingToWorkstationParams.WorkstationId,
                            _ssoAccountLinkingToWorkstationParams.DesktopName,
                            _ssoAccountLinkingToWorkstationParams.Token,
                            _ssoAccountLinkingToWorkstationParams.Username,
                            _ssoAccountLinkingToWorkstationParams.Domain,
                            _ssoAccountLinkingToWorkstationParams.FullDomain,
                            _ssoAccountLinkingToWorkstationParams.IsRenew,
                            _ssoAccountLinkingToWorkstationParams.ServerUrl,
                            _ssoAccountLinkingToWorkstationParams.WorkstationServerConnectionId);
                }
                else if (_ssoAccountLinkingToEntraIdWorkstationParams is not null)
                {
                    genericOperation = _genericOperationsFactory.CreatePCEntraIdPasswordlessAuthEnrollModel(
                            account,
                            _ssoAccountLinkingToEntraIdWorkstationParams.WorkstationId,
                            _ssoAccountLinkingToEntraIdWorkstationParams.DesktopName,
                            _ssoAccountLinkingToEntraIdWorkstationParams.Token,
                            _ssoAccountLinkingToEntraIdWorkstationParams.Username,
                            _ssoAccountLinkingToEntraIdWorkstationParams.Domain,
                            _ssoAccountLinkingToEntraIdWorkstationParams.IsRenew,
                            _ssoAccountLinkingToEntraIdWorkstationParams.ServerUrl,
                            _ssoAccountLinkingToEntraIdWorkstationParams.WorkstationServerConnectionId);
                }
                else if (_ssoAccountLinkingToWorkstationPCParams is not null)
                {
                    // This branch does not build a generic operation. It goes straight to the
                    // credentials page and leaves this page open.
                    PCPasswordAuthEnrollParams param = new (
                        account,
                        _ssoAccountLinkingToWorkstationPCParams.WorkstationId,
                        _ssoAccountLinkingToWorkstationPCParams.WorkstationName,
                        _ssoAccountLinkingToWorkstationPCParams.Username,
                        _ssoAccountLinkingToWorkstationPCParams.Domain,
                        _ssoAccountLinkingToWorkstationPCParams.AccountType,
                        _ssoAccountLinkingToWorkstationPCParams.ServerUrl,
                        _ssoAccountLinkingToWorkstationPCParams.ConnectionId);

                    await _navigationService.NavigateToPage<CreateNewPACredentialsPage>(param, true, false);
                }

                if (genericOperation != null)
                {
                    // The flag is set before navigation, so GenericOperationPage receives the
                    // model with it already set.
                    genericOperation.StartImmediately = true;
                    await _navigationService.NavigateToPage<GenericOperationPage>(genericOperation, true, false);
                    // This page is closed only after the operation page has been pushed, so the
                    // list is not returned to from there.
                    await _navigationService.Close<SSOAccountLinkingToWorkstationPage>(true);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by navigation, is logged and tracked here,
                // and no toast is shown.
                OnError(ex);
            }
        }

        /// <summary>
        /// Callback that ErrorsHandler invokes for server action errors. An empty account id
        /// returns without asking the synchronization service to handle anything.
        /// </summary>
        async Task OnServerActionExceptionAsync(ServerActionException ex, string accountId)
        {
            if (string.IsNullOrEmpty(accountId))
                return;

            bool isErrorHandled = await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId);

            // Navigation to the root happens only for the "mobile_not_found" code and only when
            // the service reports it handled the error; other codes stay on this page.
            if (ex.ErrorCode == "mobile_not_found" && isErrorHandled)
            {
                await _navigationService.NavigateToRootPage();
            }
        }

        /// <summary>
        /// Logs only the exception message, while the full exception object goes to the diagnostic
        /// service.
        /// </summary>
        void OnError(Exception ex)
        {
            _log?.LogError(ex.Message);
            _diagnosticService.TrackError(ex);
        }

        async Task Cancel()
        {
            await _navigationService.NavigateBack();
        }

        /// <summary>
        /// Three independent type checks store the parameter and refresh the list. Items are sorted
        /// by CreatedDateTime descending, so accounts created on days 1, 3 and 2 are shown as 3, 2,
        /// 1. The title takes the host of ServerUrl, with no scheme, port or path. new Uri throws
        /// UriFormatException if ServerUrl is not an absolute URI.
        /// </summary>
        public override Task OnNavigatingTo(object parameter)
        {            
            if(parameter is SSOAccountLinkingToWorkstationParams)
            {
                _ssoAccountLinkingToWorkstationParams = parameter as SSOAccountLinkingToWorkstationParams;
                var items = _ssoAccountLinkingToWorkstationParams!.SSOAccountModels.OrderByDescending(c => c.CreatedDateTime);
                Accounts = new ObservableCollection<SSOAccountModel>(items!);
                Title = string.Format(LocalizedResources.Instance["SSOAccountLinkingToWorkstationPage.Title"], new Uri(_ssoAccountLinkingToWorkstationParams.ServerUrl).Host);
            }

            if (parameter is SSOAccountLinkingToEntraIdWorkstationParams)
            {
                _ssoAccountLinkingToEntraIdWorkstationParams = parameter as SSOAccountLinkingToEntraIdWorkstationParams;
                var items = _ssoAccountLinkingToEntraIdWorkstationParams!.SSOAccountModels.OrderByDescending(c => c.CreatedDateTime);
                Accounts = new ObservableCollection<SSOAccountModel>(items!);
                Title = string.Format(LocalizedResources.Instance["SSOAccountLinkingToWorkstationPage.Title"], new Uri(_ssoAccountLinkingToEntraIdWorkstationParams.ServerUrl).Host);
            }

            if (parameter is SSOAccountLinkingToWorkstationPCParams)
            {
                _ssoAccountLinkingToWorkstationPCParams = parameter as SSOAccountLinkingToWorkstationPCParams;
                var items = _ssoAccountLinkingToWorkstationPCParams!.SSOAccountModels.OrderByDescending(c => c.CreatedDateTime);
                Accounts = new ObservableCollection<SSOAccountModel>(items!);
                Title = string.Format(LocalizedResources.Instance["SSOAccountLinkingToWorkstationPage.Title"], new Uri(_ssoAccountLinkingToWorkstationPCParams.ServerUrl).Host);
            }

            // The base implementation runs after the fields, Accounts and Title are set.
            return base.OnNavigatingTo(parameter);
        }
    }
}
