// Stand-in for the CommunityToolkit.Maui package (not served here): the two value converters the
// app's XAML uses through the toolkit's XAML namespace.
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]

namespace CommunityToolkit.Maui.Converters
{
    /// <summary>True when the bound value is a string that is neither null nor empty.</summary>
    [AcceptEmptyServiceProvider]
    public class IsStringNotNullOrEmptyConverter : IValueConverter, IMarkupExtension<IsStringNotNullOrEmptyConverter>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is string text && !string.IsNullOrEmpty(text);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

        public IsStringNotNullOrEmptyConverter ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
    }

    /// <summary>Turns a bool into its opposite, both ways.</summary>
    [AcceptEmptyServiceProvider]
    public class InvertedBoolConverter : IValueConverter, IMarkupExtension<InvertedBoolConverter>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool flag ? !flag : throw new ArgumentException("Value is not a bool", nameof(value));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value, targetType, parameter, culture);

        public InvertedBoolConverter ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
