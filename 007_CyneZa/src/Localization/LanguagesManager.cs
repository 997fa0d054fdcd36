/*
 * Chooses and applies the app's UI language from a fixed list of two cultures. Initialize picks
 * the stored culture if there is one, otherwise the device culture or a mapped fallback, then
 * passes the choice to TrySetLanguage. TrySetLanguage updates LocalizedResources, the current
 * thread's cultures, the stored setting and every entry's IsCurrentLanguge flag, then raises
 * LanguageChanged. State is static and shared across the app.
 */
using Microsoft.AppCenter.Crashes;
using System.Globalization;

namespace CyneZa.Localization
{
    public class LanguagesManager
    {
        #region LANGUAGE_CHANGED
        /// <summary>
        /// Raised only when the language actually changes and a previous language existed, so the
        /// first selection at startup does not raise it.
        /// </summary>
        public static event LanguageChangedEventHandler LanguageChanged;
        public delegate void LanguageChangedEventHandler(LanguageChangedArgs languageChangedArgs);

        #endregion

        /// <summary>
        /// Display names are resolved once, when the type is first used, in whatever culture
        /// LocalizedResources has at that moment.
        /// </summary>
        public static readonly List<LanguageModel> AvailableLanguges = new()
        {
            new LanguageModel()
            {
                Name = LocalizedResources.Instance["en-US"],
                Culture = new CultureInfo("en-US"),
            },
            new LanguageModel()
            {
                Name = LocalizedResources.Instance["uk-UA"],
                Culture = new CultureInfo("uk-UA"),
            },
        };

        /// <summary>
        /// Null until the first successful TrySetLanguage.
        /// </summary>
        public static LanguageModel CurrentLanguage { get; protected set; }

        public static void Initialize()
        {
            try
            {
                LanguageModel newLanguage = null;
                // An empty default means nothing has been stored yet.
                string storedCultureName = AppSettings.Get(Defines.SELECTED_CULTURE_KEY, string.Empty);
                
                if (!string.IsNullOrEmpty(storedCultureName))
                {
                    // An unknown culture name makes the CultureInfo constructor throw, and the
                    // catch below reports it. A stored culture that is not in the list yields
                    // null, and TrySetLanguage then throws on it and is caught the same way. In
                    // both cases the language is left unchanged.
                    var selectedCulture = new CultureInfo(storedCultureName);
                    newLanguage = AvailableLanguges.FirstOrDefault(l => l.Culture.Equals(selectedCulture));
                }
                else
                {
                    var currentCulture = CultureInfo.CurrentUICulture;
                    newLanguage = AvailableLanguges.FirstOrDefault(l => l.Culture.Equals(currentCulture));
                    
                    // If userg device locale is not in allowed cultures - we set it from hardcoded locale list, instead of arbitrary content from global en-US localization.
                    if (newLanguage == null) 
                    {
                        // For example, a device culture of ru-RU or uk-UA maps to uk-UA, while
                        // de-DE or en-GB maps to en-US. Both targets are in the list, so this
                        // lookup finds a match.
                        if (currentCulture.Name == "ru-RU" || currentCulture.Name == "uk-UA")
                            currentCulture = new CultureInfo("uk-UA");
                        else
                            currentCulture = new CultureInfo("en-US");

                        newLanguage = AvailableLanguges.FirstOrDefault(l => l.Culture.Equals(currentCulture));
                    }
                }

                TrySetLanguage(newLanguage);
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Message", ex.Message },
                    { "ErrorType", ex.GetType().FullName },
                };
                // The error is reported to App Center and swallowed, so startup continues with
                // whatever language was already set.
                Crashes.TrackError(ex, properties);
            }

        }

        /// <summary>
        /// Returns true only when the given language differs by culture from the current one and
        /// has been applied. languageModel must not be null.
        /// </summary>
        public static bool TrySetLanguage(LanguageModel languageModel)
        {
            if (!languageModel.Equals(CurrentLanguage))
            {
                LanguageModel oldLanguage = CurrentLanguage;
                CurrentLanguage = languageModel;

                // Setting this raises PropertyChanged on LocalizedResources, which refreshes bound
                // localized strings.
                LocalizedResources.Instance.CurrentCultureInfo = CurrentLanguage.Culture;
                // Only the calling thread's cultures change here; other threads keep theirs.
                Thread.CurrentThread.CurrentCulture = CurrentLanguage.Culture;
                Thread.CurrentThread.CurrentUICulture = CurrentLanguage.Culture;

                // Persisting the choice makes the next Initialize take the stored-culture branch.
                AppSettings.Set(Defines.SELECTED_CULTURE_KEY, languageModel.Culture.Name);

                UpdateAvailableLanguages();

                // The first assignment from null sets the language without raising the event.
                if (oldLanguage != null)
                {
                    LanguageChanged?.Invoke(new LanguageChangedArgs
                    {
                        NewLanguage = CurrentLanguage,
                        OldLanguage = oldLanguage,
                    });
                }

                return true;
            }
            return false;
        }

        static void UpdateAvailableLanguages()
        {
            // Afterwards exactly one entry is flagged, provided CurrentLanguage is one of the
            // listed instances' cultures.
            AvailableLanguges.ForEach(l => l.IsCurrentLanguge = l.Equals(CurrentLanguage));
        }
    }
}
