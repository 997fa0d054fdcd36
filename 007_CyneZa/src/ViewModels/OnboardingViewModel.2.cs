/*
 * Drives a paged introduction of four slides with a single button that either advances or ends it.
 * Position is the shared state: setting it recomputes IsFinalPosition and raises a change for
 * ButtonText, so the label switches from Next to Start on the last slide. The button advances
 * until the last slide. It then goes back when the navigation parameter marked this as a quick
 * start guide, and otherwise replaces the root page with the registration scanner page.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Pages.ScannerPages;

namespace CyneZa.ViewModels;

public class OnboardingViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;
    private ObservableCollection<OnboardingModel> _items;
    private int _position;
    private bool _isQuickStartGuide;
    private bool _isFinalPosition;

    public ObservableCollection<OnboardingModel> Items
    {
        get => _items;
        set => SetProperty(ref _items, value);
    }

    public int Length => Items.Count;

    public int Position
    {
        get => _position;
        set
        {
            SetProperty(ref _position, value);
            IsFinalPosition = LastPositionReached();
            // ButtonText has no setter, so its change notification is raised by hand whenever
            // Position changes.
            RaisePropertyChanged("ButtonText");
        }
    }

    public bool IsFinalPosition
    {
        get => _isFinalPosition;
        set => SetProperty(ref _isFinalPosition, value);
    }

    public string ButtonText => LocalizedResources.Instance[IsFinalPosition ? "Label.OnboardingPage.Button.Start" : "Label.OnboardingPage.Button.Next"];

    public ICommand ButtonPressedCommand { get; private set; }
    public ICommand LinkCommand { get; private set; }

    public OnboardingViewModel(INavigationService navigationService)
    {
        _navigationService = navigationService;

        // Task.Run starts the handler on another thread, and the command does not await it.
        ButtonPressedCommand = new Command(() => Task.Run(OnButtonPressed));
        // Opening the browser is posted to the main thread, so the command returns before the URL
        // opens.
        LinkCommand = new Command<string>((string url) => MainThread.BeginInvokeOnMainThread(async () => { await Browser.OpenAsync(url); }));

        InitializeOnBoarding();
    }

    private void InitializeOnBoarding()
    {
        // Three image slides followed by one steps slide give four items, so the last index is 3
        // and Position 3 is the final one.
        var items = new ObservableCollection<OnboardingModel>
        {
            new OnboardingModel
            {
                Title = LocalizedResources.Instance["Label.OnboardingPage.SSO.Title"],
                Content = LocalizedResources.Instance["Label.OnboardingPage.SSO.Text"],
                IsImage = true,
                IsSteps = false,
                ImageUrl = "wizard_web_services.png"
            },
            new OnboardingModel
            {
                Title = LocalizedResources.Instance["Label.OnboardingPage.PcLogin.Title"],
                Content = LocalizedResources.Instance["Label.OnboardingPage.PcLogin.Text"],
                IsImage = true,
                IsSteps = false,
                ImageUrl = "wizard_pc_login.png"
            },
            new OnboardingModel
            {
                Title = LocalizedResources.Instance["Label.OnboardingPage.OtpManager.Title"],
                Content = LocalizedResources.Instance["Label.OnboardingPage.OtpManager.Text"],
                IsImage = true,
                IsSteps = false,
                ImageUrl = "wizard_otp_manager.png"
            },
            new OnboardingModel
            {
                IsSteps = true
            }
        };

        Items = items;
    }

    private async Task OnButtonPressed()
    {
        // With four items, presses at positions 0, 1 and 2 advance; a press at position 3 ends the
        // guide.
        if (IsFinalPosition == false)
            MoveToNextPosition();
        else if (_isQuickStartGuide)
            await _navigationService.NavigateBack();
        else
            await _navigationService.SetRootPage<RegistrationScannerPage>();
    }

    private void MoveToNextPosition()
    {
        Position++;
    }

    private bool LastPositionReached()
    {
        return Position == (Items.Count - 1);
    }

    public override Task OnNavigatingTo(object parameter)
    {
        if (parameter != null)
        {
            // A non-null parameter must be a boxed bool; a null parameter keeps the previous
            // value, which is false by default.
            _isQuickStartGuide = (bool)parameter;
        }

        return Task.CompletedTask;
    }
}
