/*
 * Handles the PIN-entry step of a stepped flow, keeping the typed PIN and step counters for the
 * page to bind to. Confirming passes a non-empty PIN to the confirmation page through the
 * navigation service, and cancelling clears it. On arrival at the page it asks the authentication
 * service whether biometrics are available and sets the total step count to 5 or 4.
 */
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Pages.PinPages;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyneZa.ViewModels.PinViewModels
{
    public class SetPinViewModel : ViewModelBase
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IPopUpsManager _popUpsManager;
        private readonly INavigationService _navigationService;
        private readonly ILogger<SetPinViewModel> _log;

        /// <summary>
        /// Starts at 4 and keeps that value until OnNavigatingTo has finished the biometric check.
        /// </summary>
        private int _countOfSteps = 4;
        public int CountOfSteps
        {
            get => _countOfSteps;
            set
            {
                SetProperty(ref _countOfSteps, value);
            }
        }

        public int CurrentStep
        {
            // Fixed at 3, so this page shows as step 3 of either total, for example 3 of 5 when
            // biometrics are available.
            get => 3;
        }

        private string _pin = "";
        public string Pin
        {
            get => _pin;
            set
            {
                SetProperty(ref _pin, value);
            }
        }

        public ICommand ConfirmCommand { get; }
        public ICommand CancelCommand { get; }

        public SetPinViewModel(IAuthenticationService authenticationService,
            IPopUpsManager popUpsManager,
            INavigationService navigationService,
            ILogger<SetPinViewModel> log)
        {
            _authenticationService = authenticationService;
            _popUpsManager = popUpsManager;
            _navigationService = navigationService;
            _log = log;

            ConfirmCommand = new Command(async () => await Confirmed());

            CancelCommand = new Command(() => { Pin = string.Empty; });
        }

        private async Task Confirmed()
        {
            try
            {
                // An empty PIN is ignored; beyond length, no other check is made before moving on.
                if (Pin.Length > 0)
                {
                    await _navigationService.NavigateToPage<ConfirmPinPage>(Pin, false, false);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the user stays on this page without feedback.
                _log?.LogError(ex, "Error when navigating to confirmation page");
            }
        }

        public override async Task OnNavigatingTo(object param)
        {
            bool IsAvailableBiometric = await _authenticationService.IsAvailableBiometric();
            if (IsAvailableBiometric)
            {
                // The extra step counts a biometric stage in the flow.
                CountOfSteps = 5;
            }
            else
            {
                CountOfSteps = 4;
            }
        }
    }
}
