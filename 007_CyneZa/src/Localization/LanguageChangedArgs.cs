namespace CyneZa.Localization
{
    /// <summary>
    /// Event payload that pairs the previous language with the newly selected one.
    /// </summary>
    public class LanguageChangedArgs
    {
        public LanguageModel OldLanguage { get; set; }
        public LanguageModel NewLanguage { get; set; }
    }
}
