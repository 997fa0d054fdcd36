/*
 * Shows and changes two interface preferences: whether the scanner tab opens at start, and the
 * display language. On navigation it reads the stored home tab and the current language name into
 * bindable properties, while a loading flag keeps those reads from being written back to storage.
 * Later user toggles do write the home tab. The language command resolves a popup from the service
 * container and shows it on a background task.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Localization;
using CyneZa.Popups.LanguageSettings;
using CyneZa.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using static Communication.Constants;

namespace CyneZa.ViewModels;

public class InterfaceSettingsViewModel : ViewModelBase
{
    readonly IPopUpsManager _popUpsManager;
    readonly IServiceProvider _serviceProvider;
    readonly ILogger<InterfaceSettingsViewModel> _log;
    private string _currentLanguageName;
    private bool _isOpenScannerOnStartEnabled;
    /// <summary>
    /// Set only inside OnNavigatingTo, so loading the stored value into IsOpenScannerOnStartEnabled
    /// does not write it back or log it.
    /// </summary>
    private bool _isLoading;

    public string CurrentLanguageName
    {
        get { return _currentLanguageName; }
        set { SetProperty(ref _currentLanguageName, value); }
    }

    public bool IsOpenScannerOnStartEnabled
    {
        get { return _isOpenScannerOnStartEnabled; }
        set
        {
            // SetProperty returns true only when the value changed, so assigning the same value
            // stores nothing.
            if (SetProperty(ref _isOpenScannerOnStartEnabled, value) && !_isLoading)
            {
                // Turning the switch off stores HomeTabPreference.Default, not whichever tab was
                // home before.
                TabPages newTab = value ? TabPages.Scanner : HomeTabPreference.Default;
                HomeTabPreference.Set(newTab);
                _log.LogInformation("Home tab set to {HomeTab}", newTab);
            }
        }
    }

    public Command ChangeLanguageCommand { get; }

    public InterfaceSettingsViewModel(IPopUpsManager popUpsManager, IServiceProvider serviceProvider, ILogger<InterfaceSettingsViewModel> log)
    {
        _popUpsManager = popUpsManager;
        _serviceProvider = serviceProvider;
        _log = log;
        ChangeLanguageCommand = new(() =>
        {
            // The command returns right away without awaiting the popup.
            Task.Run(OnChangeLanguage);
        });
    }

    public override Task OnNavigatingTo(object parameter)
    {
        _isLoading = true;
        try
        {
            IsOpenScannerOnStartEnabled = HomeTabPreference.Get() == TabPages.Scanner;
            CurrentLanguageName = LanguagesManager.CurrentLanguage.Name;
        }
        catch(Exception ex)
        {
            _log.LogError(ex, "Error during InterfaceSettingsViewModel OnNavigatingTo");
        }
        finally
        {
            // Reset in finally, so later toggles persist even if reading the preferences throws.
            _isLoading = false;
        }
        return base.OnNavigatingTo(parameter);
    }

    private async Task OnChangeLanguage()
    {
        var popup = _serviceProvider.GetService<LanguageSettingsPopup>();
        await _popUpsManager.ShowSimplePopup(popup);
    }
}
