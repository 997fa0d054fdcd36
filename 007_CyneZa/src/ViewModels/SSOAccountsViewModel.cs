/*
 * Loads all saved sign-on accounts from ISSOAccountsService each time the page is navigated to,
 * sorts them newest first and exposes them with an empty-list flag; tapping one opens
 * SSOAccountInfoPage with that account.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;


namespace CyneZa.ViewModels
{
    public class SSOAccountsViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly ISSOAccountsService _ssoAccountsService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<SSOAccountsViewModel> _log;
        private ObservableCollection<SSOAccountModel> _accounts;
        private bool _isEmptyList;

        public ObservableCollection<SSOAccountModel> Accounts
        {
            get { return _accounts; }
            set
            {
                SetProperty(ref _accounts, value);
                // Setting Accounts also keeps IsEmptyList in step, so the view can switch to its
                // empty state without a separate update.
                IsEmptyList = value.Count == 0;
            }
        }

        public bool IsEmptyList
        {
            get { return _isEmptyList; }
            set { SetProperty(ref _isEmptyList, value); }
        }

        public ICommand ItemSelectedCommand { get; }

        public SSOAccountsViewModel(
            INavigationService navigationService,
            ISSOAccountsService ssoAccountsService,
            IDiagnosticService diagnosticService,
            ILogger<SSOAccountsViewModel> log)
        {
            _navigationService = navigationService;
            _ssoAccountsService = ssoAccountsService;
            _diagnosticService = diagnosticService;
            _log = log;

            // Selection runs on a thread-pool task; the parameter is expected to be the tapped
            // SSOAccountModel.
            ItemSelectedCommand = new Microsoft.Maui.Controls.Command<object>(
                (account) => Task.Run(() => OnItemSelected((SSOAccountModel)account)));
        }

        private async Task OnItemSelected(SSOAccountModel account)
        {
            try
            {
                // The account model itself is the navigation parameter of the info page.
                await _navigationService.NavigateToPage<SSOAccountInfoPage>(account);
            }
            catch (Exception ex)
            {
                // Navigation failures are only logged, not sent to the diagnostic service.
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// The navigation parameter is ignored; the list is reloaded from the service on every
        /// visit.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            await LoadAccounts();
        }

        /// <summary>
        /// On failure Accounts keeps its previous value, and the error is both logged and tracked.
        /// </summary>
        internal async Task LoadAccounts()
        {
            try
            {
                // A null result from the service is treated as an empty list, which sets
                // IsEmptyList to true.
                var dbAccounts = await _ssoAccountsService.GetAllAccountsAsync() ?? new();
                // Sorted newest first by CreatedDateTime and copied into a new list before it is
                // wrapped.
                dbAccounts = [.. dbAccounts.OrderByDescending(a => a.CreatedDateTime)];
                Accounts = new ObservableCollection<SSOAccountModel>(dbAccounts);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                _diagnosticService.TrackError(ex);
            }
        }
    }
}
