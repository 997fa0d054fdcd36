/*
 * Turns one of three kinds of navigation parameter into a list of accounts to pick from, then
 * starts the matching sign-in operation for the chosen one. OnNavigatingTo must run first: it
 * stores the parameter object and sets the flags that OnItemSelected later reads to choose a
 * branch. Current credentials go to StartV4SSOAuthorizationAsync, which loads the stored
 * credential and opens a GenericOperationPage with an authorization operation. Legacy accounts
 * open a legacy auth operation, or a migration operation in the unified flow. Failures during
 * selection are logged and sent to the diagnostic service, not shown to the user.
 */
using Fido2NetLib;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;


namespace CyneZa.ViewModels
{
    public class SSOAccountSelectionViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly IGenericOperationsFactory _genericOperationsFactory;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly ILogger<SSOAccountSelectionViewModel> _log;

        /// <summary>
        /// Backing field for Accounts; each navigation replaces the whole collection instead of
        /// editing it in place.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<SSOAccountModel> _accounts;
        private SSOAccountSelectionParams _ssoAccountSelectionParams;
        private LegacySSOAccountSelectionParams _legacySSOAccountSelectionParams;
        private UnifiedSSOAccountSelectionParams _unifiedAccountSelectionParams;
        /// <summary>
        /// Together with _isUnifiedFlow, decides which stored parameter object OnItemSelected
        /// reads; when both are false the plain SSOAccountSelectionParams path is used.
        /// </summary>
        private bool _isLegacyAuth;
        private bool _isUnifiedFlow;

        public System.Collections.ObjectModel.ObservableCollection<SSOAccountModel> Accounts
        {
            get { return _accounts; }
            set { SetProperty(ref _accounts, value); }
        }

        public ICommand ItemSelectedCommand { get; }
        public ICommand CancelCommand { get; }

        public SSOAccountSelectionViewModel(
            IGenericOperationsFactory genericOperationsFactory,
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ILogger<SSOAccountSelectionViewModel> log)
        {
            _genericOperationsFactory = genericOperationsFactory;
            _fido2CredentialsService = fido2CredentialsService;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;

            // Cancel only navigates back and starts no operation.
            CancelCommand = new Microsoft.Maui.Controls.Command(async () => await Cancel());

            // The handler runs on a thread-pool task via Task.Run, and the command parameter is
            // expected to be the tapped SSOAccountModel.
            ItemSelectedCommand = new Microsoft.Maui.Controls.Command<object>(
                (account) => Task.Run(() => OnItemSelected((SSOAccountModel)account)));
        }

