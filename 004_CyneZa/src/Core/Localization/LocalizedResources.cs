/*
 * Serves localized strings from the AppResources resource set through a string indexer, using the
 * culture held by the shared Instance. Changing CurrentCultureInfo raises PropertyChanged with an
 * empty property name, which signals that every property changed, so bound indexer lookups
 * refresh.
 */
using CyneZa.Core.Resources.Resx;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace CyneZa.Core.Localization
{
    public class LocalizedResources : INotifyPropertyChanged
    {
        /// <summary>
        /// Captured once, when the type is first initialized; later changes to the thread's UI
        /// culture do not affect it.
        /// </summary>
        private static readonly CultureInfo defaultCultureInfo = CultureInfo.CurrentUICulture;
        private static readonly ResourceManager resourceManager = new ResourceManager(typeof(AppResources));

        public static LocalizedResources Instance { get; } = new LocalizedResources();

        private CultureInfo _currentCultureInfo;

        public CultureInfo CurrentCultureInfo
        {
            get { return _currentCultureInfo; }
            set
            {
                if (_currentCultureInfo != value)
                {
                    _currentCultureInfo = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
                }
            }
        }

        public string this[string key]
        {
            get
            {
                return resourceManager.GetString(key, CurrentCultureInfo);
            }
        }

        protected LocalizedResources()
        {
            CurrentCultureInfo = defaultCultureInfo;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

    }
}
