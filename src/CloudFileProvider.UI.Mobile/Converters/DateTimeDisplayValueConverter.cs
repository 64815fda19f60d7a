/*
 * Turns a bound DateTime into the culture's short-date text with a two-digit year. Null or
 * non-DateTime values give empty text, and converting back throws.
 */
using System.Globalization;

using Microsoft.Maui.Controls;
namespace CloudFileProvider.UI.Mobile.Converters;

internal class DateTimeDisplayValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        DateTime? dt = value as DateTime?;
        if (dt == null)
        {
            return string.Empty;
        }

        string shortDatePattern = culture.DateTimeFormat.ShortDatePattern;
        // Only a four-letter year token is shortened, so M/d/yyyy becomes M/d/yy.
        shortDatePattern = shortDatePattern.Replace("yyyy", "yy");
        return string.Format(culture, "{0}", dt.Value.ToString(shortDatePattern, culture));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
