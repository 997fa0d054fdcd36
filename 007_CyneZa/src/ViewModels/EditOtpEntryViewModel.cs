using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using Microsoft.Extensions.Logging;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// Renames or deletes one OTP entry; the navigation parameter is the entry id. The accounts
    /// list reloads itself when it is returned to.
    /// </summary>
    public class EditOtpEntryViewModel : ViewModelBase
    {
        private readonly IOtpEntriesService _otpEntriesService;
        private readonly INavigationService _navigationService;
        private readonly IPopUpsManager _popUpsManager;
        private readonly IToastsManager _toastsManager;
        private readonly ILogger<EditOtpEntryViewModel> _log;

        private string _id;
        private string _issuer;
        private string _accountName;

        public string Issuer
        {
            get => _issuer;
            set => SetProperty(ref _issuer, value);
        }

        public string AccountName
        {
            get => _accountName;
            set => SetProperty(ref _accountName, value);
        }

        public ICommand SaveCommand { get; }
        public ICommand DeleteCommand { get; }

        public EditOtpEntryViewModel(IOtpEntriesService otpEntriesService,
            INavigationService navigationService,
            IPopUpsManager popUpsManager,
            IToastsManager toastsManager,
            ILogger<EditOtpEntryViewModel> log)
        {
            _otpEntriesService = otpEntriesService;
            _navigationService = navigationService;
            _popUpsManager = popUpsManager;
            _toastsManager = toastsManager;
            _log = log;

            SaveCommand = new Command(async () => await OnSave());
            DeleteCommand = new Command(async () => await OnDelete());
        }

        async Task OnSave()
        {
            try
            {
                await _otpEntriesService.Update(_id, Issuer, AccountName);
                await _navigationService.NavigateBack();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while saving the OTP entry");
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["Exception.Generic"], ex.Message);
            }
        }

        async Task OnDelete()
        {
            await _popUpsManager.ShowConfirmationPopup(
                LocalizedResources.Instance["Otp.DeleteConfirmationPopup.Title"],
                LocalizedResources.Instance["Otp.DeleteConfirmationPopup.Content"],
                LocalizedResources.Instance["Button.Delete"],
                OnDeleteConfirmed,
                isCritical: true);
        }

        async Task OnDeleteConfirmed()
        {
            try
            {
                if (await _otpEntriesService.Delete(_id))
                    await _navigationService.NavigateBack();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while deleting the OTP entry");
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["Exception.Generic"], ex.Message);
            }
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            _id = parameter as string;
            try
            {
                var entry = await _otpEntriesService.GetById(_id);
                Issuer = entry?.Issuer;
                AccountName = entry?.AccountName;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while loading the OTP entry");
            }
        }
    }
}
