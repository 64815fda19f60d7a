/*
 * Negates a bool in both directions. Anything that is not true, including null, converts to true.
 */
using System.Globalization;

namespace CheetahPrintUtility.Converters;

public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);
}
