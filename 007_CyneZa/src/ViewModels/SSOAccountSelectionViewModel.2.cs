/*
 * Lets the user pick one of several SSO accounts and starts the matching sign-in operation for it.
 * OnNavigatingTo reads the navigation parameter and uses its type to choose one of three modes: a
 * plain FIDO2 credential list, legacy accounts, or a unified list that mixes both. It stores that
 * parameter and fills Accounts for display. When an item is picked, OnItemSelected uses the stored
 * parameter and the mode flags to build an operation through the factory and pushes a
 * GenericOperationPage with it. StartV4SSOAuthorizationAsync is the shared step that first looks
 * up the stored FIDO2 credential, and selection failures are logged and tracked rather than thrown
 * to the caller.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Valvavan.SDK.Communication.Log;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    public class SSOAccountSelectionViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IDiagnosticService _diagnosticService;
        readonly IGenericOperationsFactory _genericOperationsFactory;
        readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        readonly ILogger<SSOAccountSelectionViewModel> _log;
        ObservableCollection<SSOAccountModel> _accounts;
        /// <summary>
        /// Only the field matching the parameter's type is assigned in OnNavigatingTo;
        /// OnItemSelected reads the one its mode flags point to.
        /// </summary>
        SSOAccountSelectionParams _ssoAccountSelectionParams;
        LegacySSOAccountSelectionParams _legacySSOAccountSelectionParams;
        UnifiedSSOAccountSelectionParams _unifiedAccountSelectionParams;
        /// <summary>
        /// Set in OnNavigatingTo from the parameter's type; when neither flag is true, selection
        /// uses _ssoAccountSelectionParams.
        /// </summary>
        bool _isLegacyAuth;
        bool _isUnifiedFlow;
        public ObservableCollection<SSOAccountModel> Accounts
        {
            get => _accounts;
            set => SetProperty(ref _accounts, value);
        }

        public ICommand ItemSelectedCommand { get; }
        public ICommand CancelCommand { get; }

        public SSOAccountSelectionViewModel(IGenericOperationsFactory genericOperationsFactory,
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

            // Cancel does nothing but navigate back, leaving the stored parameters untouched.
            CancelCommand = new Command(async () => await Cancel());
            // Selection is handed to Task.Run, so the command returns at once and the lookup,
            // factory call and navigation run on a pool thread; the command does not await that
            // task, which is why OnItemSelected catches its own errors.
            ItemSelectedCommand = new Command((account) => Task.Run(() => OnItemSelected((SSOAccountModel)account)));
        }

        /// <summary>
        /// Branch order matters: the unified flag is checked first, then legacy, and only when
        /// neither is set is the plain parameter used. A list item carries only an Id, so the full
        /// account or credential is looked up again by that Id.
        /// </summary>
        private async Task OnItemSelected(SSOAccountModel account)
        {
            try
            {
                if (_isUnifiedFlow)
                {
                    // In unified mode the list mixes both kinds, so the IsLegacyAccount value set
                    // in OnNavigatingTo decides whether the Id refers to a V3Accounts entry or to
                    // a v4 credential.
                    if (account.IsLegacyAccount)
                    {
                        // Migration from v3 to v4
                        ValvavanSSOAccountModel v3Account = _unifiedAccountSelectionParams.V3Accounts.FirstOrDefault(x => x.Id == account.Id);
                        // A missing match becomes an exception so that the catch below logs and
                        // tracks it, and no operation page is opened.
                        if (v3Account == null)
                        {
                            throw new Exception("Selected v3 account not found");
                        }

                        var op = _genericOperationsFactory.CreateSSOV3ToV4MigrationModel(
                            _unifiedAccountSelectionParams.AssertionOptions,
                            _unifiedAccountSelectionParams.Url,
                            _unifiedAccountSelectionParams.RequestId,
                            v3Account,
                            _unifiedAccountSelectionParams.ReturnToBrowser);

                        await _navigationService.NavigateToPage<GenericOperationPage>(op, addNavPage: true, clearNavStack: false);
                    }
                    else
                    {
                        // v4 flow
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
                    // Legacy mode finds the account in the original SSOAccountInfos by Id and
                    // passes it, together with the session Id, to the factory.
                    ValvavanSSOAccountModel selectedAccount = _legacySSOAccountSelectionParams.SSOAccountInfos.FirstOrDefault(x => x.Id == account.Id);

                    var operation = _genericOperationsFactory.CreateLegacySSOAuthModel(_legacySSOAccountSelectionParams.SessionId, selectedAccount);
                    await _navigationService.NavigateToPage<GenericOperationPage>(operation, addNavPage: true, clearNavStack: false);
                }
                else
                {
                    // This call passes no ReturnToBrowser value, so it falls back to the default
                    // of false.
                    await StartV4SSOAuthorizationAsync(
                        account.Id,
                        _ssoAccountSelectionParams.AssertionOptions,
                        _ssoAccountSelectionParams.Url,
                        _ssoAccountSelectionParams.RequestId);
                }
            }
            catch (Exception ex)
            {
                // Errors end here and nothing is rethrown.
                OnError(ex);
            }
        }

        /// <summary>
        /// Fetches the stored FIDO2 credential for the account Id and treats null as an error, then
        /// builds the authorization operation and navigates to it. Callers rely on the thrown
        /// exception reaching the catch in OnItemSelected.
        /// </summary>
        async Task StartV4SSOAuthorizationAsync(string accountId, Fido2NetLib.AssertionOptions assertionOptions, string url, string requestId, bool returnToBrowser = false)
        {
            var authFido2Credential = await _fido2CredentialsService.GetFido2Credential(accountId);
            if (authFido2Credential is null)
            {
                throw new Exception("Failed to get Fido2Credential by Id from model");
            }

            var operation = _genericOperationsFactory.CreateSSOAuthorizationModel(assertionOptions, authFido2Credential, url, requestId, returnToBrowser);
            await _navigationService.NavigateToPage<GenericOperationPage>(operation, addNavPage: true, clearNavStack: false);
        }

        private void OnError(Exception ex)
        {
            // Only the message text goes to the log; the full exception, with its stack, goes to
            // TrackError.
            _log?.LogError(ex.Message);
            _diagnosticService.TrackError(ex);
        }

        async Task Cancel()
        {
            await _navigationService.NavigateBack();
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // The parameter types are tested with separate ifs, so the runtime type alone picks
            // the mode; a type matching none of them leaves Accounts unchanged.
            if (parameter is SSOAccountSelectionParams)
            {
                _ssoAccountSelectionParams = parameter as SSOAccountSelectionParams;
                // Credentials are mapped to display items, with RpId shown as the server name, and
                // a missing last logon becomes DateTime.MinValue. Items are sorted newest first,
                // so one created later appears above an earlier one.
                Accounts = new ObservableCollection<SSOAccountModel>(_ssoAccountSelectionParams.AuthenticatorFido2Credentials.Select(c => new SSOAccountModel
                {
                    Id = c.Id,
                    ServerName = c.RpId,
                    UserName = c.DisplayName,
                    CreatedDateTime = c.CreatedAt,
                    LastLogonDateTime = c.LastLogonDateTime ?? DateTime.MinValue,
                    IsLegacyAccount = false
                })
                .OrderByDescending(c => c.CreatedDateTime));
            }

            if (parameter is LegacySSOAccountSelectionParams)
            {
                _isLegacyAuth = true;
                _legacySSOAccountSelectionParams = parameter as LegacySSOAccountSelectionParams;
                // Legacy accounts store a full server URL, and only its host is shown; for
                // example, a URL with a scheme, host and path displays as just the host. A
                // ServerUrl that is not an absolute URI makes the Uri constructor throw.
                var selectSSOAccountsViewModels = _legacySSOAccountSelectionParams.SSOAccountInfos.Select(c => new SSOAccountModel
                {
                    Id = c.Id,
                    ServerName = new Uri(c.ServerUrl).Host,
                    UserName = c.UserName,
                    CreatedDateTime = c.CreatedDateTime,
                    LastLogonDateTime = c.LastLogonDateTime,
                    IsLegacyAccount = true
                })
                .OrderByDescending(c => c.CreatedDateTime);

                Accounts = new ObservableCollection<SSOAccountModel>(selectSSOAccountsViewModels);
            }

            if (parameter is UnifiedSSOAccountSelectionParams)
            {
                _isUnifiedFlow = true;
                _unifiedAccountSelectionParams = parameter as UnifiedSSOAccountSelectionParams;

                // A null list on either side is replaced by an empty one, so the merge still works
                // when only v3 or only v4 entries exist.
                var v4Items = (_unifiedAccountSelectionParams.V4Credentials ?? new List<AuthenticatorFido2Credential>()).Select(c => new SSOAccountModel
                {
                    Id = c.Id,
                    ServerName = c.RpId,
                    UserName = c.DisplayName,
                    CreatedDateTime = c.CreatedAt,
                    LastLogonDateTime = c.LastLogonDateTime ?? DateTime.MinValue,
                    IsLegacyAccount = false
                });

                var v3Items = (_unifiedAccountSelectionParams.V3Accounts ?? new List<ValvavanSSOAccountModel>()).Select(c => new SSOAccountModel
                {
                    Id = c.Id,
                    ServerName = new Uri(c.ServerUrl).Host,
                    UserName = c.UserName,
                    CreatedDateTime = c.CreatedDateTime,
                    LastLogonDateTime = c.LastLogonDateTime,
                    IsLegacyAccount = true
                });

                // Both kinds are merged and sorted by creation time alone, so v3 and v4 entries
                // interleave; IsLegacyAccount is what tells them apart later in OnItemSelected.
                var combined = v4Items.Concat(v3Items)
                                      .OrderByDescending(c => c.CreatedDateTime)
                                      .ToList();

                Accounts = new ObservableCollection<SSOAccountModel>(combined);
            }

            return base.OnNavigatingTo(parameter);
        }
    }
}
