/*
 * Shows the accounts that can unlock a workstation, split into ones already assigned and ones that
 * still need binding to the workstation. Each list is sorted newest password change first.
 * Choosing an account builds a generic operation model, either a V3-to-V4 migration for PC unlock
 * or a plain PC unlock, and navigates to GenericOperationPage with it. When the navigation
 * parameter carries a shared-accounts context, a command opens the shared account selection popup
 * with that context. Cancel navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Pages;
using Microsoft.Extensions.Logging;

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
        /// <summary>
        /// The full parameter list as received; both visible collections are derived from it in
        /// OnNavigatingTo.
        /// </summary>
        List<PCUnlockParams> _params;
        /// <summary>
        /// Null when the legacy list parameter was used. That makes HasSharedAccountsAvailable
        /// false, and the shared-account command then does nothing.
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

        /// <summary>
        /// Indicates whether there are available (unassigned) credentials to display.
        /// </summary>
        public bool HasAvailableCredentials => AvailableCredentials?.Count > 0;

        /// <summary>
        /// Indicates whether shared accounts are available to use as an alternative.
        /// </summary>
        public bool HasSharedAccountsAvailable => _sharedAccountsContext != null;

        public System.Windows.Input.ICommand ItemSelectedCommand { get; }
        public System.Windows.Input.ICommand CancelCommand { get; }
        public System.Windows.Input.ICommand UseSharedAccountCommand { get; }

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

            CancelCommand = new Microsoft.Maui.Controls.Command(async () => await Cancel());
            ItemSelectedCommand = new Microsoft.Maui.Controls.Command((selectedCredentials) =>
            {
                // OnItemSelected runs on a thread-pool task that is not awaited, so the command
                // returns at once. The method's own try/catch reports failures through OnError.
                Task.Run(() => OnItemSelected((PCUnlockParams)selectedCredentials));
            });
            UseSharedAccountCommand = new Microsoft.Maui.Controls.Command(async () => await OnUseSharedAccount());
        }

        private async Task OnUseSharedAccount()
        {
            try
            {
                if (_sharedAccountsContext != null)
                {
                    _log.LogInformation("User requested to use shared account from selection page");
                    await _popUpsManager.ShowSharedAccountSelectionPopup(_sharedAccountsContext);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error showing shared account selection from selection page");
                _diagnosticService.TrackError(ex);
            }
        }

        async Task OnItemSelected(PCUnlockParams selectedCredentials)
        {
            try
            {
                // Example: a new-connection-flow account that is not BLE-only, with a V3 SSO id
                // and no V4 id, gets the migration model. The same account with a V4 id gets the
                // plain unlock model.
                var needsMigration = NeedsMigrationForPcUnlock(selectedCredentials);
                GenericOperationModel model = needsMigration
                    ? _genericOperationsFactory.CreateSSOV3ToV4MigrationForPcUnlockModel(selectedCredentials)
                    : _genericOperationsFactory.CreatePCUnlockModel(selectedCredentials);

                _log.LogInformation("User selected credentials for workstation unlock, navigating to operation page. Migration needed: {NeedsMigration}", needsMigration);
                await _navigationService.NavigateToPage<GenericOperationPage>(model);
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Determines whether migration to V4 is needed for a V3 account being used for PC Unlock.
        /// </summary>
        static bool NeedsMigrationForPcUnlock(PCUnlockParams pcUnlockParams)
        {
            // All four conditions must hold, so a BLE-only unlock never migrates and an account
            // that already has a V4 id is not migrated again.
            return pcUnlockParams.IsNewServerConnectionFlow
                && !pcUnlockParams.IsOnlyBleUnlock
                && !string.IsNullOrEmpty(pcUnlockParams.WsCredentials.V3SSOAccountId)
                && string.IsNullOrEmpty(pcUnlockParams.WsCredentials.V4SSOAccountId);
        }

        void OnError(Exception ex)
        {
            // Only the message text is logged; the full exception goes to the diagnostic service.
            _log?.LogError(ex.Message);
            _diagnosticService.TrackError(ex);
        }

        async Task Cancel()
        {
            await _navigationService.NavigateBack();
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // Handle both new data structure and legacy list
            if (parameter is List<PCUnlockParams> credentialsList)
            {
                // Legacy format for backwards compatibility
                _params = credentialsList;
                // Clearing the context hides the shared-account option even if an earlier
                // navigation had set it.
                _sharedAccountsContext = null;
            }
            else if (parameter is WorkstationUnlockSelectionParams selectionParams)
            {
                // New format with shared accounts context
                _params = selectionParams.AssignedAccounts;
                _sharedAccountsContext = selectionParams.SharedAccountsContext;
            }

            // NeedsWorkstationBinding decides the list: false goes to assigned, true to available,
            // so every entry lands in exactly one list. OrderByDescending is stable, so equal
            // dates keep their input order.
            var sortedAssignedCredentials = _params.Where(p => !p.NeedsWorkstationBinding).OrderByDescending(a => a.WsCredentials.LastModifiedPasswordDateTime).ToList();
            var sortedAvailableCredentials = _params.Where(p => p.NeedsWorkstationBinding).OrderByDescending(a => a.WsCredentials.LastModifiedPasswordDateTime).ToList();

            // New collections replace the old ones, so SetProperty raises change notifications for
            // both.
            AssignedCredentials = new ObservableCollection<PCUnlockParams>(sortedAssignedCredentials);
            AvailableCredentials = new ObservableCollection<PCUnlockParams>(sortedAvailableCredentials);

            // These computed properties have no setters, so their changes are raised by hand once
            // the collections and the context are set.
            RaisePropertyChanged(nameof(HasAvailableCredentials));
            RaisePropertyChanged(nameof(HasSharedAccountsAvailable));

            return base.OnNavigatingTo(parameter);
        }
    }
}
