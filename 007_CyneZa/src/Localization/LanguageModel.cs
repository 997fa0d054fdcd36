using System.Globalization;

namespace CyneZa.Localization
{
    /// <summary>
    /// Describes a selectable UI language. Equality depends only on Culture; Name and the
    /// current-language flag are ignored.
    /// </summary>
    public class LanguageModel : IEquatable<LanguageModel>
    {
        public string Name { get; set; }
        public CultureInfo Culture { get; set; }
        public bool IsCurrentLanguge { get; set; }

        public bool Equals(LanguageModel other)
        {
            // Returns false for null, so comparing against a CurrentLanguage that is not yet set
            // works.
            if (other is null)
            {
                return false;
            }

            return Culture.Equals(other.Culture);
        }
    }
}
