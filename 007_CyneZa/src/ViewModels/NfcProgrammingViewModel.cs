using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Utils;
using CyneZa.ViewModels.ScannerViewModels;
using Microsoft.Extensions.Logging;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// Programs an NFC tag for a workstation once the page is shown: the tag gets the app link
    /// (valvavan://authenticator/, action "nfc-u") with the workstation id, from which FlowsDirector
    /// starts the NFC logon, and is then protected with the NFC protection key from the
    /// configuration code.
    /// </summary>
    public class NfcProgrammingViewModel : ViewModelBase
    {
        private readonly INativeNfcService _nfcService;
        private readonly INavigationService _navigationService;
        private readonly IToastsManager _toastsManager;
        private readonly ILogger<NfcProgrammingViewModel> _log;

        private NfcProgrammingParameters _parameters;
        private CancellationTokenSource _cts;
        private bool _isScanning;
        private bool _showNavigationBar = true;
        private string _title = LocalizedResources.Instance["NavigationPage.Title.NfcConfiguration"];
        private string _description = LocalizedResources.Instance["NfcProgrammingPage.DefaultDescription"];

        public bool IsScanning
        {
            get => _isScanning;
            set => SetProperty(ref _isScanning, value);
        }

        public bool ShowNavigationBar
        {
            get => _showNavigationBar;
            set => SetProperty(ref _showNavigationBar, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public NfcProgrammingViewModel(INativeNfcService nfcService,
            INavigationService navigationService,
            IToastsManager toastsManager,
            ILogger<NfcProgrammingViewModel> log)
        {
            _nfcService = nfcService;
            _navigationService = navigationService;
            _toastsManager = toastsManager;
            _log = log;
        }

        async Task ProgramTag()
        {
            IsScanning = true;
            var result = await ErrorsHandler.HandleNFCOperationErrors(async () =>
            {
                await _nfcService.GetNtagModelAsync(_cts.Token);
                await _nfcService.SendUrlAsync($"valvavan://authenticator/?action=nfc-u&wid={_parameters.WorkstationId}", cancellationToken: _cts.Token);
                bool isProtected = await _nfcService.SetPasswordAsync(_parameters.NfcProtectionKey, _cts.Token);
                if (!isProtected)
                    return new OperationResult(false, LocalizedResources.Instance["Exception.NFCError"], 5000);

                return new OperationResult(true, LocalizedResources.Instance["ConfigureNfc.Result.Success"], 3000);
            }, ex => _log.LogError(ex, "NFC programming failed"));
            IsScanning = false;

            _nfcService.DisposeConnectedTag(result.Success, result.ResultTitle);

            if (result.Success)
            {
                _toastsManager.ShowSuccessToast(result.ResultTitle, result.ResultDisplayTimeout);
                await _navigationService.NavigateBack();
            }
            else if (!_cts.IsCancellationRequested)
            {
                _toastsManager.ShowErrorToast(result.ResultTitle, result.ResultDescription ?? "", false, result.ResultDisplayTimeout);
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            _parameters = parameter as NfcProgrammingParameters;
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            return base.OnNavigatingTo(parameter);
        }

        public override Task OnNavigatedTo()
        {
            if (_parameters != null)
                Task.Run(ProgramTag);
            return base.OnNavigatedTo();
        }

        public override Task OnClosing()
        {
            _cts?.Cancel();
            return base.OnClosing();
        }
    }
}
