/*
 * Hosts the two-tab workstations screen, with workstation accounts at index 0 and credentials at
 * index 1 of Pages. It forwards navigation and closing events to both child view models and keeps
 * the summary flags that decide which content is shown. Credential changes arrive as messenger
 * messages or a return to the page and are debounced through a cancellation token source. After a
 * quiet 400 ms, the counts and both child lists are reloaded on the main thread.
 */
using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Interfaces.Services;
using CyneZa.Messages;
using CyneZa.ViewModels.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    public class WorkstationsViewModel : ViewModelBase
    {
        readonly IWorkstationAccountsService _accountService;
        readonly IDiagnosticService _diagnosticService;
        readonly ILogger<WorkstationsViewModel> _log;

        bool _isEmptyList;
        int _countOfWorkstationAccounts;
        int _index;
        bool _isWorkstationsTabChecked;
        bool _isWorkstationsAndCredentials;
        bool _isOnlyCredentials;
        CancellationTokenSource? _credentialsReloadCts;

        public WorkstationAccountsViewModel WorkstationAccountsViewModel { get; }

        public CredentialsViewModel CredentialsViewModel { get; }

        /// <summary>
        /// Index 0 checks the workstations tab; any other value unchecks it, matching the order in
        /// Pages.
        /// </summary>
        public int Index
        {
            get => _index;
            set
            {
                SetProperty(ref _index, value);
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

        /// <summary>
        /// Order matters: Index 0 maps to WorkstationAccountsViewModel and 1 to
        /// CredentialsViewModel.
        /// </summary>
        public ObservableCollection<ViewModelBase> Pages { get; } = new ObservableCollection<ViewModelBase>();

        public ICommand WorkstationsPressedCommand { get; }

        public WorkstationsViewModel(
            IWorkstationAccountsService accountService,
            IDiagnosticService diagnosticService,
            WorkstationAccountsViewModel workstationAccountsViewModel,
            CredentialsViewModel credentialsViewModel,
            ILogger<WorkstationsViewModel> log)
        {
            _accountService = accountService;
            _diagnosticService = diagnosticService;
            _log = log;

            WorkstationAccountsViewModel = workstationAccountsViewModel;
            CredentialsViewModel = credentialsViewModel;

            Pages.Add(WorkstationAccountsViewModel);
            Pages.Add(CredentialsViewModel);

            // Registration is keyed on this instance; OnNavigatedFrom unregisters it.
            RegisterCredentialsCollectionChangedHandler();
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            await WorkstationAccountsViewModel.OnNavigatingTo(parameter);
            await CredentialsViewModel.OnNavigatingTo(parameter);
        }

        public override async Task OnNavigatedTo()
        {
            // Prefers the children's already loaded lists so the counts can be set without service
            // calls; it falls back to the service when either list is null.
            await UpdateCountOfAccounts(preferAlreadyLoadedLists: true);
            await WorkstationAccountsViewModel.OnNavigatedTo();
            await CredentialsViewModel.OnNavigatedTo();

            await base.OnNavigatedTo();
        }

        private async Task UpdateCountOfAccounts(bool preferAlreadyLoadedLists = false)
        {
            try
            {
                if (preferAlreadyLoadedLists && WorkstationAccountsViewModel.Accounts != null && CredentialsViewModel.Accounts != null)
                {
                    CountOfWorkstationAccounts = WorkstationAccountsViewModel.Accounts.Count;
                    var countOfCredentials = CredentialsViewModel.Accounts.Count;
                    // Example: 0 workstation accounts and 3 credentials gives
                    // IsWorkstationsAndCredentials false and IsOnlyCredentials true; 2 workstation
                    // accounts gives true and false whatever the credential count.
                    IsWorkstationsAndCredentials = CountOfWorkstationAccounts > 0;
                    IsOnlyCredentials = countOfCredentials > 0 && CountOfWorkstationAccounts == 0;
                    return;
                }

                var workstationAccounts = await _accountService.GetAllWorkstationAccounts();
                var credentials = await _accountService.GetAllCredentials();

                CountOfWorkstationAccounts = workstationAccounts.Count;
                IsWorkstationsAndCredentials = CountOfWorkstationAccounts > 0;
                IsOnlyCredentials = credentials.Count > 0 && workstationAccounts.Count == 0;
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the flags keep their previous values.
                _log.LogError(ex.Message);
            }
        }

        public override Task OnReturnedTo()
        {
            // A return to the page is treated like a credentials change and goes through the same
            // debounce.
            ScheduleCredentialsCollectionReload();
            CredentialsViewModel.OnReturnedTo();
            WorkstationAccountsViewModel.OnReturnedTo();
            return Task.CompletedTask;
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            UnregisterCredentialsCollectionChangedHandler();
            return base.OnNavigatedFrom(isForwardNavigation);
        }

        public override async Task OnClosing()
        {
            // Cancels any pending reload first so it cannot run against children that are closing.
            DisposeCredentialsReloadDebouncer();
            await WorkstationAccountsViewModel.OnClosing();
            await CredentialsViewModel.OnClosing();
            await base.OnClosing();
        }

        void RegisterCredentialsCollectionChangedHandler()
        {
            WeakReferenceMessenger.Default.Register<CredentialsCollectionChangedMessage>(this, (r, m) =>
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
            // Each call cancels and disposes the previous source. Example: messages at 0 ms and
            // 300 ms cancel the first delay, so the reload runs once at about 700 ms.
            _credentialsReloadCts?.Cancel();
            _credentialsReloadCts?.Dispose();
            _credentialsReloadCts = new CancellationTokenSource();
            var token = _credentialsReloadCts.Token;
            _ = ReloadListsAfterCredentialsChangeDebouncedAsync(token);
        }

        async Task ReloadListsAfterCredentialsChangeDebouncedAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation means a newer request superseded this one, so the method returns
                // quietly.
                await Task.Delay(400, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // The reload updates bound properties and collections, so it runs on the main thread.
            await MainThread.InvokeOnMainThreadAsync(ReloadWorkstationTabListsAsync);
        }

        async Task ReloadWorkstationTabListsAsync()
        {
            // Counts are fetched fresh from the service here, since preferAlreadyLoadedLists is
            // false, and then both child lists reload in turn.
            await UpdateCountOfAccounts();
            await WorkstationAccountsViewModel.LoadWorkstations();
            await CredentialsViewModel.LoadWorkstations();
        }
    }
}
