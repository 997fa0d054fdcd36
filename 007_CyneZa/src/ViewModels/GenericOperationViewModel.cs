using CyneZa.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Pages;
using CyneZa.Utils;
using CyneZa.ViewModels.Controls;
using Microsoft.Extensions.Logging;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// Runs one GenericOperationModel (the navigation parameter): it asks for confirmation unless
    /// the model starts immediately, shows progress while OperationTask runs, then the success or
    /// the error view. OnSuccessTask / OnErrorTask run after the result, as in
    /// FlowsDirector.ExecuteOperationDirectly.
    /// </summary>
    public class GenericOperationViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPopUpsManager _popUpsManager;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<GenericOperationViewModel> _log;

        private GenericOperationModel _model;
        private int _isRunning;

        private bool _isConfirmation;
        private bool _isInProgress;
        private bool _isSuccess;
        private bool _isError;
        private bool _hideBackButton;
        private bool _hasSharedAccountsAvailable;

        public ConfirmedViewModel ConfirmedViewModel { get; } = new ConfirmedViewModel();
        public InProgressViewModel InProgressViewModel { get; } = new InProgressViewModel();
        public SuccessViewModel SuccessViewModel { get; } = new SuccessViewModel();
        public ErrorViewModel ErrorViewModel { get; } = new ErrorViewModel();

        public bool IsConfirmation
        {
            get => _isConfirmation;
            set => SetProperty(ref _isConfirmation, value);
        }

        public bool IsInProgress
        {
            get => _isInProgress;
            set => SetProperty(ref _isInProgress, value);
        }

        public bool IsSuccess
        {
            get => _isSuccess;
            set => SetProperty(ref _isSuccess, value);
        }

        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        public bool HideBackButton
        {
            get => _hideBackButton;
            set => SetProperty(ref _hideBackButton, value);
        }

        /// <summary>The workstation also has shared accounts the user may pick instead.</summary>
        public bool HasSharedAccountsAvailable
        {
            get => _hasSharedAccountsAvailable;
            set => SetProperty(ref _hasSharedAccountsAvailable, value);
        }

        public ICommand ConfirmCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand UseSharedAccountCommand { get; }

        public GenericOperationViewModel(INavigationService navigationService,
            IPopUpsManager popUpsManager,
            IDiagnosticService diagnosticService,
            ILogger<GenericOperationViewModel> log)
        {
            _navigationService = navigationService;
            _popUpsManager = popUpsManager;
            _diagnosticService = diagnosticService;
            _log = log;

            ConfirmCommand = new Command(() => Task.Run(RunOperation));
            CancelCommand = new Command(async () => await LeavePage());
            CloseCommand = new Command(async () => await LeavePage());
            UseSharedAccountCommand = new Command(async () => await OnUseSharedAccount());
        }

        async Task RunOperation()
        {
            if (_model?.OperationTask == null || Interlocked.Exchange(ref _isRunning, 1) == 1)
                return;

            try
            {
                ShowState(inProgress: true);
                OperationResult result = await _model.OperationTask();

                if (result.Success)
                {
                    SuccessViewModel.StatusTitle = result.ResultTitle;
                    SuccessViewModel.StatusMessage = result.ResultDescription ?? string.Empty;
                    ShowState(success: true);
                    if (_model.OnSuccessTask != null)
                        await _model.OnSuccessTask();
                }
                else
                {
                    ErrorViewModel.StatusTitle = result.ResultTitle;
                    ErrorViewModel.StatusMessage = result.ResultDescription ?? string.Empty;
                    ShowState(error: true);
                    if (_model.OnErrorTask != null)
                        await _model.OnErrorTask();
                }
            }
            catch (OperationCanceledException)
            {
                _log.LogInformation("Generic operation was canceled");
                ErrorViewModel.StatusTitle = LocalizedResources.Instance["Exception.Operation.Canceled"];
                ErrorViewModel.StatusMessage = string.Empty;
                ShowState(error: true);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Exception on execution of generic operation");
                _diagnosticService.TrackError(ex);
                ErrorViewModel.StatusTitle = LocalizedResources.Instance["Exception.Generic"];
                ErrorViewModel.StatusMessage = ex.GetExceptionMessage();
                ShowState(error: true);

                if (_model.OnErrorTask != null)
                    await _model.OnErrorTask();
            }
            finally
            {
                Interlocked.Exchange(ref _isRunning, 0);
            }
        }

        void ShowState(bool confirmation = false, bool inProgress = false, bool success = false, bool error = false)
        {
            IsConfirmation = confirmation;
            IsInProgress = inProgress;
            IsSuccess = success;
            IsError = error;
        }

        async Task OnUseSharedAccount()
        {
            try
            {
                if (_model?.SharedAccountsContext is SharedAccountSelectionParams context)
                    await _popUpsManager.ShowSharedAccountSelectionPopup(context);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error showing shared account selection from the operation page");
            }
        }

        /// <summary>
        /// Back to the previous page; a page that was set as root (from a scan or a link) gives way
        /// to the shell, or to onboarding before registration.
        /// </summary>
        async Task LeavePage()
        {
            if (_isRunning == 1)
                return;

            try
            {
                var stack = AppWindow.RootPage?.Navigation?.NavigationStack;
                if (stack != null && stack.Count > 1)
                    await _navigationService.NavigateBack();
                else if (App.IsUserRegistered())
                    await _navigationService.SetRootPage<AppShell>();
                else
                    await _navigationService.SetRootPage<OnboardingPage>();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while leaving the operation page");
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is GenericOperationModel model)
            {
                _model = model;
                ConfirmedViewModel.Title = model.Title;
                ConfirmedViewModel.Info = model.Info;
                HideBackButton = model.HideBackButton;
                HasSharedAccountsAvailable = model.HasSharedAccountsAvailable;
                ShowState(confirmation: !model.StartImmediately, inProgress: model.StartImmediately);

                // Started here: a page set as root gets no OnNavigatedTo.
                if (model.StartImmediately)
                    Task.Run(RunOperation);
            }
            return base.OnNavigatingTo(parameter);
        }
    }
}
