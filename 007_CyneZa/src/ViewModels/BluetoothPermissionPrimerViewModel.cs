using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Pages;
using CyneZa.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    public sealed class BluetoothPermissionPrimerViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly ILogger<BluetoothPermissionPrimerViewModel>? _logger;

        private BluetoothPermissionPrimerArgs? _args;
        private string _title = "";
        private string _body = "";

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public string Body
        {
            get => _body;
            private set => SetProperty(ref _body, value);
        }

        public ICommand ContinueCommand { get; }

        public ICommand CancelCommand { get; }

        public BluetoothPermissionPrimerViewModel(INavigationService navigationService, ILogger<BluetoothPermissionPrimerViewModel>? logger = null)
        {
            _navigationService = navigationService;
            _logger = logger;

            ContinueCommand = new Command(async () => await ContinueAsync());
            CancelCommand = new Command(async () => await CancelAsync());
        }

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is BluetoothPermissionPrimerArgs args)
            {
                _args = args;
            }
            else
            {
                _logger?.LogWarning("Bluetooth primer opened without {ArgsType}", nameof(BluetoothPermissionPrimerArgs));
            }

            var r = LocalizedResources.Instance;
            Title = r["BluetoothPermissionPrimer.Title"];
            Body = r["BluetoothPermissionPrimer.Body.iOS"];

            return Task.CompletedTask;
        }

        public override async Task OnClosing()
        {
            TryComplete(proceed: false);
            await Task.CompletedTask;
        }

        private async Task CancelAsync()
        {
            TryComplete(proceed: false);
            await _navigationService.Close<BluetoothPermissionPrimerPage>();
        }

        private async Task ContinueAsync()
        {
            PermissionStatus status = PermissionStatus.Unknown;
            try
            {
                status = await MainThread.InvokeOnMainThreadAsync(RequestBluetoothPermissionOsAsync);
            }
            finally
            {
                BluetoothPermissionPromptAvailability.MarkOsPromptAttemptFinished();
            }

            bool proceed = status == PermissionStatus.Granted;
            if (!proceed)
            {
                _logger?.LogInformation("Bluetooth permission request finished with status {Status}", status);
            }

            TryComplete(proceed);
            await _navigationService.Close<BluetoothPermissionPrimerPage>();
        }

        private static Task<PermissionStatus> RequestBluetoothPermissionOsAsync()
#if IOS
            => Permissions.RequestAsync<Permissions.Bluetooth>();
#else
            // The phone's stand-in permission dialog (stubs/Devices).
            => StandIns.BluetoothPermissionStandIn.RequestAsync();
#endif

        private void TryComplete(bool proceed)
        {
            var tcs = _args?.Completion;
            if (tcs is null || tcs.Task.IsCompleted)
            {
                return;
            }

            tcs.TrySetResult(proceed);
        }
    }
}
