/*
 * Shows and saves the Bluetooth-only PC unlock preference: the value is read from Preferences when
 * the page is opened and written back with a log entry whenever the user changes it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace CyneZa.ViewModels
{
    public class AdvancedSettingsViewModel : ViewModelBase
    {
        readonly ILogger<AdvancedSettingsViewModel> _log;

        bool _isBluetoothOnlyUnlockEnabled;

        bool _isLoading;

        public bool IsBluetoothOnlyUnlockEnabled
        {
            get => _isBluetoothOnlyUnlockEnabled;
            set
            {
                // Persists only when SetProperty reports a change and the value is not being
                // loaded in OnNavigatingTo.
                if (SetProperty(ref _isBluetoothOnlyUnlockEnabled, value) && !_isLoading)
                {
                    Preferences.Set(Defines.BLE_ONLY_PC_UNLOCK, value);
                    _log.LogInformation("Bluetooth-only PC unlock set to {Enabled}", value);
                }
            }
        }

        public AdvancedSettingsViewModel(ILogger<AdvancedSettingsViewModel> log)
        {
            _log = log;
        }

        public override Task OnNavigatingTo(object parameter)
        {
            _isLoading = true;
            try
            {
                IsBluetoothOnlyUnlockEnabled = Preferences.Get(Defines.BLE_ONLY_PC_UNLOCK, false);
            }
            finally
            {
                // Cleared in finally so a failed read cannot leave later changes unsaved.
                _isLoading = false;
            }

            return base.OnNavigatingTo(parameter);
        }
    }
}
