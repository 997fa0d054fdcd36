/*
 * Exposes one bindable command for the home screen. When executed, it asynchronously navigates to
 * the main scanner page through the injected navigation service; the view model holds no other
 * state.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Pages.ScannerPages;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;

        public ICommand StartQrScannerCommand { get; }

        public HomeViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            StartQrScannerCommand = new Command(async () => await OnStartQrScanner());
        }

        async Task OnStartQrScanner()
        {
            await _navigationService.NavigateToPage<MainScannerPage>();
        }
    }
}
