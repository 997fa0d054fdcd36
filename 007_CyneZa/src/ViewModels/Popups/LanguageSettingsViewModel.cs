using CyneZa.Localization;
using CyneZa.Modules;
using CyneZa.ViewModels;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CyneZa.Popups.LanguageSettings;

/// <summary>
/// Lists the available languages with the current one marked; choosing one switches the app's
/// language through LanguagesManager and closes the popup.
/// </summary>
public class LanguageSettingsViewModel : ViewModelBase
{
    private readonly ILogger<LanguageSettingsViewModel> _log;

    public ObservableCollection<LanguageModel> Languages { get; } = new();

    public ICommand LanguageSelectedCommand { get; }

    public LanguageSettingsViewModel(ILogger<LanguageSettingsViewModel> log)
    {
        _log = log;

        foreach (var language in LanguagesManager.AvailableLanguges)
        {
            language.IsCurrentLanguge = language.Equals(LanguagesManager.CurrentLanguage);
            Languages.Add(language);
        }

        LanguageSelectedCommand = new Command<LanguageModel>(async language => await OnLanguageSelected(language));
    }

    async Task OnLanguageSelected(LanguageModel language)
    {
        try
        {
            if (language != null && LanguagesManager.TrySetLanguage(language))
                _log.LogInformation("Language changed to {Language}", language.Name);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error while changing the language");
        }
        finally
        {
            await PopUpsManager.CloseAll();
        }
    }
}
