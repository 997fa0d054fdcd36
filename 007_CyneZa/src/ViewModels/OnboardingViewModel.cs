/*
 * Drives a four-page onboarding carousel with a single button. InitializeOnBoarding builds three
 * image pages with localized titles and text, followed by a final steps page. Position tracks the
 * current page, and each change recalculates IsFinalPosition and the button caption. Pressing the
 * button advances one page until the last page. There it either navigates back, when opened as a
 * quick start guide, or makes the registration scanner page the new root. The guide flag comes
 * from the navigation parameter, so OnNavigatingTo must run before the final press for it to
 * count.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Pages.ScannerPages;
using System.Collections.ObjectModel;
using System.Windows.Input;
namespace CyneZa.ViewModels
{
    public class OnboardingViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        public ObservableCollection<OnboardingModel> Items
        {
            get => _items;
            set { SetProperty(ref _items, value); }
        }
        public int Length => Items.Count;
        /// <summary>
        /// Setting Position also sets IsFinalPosition and raises ButtonText. ButtonText is computed
        /// and has no setter of its own to notify the view.
        /// </summary>
        public int Position
        {
            get => _position;
            set
            {
                SetProperty(ref _position, value);
                IsFinalPosition = LastPositionReached();
                RaisePropertyChanged(nameof(ButtonText));
            }
        }
        public bool IsFinalPosition { get => _isFinalPosition; set => SetProperty(ref _isFinalPosition, value); }
        /// <summary>
        /// The caption uses the Start label on the last page and the Next label on every other
        /// page.
        /// </summary>
        public string ButtonText => LocalizedResources.Instance[IsFinalPosition ? "Label.OnboardingPage.Button.Start" :  "Label.OnboardingPage.Button.Next"];

        public ICommand? ButtonPressedCommand { get; private set; }
        public ICommand? LinkCommand { get; private set; }

        private ObservableCollection<OnboardingModel> _items;
        private int _position;
        private bool _isQuickStartGuide;
        private bool _isFinalPosition;

        public OnboardingViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // OnButtonPressed runs on the calling (UI) thread, and the command awaits it.
            ButtonPressedCommand = new Command(async () => await OnButtonPressed());
            // The URL is opened on the main thread in the system's preferred browser mode.
            LinkCommand = new Command<string>((url) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Microsoft.Maui.ApplicationModel.Browser.OpenAsync(url, Microsoft.Maui.ApplicationModel.BrowserLaunchMode.SystemPreferred);
                });
            });
            // Items is filled here, so Position changes can compare against Items.Count from the
            // start.
            InitializeOnBoarding();
        }

        private void InitializeOnBoarding()
        {
            // The fourth entry sets only IsSteps. Because it is last, it is the page on which the
            // button reads Start.
            var onboarding = new ObservableCollection<OnboardingModel>
            {
                new OnboardingModel
                {
                    Title = LocalizedResources.Instance["Label.OnboardingPage.SSO.Title"],
                    Content = LocalizedResources.Instance["Label.OnboardingPage.SSO.Text"],
                    IsImage = true,
                    IsSteps = false,
                    ImageUrl = "wizard_web_services.png",
                },
                new OnboardingModel
                {
                    Title = LocalizedResources.Instance["Label.OnboardingPage.PcLogin.Title"],
                    Content = LocalizedResources.Instance["Label.OnboardingPage.PcLogin.Text"],
                    IsImage = true,
                    IsSteps = false,
                    ImageUrl = "wizard_pc_login.png",
                },
                new OnboardingModel
                {
                    Title = LocalizedResources.Instance["Label.OnboardingPage.OtpManager.Title"],
                    Content = LocalizedResources.Instance["Label.OnboardingPage.OtpManager.Text"],
                    IsImage = true,
                    IsSteps = false,
                    ImageUrl = "wizard_otp_manager.png",
                },
                new OnboardingModel
                {
                    IsSteps = true,
                }
            };
            Items = onboarding;
        }

        private async Task OnButtonPressed()
        {
            if (!IsFinalPosition)
            {
                MoveToNextPosition();
            }
            else
            {
                // The quick start guide flag decides whether the last press returns to the
                // previous page or replaces the root page.
                if (_isQuickStartGuide)
                {
                    await _navigationService.NavigateBack();
                }
                else
                {
                    await _navigationService.SetRootPage<RegistrationScannerPage>();
                }
            }
        }

        private void MoveToNextPosition()
        {
            // Called only while IsFinalPosition is false. With four items, Position goes 0, 1, 2,
            // 3 and stops at 3, where LastPositionReached becomes true.
            Position += 1;
        }

        private bool LastPositionReached()
        {
            // With the four items built above, the last index is 3, so only Position 3 counts as
            // final.
            return Position == Items.Count - 1;
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // A non-null parameter must be a boxed bool, or the cast throws. Null leaves the
            // previous flag, which starts false.
            if (parameter != null)
                _isQuickStartGuide = (bool)parameter;

            return Task.CompletedTask;
        }
    }
}
