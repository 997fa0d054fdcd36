using System.Globalization;

namespace CyneZa.Converters;

/// <summary>Turns a count into a list of that many items, one per PIN dot.</summary>
public class LengthToListConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => Enumerable.Range(0, value is int length ? length : 0).ToList();

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
