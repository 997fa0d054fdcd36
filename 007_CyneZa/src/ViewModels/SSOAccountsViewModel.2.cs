/*
 * Shows the stored SSO accounts and opens a detail page for the one that is tapped. Each
 * navigation to the page reloads the list from the accounts service, sorts it newest first and
 * replaces Accounts. The Accounts setter also recomputes IsEmptyList, which drives the empty-state
 * view. Load and navigation errors are logged rather than thrown.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Valvavan.SDK.Communication.Log;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    public class SSOAccountsViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly ISSOAccountsService _ssoAccountsService;
        readonly IDiagnosticService _diagnosticService;
        readonly ILogger<SSOAccountsViewModel> _log;
        ObservableCollection<SSOAccountModel> _accounts;
        bool _isEmptyList;

        public ObservableCollection<SSOAccountModel> Accounts
        {
            get => _accounts;
            set
            {
                SetProperty(ref _accounts, value);
                // This requires a non-null value; LoadAccounts ensures that by substituting an
                // empty list when the service returns null.
                IsEmptyList = value.Count == 0;
            }        
        }

        public bool IsEmptyList
        {
            get => _isEmptyList;
            set => SetProperty(ref _isEmptyList, value);
        }

        public ICommand ItemSelectedCommand { get; }

        public SSOAccountsViewModel(INavigationService navigationService, ISSOAccountsService ssoAccountsService, IDiagnosticService diagnosticService, ILogger<SSOAccountsViewModel> log)
        {
            _navigationService = navigationService;
            _ssoAccountsService = ssoAccountsService;
            _diagnosticService = diagnosticService;
            _log = log;
            // Runs on a pool thread through Task.Run, and the selected model itself is passed as
            // the navigation parameter to SSOAccountInfoPage.
            ItemSelectedCommand = new Command((account) => Task.Run(() => OnItemSelected((SSOAccountModel)account)));
        }

        private async Task OnItemSelected(SSOAccountModel account)
        {
            try
            {
                await _navigationService.NavigateToPage<SSOAccountInfoPage>(account);
            }
            catch (Exception ex)
            {
                // Here the error is only logged, unlike LoadAccounts, which also tracks it.
                _log?.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Reloads on every arrival rather than caching, so the list reflects the service's current
        /// state.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            await LoadAccounts();
        }

        internal async Task LoadAccounts()
        {
            try
            {
                var accounts = await _ssoAccountsService.GetAllAccountsAsync();
                // A null result becomes an empty list, so IsEmptyList turns true instead of the
                // setter failing.
                accounts ??= new List<SSOAccountModel>();
                accounts = accounts.OrderByDescending(a => a.CreatedDateTime)
                                        .ToList();

                // Replacing the whole collection raises one change notification for Accounts and
                // recomputes IsEmptyList.
                Accounts = new ObservableCollection<SSOAccountModel>(accounts);
            }
            catch (Exception ex)
            {
                _log?.LogError(ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }
    }
}
