/*
 * Shows the accounts a user can pick to unlock a workstation and starts the unlock operation for
 * the chosen one. OnNavigatingTo accepts either a plain list of unlock parameters or a selection
 * object that also carries shared-account context. It splits the entries into already-assigned
 * accounts and accounts that still need workstation binding, each sorted by most recent password
 * change. Selecting an item builds either a migration model or a plain unlock model through the
 * operations factory and navigates to the generic operation page. A separate command opens the
 * shared-account popup when shared context was supplied.
 */
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Pages;
using CyneZa.Resources;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    public class WorkstationUnlockAccountSelectionViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IDiagnosticService _diagnosticService;
        readonly IGenericOperationsFactory _genericOperationsFactory;
        readonly IPopUpsManager _popUpsManager;
        readonly ILogger<WorkstationUnlockAccountSelectionViewModel> _log;

        ObservableCollection<PCUnlockParams> _assignedCredentials;
        ObservableCollection<PCUnlockParams> _availableCredentials;
        List<PCUnlockParams> _params;
        /// <summary>
        /// Null when the page was opened with a plain list; HasSharedAccountsAvailable then reports
        /// false and OnUseSharedAccount does nothing.
        /// </summary>
        SharedAccountSelectionParams? _sharedAccountsContext;

        public ObservableCollection<PCUnlockParams> AssignedCredentials
        {
            get => _assignedCredentials;
            set => SetProperty(ref _assignedCredentials, value);
        }

        public ObservableCollection<PCUnlockParams> AvailableCredentials
        {
            get => _availableCredentials;
            set => SetProperty(ref _availableCredentials, value);
        }

        public ICommand ItemSelectedCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand UseSharedAccountCommand { get; }

        /// <summary>
        /// False when AvailableCredentials is null, because the lifted comparison null &gt; 0
        /// yields false.
        /// </summary>
        public bool HasAvailableCredentials => AvailableCredentials?.Count > 0;

        public bool HasSharedAccountsAvailable => _sharedAccountsContext != null;

        public WorkstationUnlockAccountSelectionViewModel(
            IGenericOperationsFactory genericOperationsFactory,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            IPopUpsManager popUpsManager,
            ILogger<WorkstationUnlockAccountSelectionViewModel> log)
        {
            _genericOperationsFactory = genericOperationsFactory;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _popUpsManager = popUpsManager;
            _log = log;
            CancelCommand = new Command(async () => { await Cancel(); });
            ItemSelectedCommand = new Command((selectedCredentials) =>
            {
                // The command parameter is cast to PCUnlockParams, so the bound item must be of
                // that type; the work runs on a pool task so the command returns immediately.
                _ = Task.Run(async () => { await OnItemSelected((PCUnlockParams)selectedCredentials); });
            });
            UseSharedAccountCommand = new Command(async () => { await OnUseSharedAccount(); });
        }

        async Task OnUseSharedAccount()
        {
            try
            {
                if (_sharedAccountsContext is not null)
                {
                    _log.LogInformation("User requested to use shared account from selection page");
                    await _popUpsManager.ShowSharedAccountSelectionPopup(_sharedAccountsContext, false);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error showing shared account selection from selection page");
                _diagnosticService.TrackError(ex);
            }
        }

        async Task OnItemSelected(PCUnlockParams? selectedCredentials)
        {
            try
            {
                var needsMigration = NeedsMigrationForPcUnlock(selectedCredentials);

                // Accounts that qualify for migration get a V3-to-V4 migration model instead of
                // the plain unlock model; both go to the same operation page.
                var operationData = needsMigration
                    ? _genericOperationsFactory.CreateSSOV3ToV4MigrationForPcUnlockModel(selectedCredentials)
                    : _genericOperationsFactory.CreatePCUnlockModel(selectedCredentials);

                _log.LogInformation("User selected credentials for workstation unlock, navigating to operation page. Migration needed: {NeedsMigration}", needsMigration);
                await _navigationService.NavigateToPage<GenericOperationPage>(operationData);
            }
            catch (Exception ex)
            {
                // Errors are only logged and tracked, so a failed selection leaves the user on
                // this page.
                OnError(ex);
            }
        }

        /// <summary>
        /// Example: a new-server-connection-flow account, not BLE-only, with V3 id set and V4 id
        /// empty gives true; once a V4 id is present it gives false, as does any BLE-only account.
        /// </summary>
        static bool NeedsMigrationForPcUnlock(PCUnlockParams? pcUnlockParams)
        {
            return pcUnlockParams.IsNewServerConnectionFlow &&
                   !pcUnlockParams.IsOnlyBleUnlock &&
                   !string.IsNullOrEmpty(pcUnlockParams.WsCredentials.V3SSOAccountId) &&
                   string.IsNullOrEmpty(pcUnlockParams.WsCredentials.V4SSOAccountId);
        }

        void OnError(Exception ex)
        {
            _log?.LogError(ex.Message);
            _diagnosticService.TrackError(ex);
        }

        async Task Cancel()
        {
            await _navigationService.NavigateBack();
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // A parameter of any other type leaves _params and _sharedAccountsContext as they were
            // from the previous navigation.
            switch (parameter)
            {
                case List<PCUnlockParams> unlockParamsList:
                    _params = unlockParamsList;
                    _sharedAccountsContext = null;
                    break;

                case WorkstationUnlockSelectionParams selectionParams:
                    _params = selectionParams.AssignedAccounts;
                    _sharedAccountsContext = selectionParams.SharedAccountsContext;
                    break;
            }

            // Entries not needing binding go to AssignedCredentials and the rest to
            // AvailableCredentials; both lists are ordered newest password change first.
            var assigned = _params.Where(p => !p.NeedsWorkstationBinding).OrderByDescending(a => a.WsCredentials.LastModifiedPasswordDateTime).ToList();
            var available = _params.Where(p => p.NeedsWorkstationBinding).OrderByDescending(a => a.WsCredentials.LastModifiedPasswordDateTime).ToList();

            AssignedCredentials = new ObservableCollection<PCUnlockParams>(assigned);
            AvailableCredentials = new ObservableCollection<PCUnlockParams>(available);
            // Raised by hand because both properties are computed and have no setter that would
            // notify.
            RaisePropertyChanged(nameof(HasAvailableCredentials));
            RaisePropertyChanged(nameof(HasSharedAccountsAvailable));

            return base.OnNavigatingTo(parameter);
        }
    }
}
