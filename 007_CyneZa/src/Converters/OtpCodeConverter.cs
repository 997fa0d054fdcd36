/*
 * Splits a string with a space at its midpoint for display. For "123456" the midpoint is 3, giving
 * "123 456". Values that are not strings are passed through, and ConvertBack returns its input
 * unchanged, so the space is not removed.
 */
using System;

namespace CyneZa.Converters;

class OtpCodeConverter : Microsoft.Maui.Controls.IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is string otpKey)
        {
            int keyLength = otpKey.Length;
            // Integer division puts the space before the middle character on odd lengths:
            // "1234567" has length 7, so the space goes at 3, giving "123 4567". An empty string
            // becomes a single space.
            int insertPos = keyLength / 2;

            return otpKey.Insert(insertPos, " ");
        }

        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value;
    }
}
