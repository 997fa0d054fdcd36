using CyneZa.Interfaces.Services;
using CyneZa.Utils;
using CyneZa.ViewModels.Controls;
using Microsoft.Extensions.Logging;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// The confirmation screen SignInEndingRouter sets as root when the sign-in cannot hand the
    /// foreground back to the browser. Continuing in the app dismisses it by hand.
    /// </summary>
    public class SignInCompletedViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly ILogger<SignInCompletedViewModel> _log;

        public SuccessViewModel SuccessViewModel { get; } = new SuccessViewModel();

        public ICommand ContinueInAppCommand { get; }

        public SignInCompletedViewModel(INavigationService navigationService, ILogger<SignInCompletedViewModel> log)
        {
            _navigationService = navigationService;
            _log = log;

            SuccessViewModel.StatusTitle = Localization.LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"];
            ContinueInAppCommand = new Command(async () => await OnContinueInApp());
        }

        async Task OnContinueInApp()
        {
            try
            {
                // Dismissed by hand, so the next resume has nothing to restore.
                TerminalRootPageState.Clear();
                await _navigationService.SetRootPage<AppShell>();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while continuing in the app after sign-in");
            }
        }
    }
}
