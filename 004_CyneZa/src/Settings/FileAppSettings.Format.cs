namespace CyneZa.Settings;

public sealed partial class FileAppSettings
{
    /// <summary>
    /// The stored text for a value, in the forms Parse reads back (invariant culture, booleans as
    /// "true"/"false"); null for a null value, which Set takes as removing the key.
    /// </summary>
    private static string? Format<T>(T value)
    {
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        return value switch
        {
            null => null,
            string text => text,
            bool flag => flag ? "true" : "false",
            int intValue => intValue.ToString(culture),
            long longValue => longValue.ToString(culture),
            double doubleValue => doubleValue.ToString("R", culture),
            _ => throw new NotSupportedException($"Settings of type {typeof(T).Name} are not supported"),
        };
    }
}
