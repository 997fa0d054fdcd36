/*
 * Lets the user pick one of their single sign-on accounts and enrol it on a workstation.
 * OnNavigatingTo receives one of three parameter records, stores it in its own field, and fills
 * Accounts and Title from it. The item command then calls OnItemSelected with the tapped account.
 * OnItemSelected first checks server access for non-Valvavan accounts, then uses whichever
 * parameter field is set to either build a passwordless enrolment operation or open the password
 * credentials page, with errors logged and tracked through OnError.
 */
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Modules.SSO.Models;
using CyneZa.Utils;
using CyneZa.Interfaces.Modules;
using CyneZa.Modules.SSO.Services;
using CyneZa.Localization;
using CyneZa.Pages;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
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
        readonly ILogger<SSOAccountSelectionViewModel> _log;
        private ObservableCollection<SSOAccountModel> _accounts;
        /// <summary>
        /// Only the field matching the navigation parameter's type is set, and none is ever
        /// cleared. OnItemSelected checks them in declaration order, so the first non-null one
        /// decides the enrolment path.
        /// </summary>
        private SSOAccountLinkingToWorkstationParams _ssoAccountLinkingToWorkstationParams;
        private SSOAccountLinkingToEntraIdWorkstationParams _ssoAccountLinkingToEntraIdWorkstationParams;
        private SSOAccountLinkingToWorkstationPCParams _ssoAccountLinkingToWorkstationPCParams;
        string _title;

        public ObservableCollection<SSOAccountModel> Accounts
        {
            get => _accounts;
            set => SetProperty(ref _accounts, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public ICommand ItemSelectedCommand { get; }
        public ICommand CancelCommand { get; }

        public SSOAccountLinkingToWorkstationViewModel(IGenericOperationsFactory genericOperationsFactory, INavigationService navigationService,
            IDiagnosticService diagnosticService, ISSOAccountSynchronizationService ssoAccountSynchronizationService,
            IToastsManager toastsManager, IPopUpsManager popUpsManager, ILogger<SSOAccountSelectionViewModel> log)
        {
            _genericOperationsFactory = genericOperationsFactory;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _toastsManager = toastsManager;
            _popUpsManager = popUpsManager;
            _log = log;

            CancelCommand = new Command(async () => await Cancel());

            // The selection runs on the thread pool through Task.Run and is not awaited, so the
            // command returns at once. OnItemSelected catches its own exceptions because nothing
            // observes the task.
            ItemSelectedCommand = new Command((account) => Task.Run(() => OnItemSelected((SSOAccountModel)account)));
        }

        async Task OnItemSelected(SSOAccountModel account)
        {
            try
            {
                // Valvavan accounts skip the server access check and go straight to enrolment; all
                // other accounts must pass it first.
                if (!account.IsValvavanSSOAccount)
                {
                    // The popup is closed in the finally block, so it goes away on success, on a
                    // failed check and on the early return alike.
                    await _popUpsManager.ShowLoadingPopup();

                    try
                    {
                        // The wrapped call reports success only if VerifyAccountAccessAsync
                        // completes without throwing; OnError and a server action handler bound to
                        // this account's Id are handed over for failures.
                        var result = await ErrorsHandler.HandleCloudServerOperationErrors(
                            async () =>
                            {
                                await _ssoAccountSynchronizationService.VerifyAccountAccessAsync(account.Id, account.ServerName);
                                return new OperationResult(true, string.Empty, 0);
                            },
                            OnError,
                            (ex) => OnServerActionExceptionAsync(ex, account.Id)
                        );

                        if (!result.Success)
                        {
                            // A failed check shows its title in an error toast for 3000 ms and
                            // stops here, so no enrolment starts.
                            _toastsManager.ShowErrorToast(result.ResultTitle, string.Empty, false, 3000);
                            return;
                        }
                    }
                    finally
                    {
                        await _popUpsManager.CloseLoadingPopup();
                    }
                }

                // Stays null on the password branch, which navigates by itself, so only the two
                // passwordless branches reach the generic operation page below.
                GenericOperationModel genericOperation = null;

                if (_ssoAccountLinkingToWorkstationParams != null)
                {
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
                        _ssoAccountLinkingToWorkstationParams.WorkstationServerConnectionId
                        );
                }
                else if (_ssoAccountLinkingToEntraIdWorkstationParams != null)
                {
                    // Same as the branch above, but without a full domain.
                    genericOperation = _genericOperationsFactory.CreatePCEntraIdPasswordlessAuthEnrollModel(
                        account,
                        _ssoAccountLinkingToEntraIdWorkstationParams.WorkstationId,
                        _ssoAccountLinkingToEntraIdWorkstationParams.DesktopName,
                        _ssoAccountLinkingToEntraIdWorkstationParams.Token,
                        _ssoAccountLinkingToEntraIdWorkstationParams.Username,
                        _ssoAccountLinkingToEntraIdWorkstationParams.Domain,
                        _ssoAccountLinkingToEntraIdWorkstationParams.IsRenew,
                        _ssoAccountLinkingToEntraIdWorkstationParams.ServerUrl,
                        _ssoAccountLinkingToEntraIdWorkstationParams.WorkstationServerConnectionId
                        );
                }
                else if (_ssoAccountLinkingToWorkstationPCParams != null)
                {
                    // The password path opens the credentials page with a params object instead of
                    // a generic operation, and this page is not closed afterwards.
                    var param = new PCPasswordAuthEnrollParams(account, _ssoAccountLinkingToWorkstationPCParams.WorkstationId,
                        _ssoAccountLinkingToWorkstationPCParams.WorkstationName, _ssoAccountLinkingToWorkstationPCParams.Username,
                        _ssoAccountLinkingToWorkstationPCParams.Domain, _ssoAccountLinkingToWorkstationPCParams.AccountType,
                        _ssoAccountLinkingToWorkstationPCParams.ServerUrl, _ssoAccountLinkingToWorkstationPCParams.ConnectionId);

                    await _navigationService.NavigateToPage<CreateNewPACredentialsPage>(param, true, false);
                }

                if (genericOperation != null)
                {
                    // The flag is set before navigating so the operation page receives it along
                    // with the model.
                    genericOperation.StartImmediately = true;
                    await _navigationService.NavigateToPage<GenericOperationPage>(genericOperation, true, false);
                    // The linking page is closed only after the operation page has been opened.
                    await _navigationService.Close<SSOAccountLinkingToWorkstationPage>(true);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including those from navigation or the popups, is only logged and
                // tracked; the user sees no message.
                OnError(ex);
            }
        }

        private async Task OnServerActionExceptionAsync(ServerActionException ex, string accountId)
        {
            // Without an account Id the synchronization service is never asked to handle the
            // error.
            if (string.IsNullOrEmpty(accountId))
            {
                return;
            }

            var handled = await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId);

            // Only a handled mobile_not_found error sends the user back to the root page; other
            // codes leave navigation unchanged.
            if (ex.ErrorCode == "mobile_not_found" && handled)
            {
                await _navigationService.NavigateToRootPage();
            }
        }

        void OnError(Exception ex)
        {
            // The logger is null-checked, the diagnostic service is not.
            _log?.LogError(ex.Message);
            _diagnosticService.TrackError(ex);
        }

        async Task Cancel()
        {
            await _navigationService.NavigateBack();
        }

        /// <summary>
        /// Each of the three parameter types is matched on its own; an unknown type sets nothing
        /// and leaves Accounts and Title unchanged before the base call.
        /// </summary>
        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is SSOAccountLinkingToWorkstationParams)
            {
                _ssoAccountLinkingToWorkstationParams = parameter as SSOAccountLinkingToWorkstationParams;
                // Accounts are listed newest first: accounts created on days 3, 1 and 2 appear as
                // 3, 2, 1. The lazy ordering is enumerated when the ObservableCollection is built.
                var sortedAccounts = _ssoAccountLinkingToWorkstationParams.SSOAccountModels.OrderByDescending(c => c.CreatedDateTime);
                Accounts = new ObservableCollection<SSOAccountModel>(sortedAccounts);

                // Only the host part of ServerUrl fills the localized title, so scheme, port and
                // path are dropped; an invalid or relative URL makes the Uri constructor throw
                // here.
                Title = string.Format(
                    LocalizedResources.Instance["SSOAccountLinkingToWorkstationPage.Title"],
                    new Uri(_ssoAccountLinkingToWorkstationParams.ServerUrl).Host);
            }

            if (parameter is SSOAccountLinkingToEntraIdWorkstationParams)
            {
                _ssoAccountLinkingToEntraIdWorkstationParams = parameter as SSOAccountLinkingToEntraIdWorkstationParams;
                var sortedAccounts = _ssoAccountLinkingToEntraIdWorkstationParams.SSOAccountModels.OrderByDescending(c => c.CreatedDateTime);
                Accounts = new ObservableCollection<SSOAccountModel>(sortedAccounts);

                Title = string.Format(
                    LocalizedResources.Instance["SSOAccountLinkingToWorkstationPage.Title"],
                    new Uri(_ssoAccountLinkingToEntraIdWorkstationParams.ServerUrl).Host);
            }

            if (parameter is SSOAccountLinkingToWorkstationPCParams)
            {
                _ssoAccountLinkingToWorkstationPCParams = parameter as SSOAccountLinkingToWorkstationPCParams;
                // Same sorting and title rule as the other two parameter types.
                var sortedAccounts = _ssoAccountLinkingToWorkstationPCParams.SSOAccountModels.OrderByDescending(c => c.CreatedDateTime);
                Accounts = new ObservableCollection<SSOAccountModel>(sortedAccounts);

                Title = string.Format(
                    LocalizedResources.Instance["SSOAccountLinkingToWorkstationPage.Title"],
                    new Uri(_ssoAccountLinkingToWorkstationPCParams.ServerUrl).Host);
            }

            return base.OnNavigatingTo(parameter);
        }
    }
}
