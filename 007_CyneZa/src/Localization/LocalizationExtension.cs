/*
 * A XAML markup extension that returns the localized string for Key, set as its content property.
 * It returns a plain string when the markup is evaluated, so the value does not follow later
 * language changes.
 */
using System.Resources;

namespace CyneZa.Localization
{
    [ContentProperty(nameof(Key))]
    [AcceptEmptyServiceProvider]
    class LocalizationExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing key yields null instead of throwing.
            if (Key == null)
            {
                return null;
            }

            return LocalizedResources.Instance[Key];
        }
    }
}
