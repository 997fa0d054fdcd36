/*
 * Binds two toggles to persisted app settings: Bluetooth-only PC unlock, which defaults to off,
 * and keeping awake while linked, which defaults to on. OnNavigatingTo loads both values with
 * _isLoading set, so the setters update the UI without writing the values back. Later changes by
 * the user are saved and logged, and a change to keep-awake also asks the link notification
 * coordinator to refresh.
 */
using CyneZa.Modules.Ble;
using Microsoft.Extensions.Logging;

namespace CyneZa.ViewModels
{
    public class AdvancedSettingsViewModel : ViewModelBase
    {
        private readonly ILinkNotificationCoordinator _linkNotificationCoordinator;
        private readonly ILogger<AdvancedSettingsViewModel> _log;
        private bool _isBluetoothOnlyUnlockEnabled;
        private bool _isKeepAwakeWhileLinkedEnabled;
        /// <summary>
        /// This flag is true only while OnNavigatingTo loads values; it stops the setters from
        /// saving.
        /// </summary>
        private bool _isLoading;

        public bool IsBluetoothOnlyUnlockEnabled
        {
            get => _isBluetoothOnlyUnlockEnabled;
            set
            {
                // The value is saved only when SetProperty reports a change and no load is
                // running.
                if (SetProperty(ref _isBluetoothOnlyUnlockEnabled, value) && !_isLoading)
                {
                    AppSettings.Set(Defines.BLE_ONLY_PC_UNLOCK, value);
                    _log.LogInformation("Bluetooth-only PC unlock set to {Enabled}", value);
                }
            }
        }

        public bool IsKeepAwakeWhileLinkedEnabled
        {
            get => _isKeepAwakeWhileLinkedEnabled;
            set
            {
                if (SetProperty(ref _isKeepAwakeWhileLinkedEnabled, value) && !_isLoading)
                {
                    AppSettings.Set(Defines.KEEP_AWAKE_WHILE_LINKED, value);
                    _log.LogInformation("Keep awake while linked set to {Enabled}", value);
                    // Refresh is requested after the new keep-awake value has been stored.
                    _linkNotificationCoordinator.RefreshAsync();
                }
            }
        }

        public AdvancedSettingsViewModel(
            ILinkNotificationCoordinator linkNotificationCoordinator,
            ILogger<AdvancedSettingsViewModel> log)
        {
            _linkNotificationCoordinator = linkNotificationCoordinator;
            _log = log;
        }

        public override System.Threading.Tasks.Task OnNavigatingTo(object parameter)
        {
            _isLoading = true;
            // The finally block clears the flag even if reading a setting throws, so later toggles
            // still save.
            try
            {
                IsBluetoothOnlyUnlockEnabled = AppSettings.Get(Defines.BLE_ONLY_PC_UNLOCK, false);
                IsKeepAwakeWhileLinkedEnabled = AppSettings.Get(Defines.KEEP_AWAKE_WHILE_LINKED, true);
            }
            finally
            {
                _isLoading = false;
            }

            return base.OnNavigatingTo(parameter);
        }
    }
}
