/*
 * Holds the single app-wide string lookup over the AppResources resources and the culture used for
 * lookups. Changing CurrentCultureInfo notifies listeners that every property changed, so bindings
 * through the indexer re-read their strings.
 */
using CyneZa.Resources.Resx;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace CyneZa.Localization
{
    public class LocalizedResources : INotifyPropertyChanged
    {
        public static LocalizedResources Instance { get; }

        static readonly CultureInfo defaultCultureInfo;
        static readonly ResourceManager resourceManager;

        CultureInfo _currentCultureInfo;
        public CultureInfo CurrentCultureInfo
        {
            get => _currentCultureInfo;
            set
            {
                // The check compares references, so assigning a different CultureInfo instance
                // with the same name still counts as a change and notifies listeners.
                if (!ReferenceEquals(_currentCultureInfo, value))
                {
                    _currentCultureInfo = value;
                    // An empty property name means all properties changed, which includes the
                    // indexer.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
                }
            }
        }

        /// <summary>
        /// ResourceManager returns null for a key that has no resource.
        /// </summary>
        public string this[string key] => resourceManager.GetString(key, CurrentCultureInfo);

        static LocalizedResources()
        {
            // Instance is created in the static constructor, so it is built once, on first access
            // to the type.
            Instance = new LocalizedResources();
            defaultCultureInfo = CultureInfo.CurrentUICulture;
            resourceManager = new ResourceManager(typeof(AppResources));
        }

        protected LocalizedResources()
        {
            CurrentCultureInfo = defaultCultureInfo;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
