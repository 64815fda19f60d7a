/*
 * Renders a bound long byte count as a size in the largest 1024-based unit, rounded to one
 * decimal. Zero, negative or non-long values give empty text.
 */
using System.Globalization;

using Microsoft.Maui.Controls;
namespace CloudFileProvider.UI.Mobile.Converters;

internal class FileSizeDisplayValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            var bytes = (long)value;

            if (bytes <= 0)
            {
                return string.Empty;
            }
            var sizes = new[] { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

            // Order is the whole number of powers of 1024 in bytes. For example, 1536 gives a log
            // of about 1.06, so order is 1, the scaled size is 1.5, and the output is 1.5KB.
            var order = (int)Math.Floor(Math.Log(bytes, 1024));
            var scaledSize = Math.Round(bytes / Math.Pow(1024, order), 1);

            return (Math.Sign(bytes) * scaledSize) + sizes[order];
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