        /// <summary>
        /// Finds the source record matching the tapped row's Id in whichever parameter object was
        /// stored, then hands it to the operations factory; every exception in the chosen branch
        /// ends in OnError.
        /// </summary>
        private async Task OnItemSelected(SSOAccountModel account)
        {
            try
            {
                // The unified check comes first, so a unified parameter is handled here even if
                // the legacy flag is also set.
                if (_isUnifiedFlow)
                {
                    if (account.IsLegacyAccount)
                    {
                        // Legacy rows in the unified list were built from V3Accounts, so the Id is
                        // looked up there; a missing match throws and is caught below.
                        var v3Account = _unifiedAccountSelectionParams.V3Accounts.FirstOrDefault(x => x.Id == account.Id);
                        if (v3Account == null)
                            throw new Exception("Selected v3 account not found");

                        // In the unified flow a legacy account is migrated rather than signed in
                        // through the legacy auth operation.
                        var operation = _genericOperationsFactory.CreateSSOV3ToV4MigrationModel(
                            _unifiedAccountSelectionParams.AssertionOptions,
                            _unifiedAccountSelectionParams.Url,
                            _unifiedAccountSelectionParams.RequestId,
                            v3Account,
                            _unifiedAccountSelectionParams.ReturnToBrowser);
                        await _navigationService.NavigateToPage<GenericOperationPage>(operation);
                    }
                    else
                    {
                        await StartV4SSOAuthorizationAsync(
                            account.Id,
                            _unifiedAccountSelectionParams.AssertionOptions,
                            _unifiedAccountSelectionParams.Url,
                            _unifiedAccountSelectionParams.RequestId,
                            _unifiedAccountSelectionParams.ReturnToBrowser);
                    }
                }
                else if (_isLegacyAuth)
                {
                    // Legacy auth needs only the session id and the stored account info whose Id
                    // matches the tapped row.
                    var selectedAccount = _legacySSOAccountSelectionParams.SSOAccountInfos.FirstOrDefault(x => x.Id == account.Id);
                    var operation = _genericOperationsFactory.CreateLegacySSOAuthModel(_legacySSOAccountSelectionParams.SessionId, selectedAccount);
                    await _navigationService.NavigateToPage<GenericOperationPage>(operation);
                }
                else
                {
                    // The plain flow never asks to return to the browser, so returnToBrowser keeps
                    // its default of false.
                    await StartV4SSOAuthorizationAsync(
                       account.Id,
                       _ssoAccountSelectionParams.AssertionOptions,
                       _ssoAccountSelectionParams.Url,
                       _ssoAccountSelectionParams.RequestId);
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Shared by the plain and unified current-account paths: loads the stored FIDO2 credential
        /// by account Id, builds an authorization operation from it and the request data, and
        /// navigates to the operation page.
        /// </summary>
        private async Task StartV4SSOAuthorizationAsync(
            string accountId,
            AssertionOptions assertionOptions,
            string url,
            string requestId,
            bool returnToBrowser = false)
        {
            // A null credential becomes an exception, which the caller's catch passes to OnError,
            // so no page opens.
            var credential = await _fido2CredentialsService.GetFido2Credential(accountId)
                    ?? throw new Exception("Failed to get Fido2Credential by Id from model");

            var operation = _genericOperationsFactory.CreateSSOAuthorizationModel(
                assertionOptions,
                credential,
                url,
                requestId,
                returnToBrowser);
            await _navigationService.NavigateToPage<GenericOperationPage>(operation);
        }

        /// <summary>
        /// The log call tolerates a null logger, while the diagnostic service is always called.
        /// </summary>
        private void OnError(Exception ex)
        {
            _log?.LogError(ex.Message);
            _diagnosticService.TrackError(ex);
        }

        private async Task Cancel()
        {
            await _navigationService.NavigateBack();
        }


        /// <summary>
        /// The three type checks are separate ifs, and each match stores its parameter and replaces
        /// Accounts; any other parameter type leaves the list unchanged.
        /// </summary>
        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is SSOAccountSelectionParams)
            {
                _ssoAccountSelectionParams = parameter as SSOAccountSelectionParams;
                // Rows are sorted newest first by creation time: accounts created at times 1, 3
                // and 2 are shown as 3, 2, 1. A missing last-logon time becomes DateTime.MinValue.
                var accounts = _ssoAccountSelectionParams.AuthenticatorFido2Credentials
                    .Select(c => new SSOAccountModel
                    {
                        Id = c.Id,
                        ServerName = c.RpId,
                        UserName = c.DisplayName,
                        CreatedDateTime = c.CreatedAt,
                        LastLogonDateTime = c.LastLogonDateTime ?? DateTime.MinValue,
                        IsLegacyAccount = false,
                    })
                    .OrderByDescending(c => c.CreatedDateTime);
                Accounts = new System.Collections.ObjectModel.ObservableCollection<SSOAccountModel>(accounts);
            }

            if (parameter is LegacySSOAccountSelectionParams)
            {
                _isLegacyAuth = true;
                _legacySSOAccountSelectionParams = parameter as LegacySSOAccountSelectionParams;
                // Legacy rows show only the host part of ServerUrl; new Uri throws
                // UriFormatException for a malformed or relative URL, and nothing here catches it.
                var accounts = _legacySSOAccountSelectionParams.SSOAccountInfos
                    .Select(c => new SSOAccountModel
                    {
                        Id = c.Id,
                        ServerName = new Uri(c.ServerUrl).Host,
                        UserName = c.UserName,
                        CreatedDateTime = c.CreatedDateTime,
                        LastLogonDateTime = c.LastLogonDateTime,
                        IsLegacyAccount = true,
                    })
                    .OrderByDescending(c => c.CreatedDateTime);
                Accounts = new System.Collections.ObjectModel.ObservableCollection<SSOAccountModel>(accounts);
            }

            if (parameter is UnifiedSSOAccountSelectionParams)
            {
                _isUnifiedFlow = true;
                _unifiedAccountSelectionParams = parameter as UnifiedSSOAccountSelectionParams;

                // A null V4Credentials or V3Accounts list counts as empty, so either list on its
                // own still yields rows.
                var v4Accounts = (_unifiedAccountSelectionParams.V4Credentials ?? new())
                    .Select(c => new SSOAccountModel
                    {
                        Id = c.Id,
                        ServerName = c.RpId,
                        UserName = c.DisplayName,
                        CreatedDateTime = c.CreatedAt,
                        LastLogonDateTime = c.LastLogonDateTime ?? DateTime.MinValue,
                        IsLegacyAccount = false,
                    });

                var v3Accounts = (_unifiedAccountSelectionParams.V3Accounts ?? new())
                    .Select(c => new SSOAccountModel
                    {
                        Id = c.Id,
                        ServerName = new Uri(c.ServerUrl).Host,
                        UserName = c.UserName,
                        CreatedDateTime = c.CreatedDateTime,
                        LastLogonDateTime = c.LastLogonDateTime,
                        IsLegacyAccount = true,
                    });

                // Both kinds are merged and sorted by creation time only, so current and legacy
                // rows interleave; OrderByDescending is stable, so at equal times current rows
                // stay ahead of legacy ones.
                var combined = v4Accounts.Concat(v3Accounts)
                    .OrderByDescending(c => c.CreatedDateTime)
                    .ToList();

                Accounts = new System.Collections.ObjectModel.ObservableCollection<SSOAccountModel>(combined);
            }

            // Base handling runs only after Accounts has been rebuilt.
            return base.OnNavigatingTo(parameter);
        }


    }
}
