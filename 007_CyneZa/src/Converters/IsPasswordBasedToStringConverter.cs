using System.Globalization;

namespace CyneZa.Converters;

/// <summary>Names the kind of workstation credentials: password-based or passwordless.</summary>
public class IsPasswordBasedToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is true ? "Password" : "Passwordless";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
