/*
 * Hosts two child view models, workstation accounts and saved credentials, as the pages of one
 * screen, forwards each navigation event to both, and derives flags that tell the screen which of
 * the two lists has content. On first display the counts come from the children's already loaded
 * lists, and otherwise from the accounts service. A CredentialsCollectionChangedMessage, and every
 * return to the screen, schedules a debounced reload of the counts and both lists. Only the newest
 * of several rapid requests survives, and it runs on the main thread. Closing cancels any pending
 * reload before the children close.
 */
using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Localization;
using CyneZa.Messages;
using CyneZa.Models.Workstations;
using CyneZa.Pages;
using CyneZa.ViewModels.Controls;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    public class WorkstationsViewModel : ViewModelBase
    {
        readonly CyneZa.Interfaces.Services.IWorkstationAccountsService _accountService;
        readonly CyneZa.Interfaces.Services.IDiagnosticService _diagnosticService;
        readonly ILogger<WorkstationsViewModel> _log;
        bool _isEmptyList;
        int _countOfWorkstationAccounts;
        int _index;
        bool _isWorkstationsTabChecked;
        bool _isWorkstationsAndCredentials;
        bool _isOnlyCredentials;
        /// <summary>
        /// Owns the pending debounced reload. It is replaced on each schedule and is null after
        /// closing until the next schedule.
        /// </summary>
        CancellationTokenSource? _credentialsReloadCts;

        public WorkstationAccountsViewModel WorkstationAccountsViewModel { get; }

        public CredentialsViewModel CredentialsViewModel { get; }

        public int Index
        {
            get => _index;
            set
            {
                SetProperty(ref _index, value);

                // Any index but 0 unchecks the workstations tab; for example, 1 sets
                // IsWorkstationsTabChecked to false.
                if (value == 0)
                {
                    IsWorkstationsTabChecked = true;
                }
                else
                {
                    IsWorkstationsTabChecked = false;
                }
            }
        }

        public bool IsEmptyList
        {
            get => _isEmptyList;
            set => SetProperty(ref _isEmptyList, value);
        }

        public int CountOfWorkstationAccounts
        {
            get => _countOfWorkstationAccounts;
            set => SetProperty(ref _countOfWorkstationAccounts, value);
        }

        public bool IsWorkstationsTabChecked
        {
            get => _isWorkstationsTabChecked;
            set => SetProperty(ref _isWorkstationsTabChecked, value);
        }

        public bool IsOnlyCredentials
        {
            get => _isOnlyCredentials;
            set => SetProperty(ref _isOnlyCredentials, value);
        }

        public bool IsWorkstationsAndCredentials
        {
            get => _isWorkstationsAndCredentials;
            set => SetProperty(ref _isWorkstationsAndCredentials, value);
        }
        public ICommand WorkstationsPressedCommand { get; }
        public ObservableCollection<ViewModelBase> Pages { get; } = new ObservableCollection<ViewModelBase>();

        public WorkstationsViewModel(CyneZa.Interfaces.Services.IWorkstationAccountsService accountService,
            CyneZa.Interfaces.Services.IDiagnosticService diagnosticService,
            WorkstationAccountsViewModel workstationAccountsViewModel,
            CredentialsViewModel credentialsViewModel,
            ILogger<WorkstationsViewModel> log)
        {
            _accountService = accountService;
            _diagnosticService = diagnosticService;

            _log = log;
            WorkstationAccountsViewModel = workstationAccountsViewModel;
            CredentialsViewModel = credentialsViewModel;
            // Page order is fixed here: workstation accounts first, credentials second.
            Pages.Add(WorkstationAccountsViewModel);
            Pages.Add(CredentialsViewModel);

            // Registered once per instance, here in the constructor; OnNavigatedFrom removes it
            // again.
            RegisterCredentialsCollectionChangedHandler();
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // Both children are prepared here, before OnNavigatedTo reads their Accounts lists.
            await WorkstationAccountsViewModel.OnNavigatingTo(parameter);
            await CredentialsViewModel.OnNavigatingTo(parameter);
        }

        public override async Task OnNavigatedTo()
        {
            // Runs before the children's OnNavigatedTo with preferAlreadyLoadedLists set, so it
            // reuses lists loaded during OnNavigatingTo.
            await UpdateCountOfAccounts(true);
            await WorkstationAccountsViewModel.OnNavigatedTo();
            await CredentialsViewModel.OnNavigatedTo();
            await base.OnNavigatedTo();
        }

        async Task UpdateCountOfAccounts(bool preferAlreadyLoadedLists = false)
        {
            try
            {
                int credentialsCount;
                // Loaded lists are used only when requested and when both are non-null. If either
                // is null, both counts come from the service.
                if (preferAlreadyLoadedLists
                    && WorkstationAccountsViewModel.Accounts != null
                    && CredentialsViewModel.Accounts != null)
                {
                    CountOfWorkstationAccounts = WorkstationAccountsViewModel.Accounts.Count;
                    credentialsCount = CredentialsViewModel.Accounts.Count;
                }
                else
                {
                    var workstationAccounts = await _accountService.GetAllWorkstationAccounts();
                    var allCredentials = await _accountService.GetAllCredentials();
                    CountOfWorkstationAccounts = workstationAccounts.Count;
                    credentialsCount = allCredentials.Count;
                }

                // Example: 0 workstation accounts and 3 credentials give
                // IsWorkstationsAndCredentials false and IsOnlyCredentials true; 2 and 0 give true
                // and false; 0 and 0 give false for both.
                IsWorkstationsAndCredentials = CountOfWorkstationAccounts > 0;
                IsOnlyCredentials = credentialsCount != 0 && CountOfWorkstationAccounts == 0;
            }
            catch (Exception ex)
            {
                // Only the message is logged. On failure the counts and flags keep the values from
                // the last successful run.
                _log.LogError(ex.Message);
            }
        }

        public override Task OnReturnedTo()
        {
            // Reloads on every return, since the message handler is unregistered while the page is
            // away.
            ScheduleCredentialsCollectionReload();
            CredentialsViewModel.OnReturnedTo();
            WorkstationAccountsViewModel.OnReturnedTo();
            return Task.CompletedTask;
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            // After this, credential change messages no longer reach this instance; the
            // constructor is the only place that registers the handler.
            UnregisterCredentialsCollectionChangedHandler();
            return base.OnNavigatedFrom(isForwardNavigation);
        }

        public override async Task OnClosing()
        {
            // Cancelled first, so a reload still waiting in its delay ends without running.
            DisposeCredentialsReloadDebouncer();
            await WorkstationAccountsViewModel.OnClosing();
            await CredentialsViewModel.OnClosing();
            await base.OnClosing();
        }

        void RegisterCredentialsCollectionChangedHandler()
        {
            // The handler ignores the message content; every message just restarts the debounce.
            WeakReferenceMessenger.Default.Register<CredentialsCollectionChangedMessage>(this,
                (r, m) =>
                {
                    ScheduleCredentialsCollectionReload();
                });
        }

        void UnregisterCredentialsCollectionChangedHandler()
        {
            WeakReferenceMessenger.Default.Unregister<CredentialsCollectionChangedMessage>(this);
        }

        void DisposeCredentialsReloadDebouncer()
        {
            _credentialsReloadCts?.Cancel();
            _credentialsReloadCts?.Dispose();
            _credentialsReloadCts = null;
        }

        void ScheduleCredentialsCollectionReload()
        {
            // Cancelling the previous source makes its waiting delay throw and return, so only the
            // latest request reloads. Example: messages at 0 ms and 100 ms produce one reload
            // about 500 ms after the first.
            _credentialsReloadCts?.Cancel();
            _credentialsReloadCts?.Dispose();
            _credentialsReloadCts = new CancellationTokenSource();
            var cancellationToken = _credentialsReloadCts.Token;
            // Not awaited: the caller returns at once and the reload happens later.
            _ = ReloadListsAfterCredentialsChangeDebouncedAsync(cancellationToken);
        }

        async Task ReloadListsAfterCredentialsChangeDebouncedAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The delay is the debounce window, and cancellation during it is the only way to
                // exit without reloading.
                await Task.Delay(400, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // The reload runs on the main thread, where the flag properties and the child lists
            // are updated.
            await MainThread.InvokeOnMainThreadAsync(ReloadWorkstationTabListsAsync);
        }

        /// <summary>Workstation + credential rows only (no mobile vault refresh).</summary>
        async Task ReloadWorkstationTabListsAsync()
        {
            // Counts are read from the service here, not from the child lists, which are reloaded
            // only afterwards.
            await UpdateCountOfAccounts();
            await WorkstationAccountsViewModel.LoadWorkstations();
            await CredentialsViewModel.LoadWorkstations();
        }
    }
}
