using System.Globalization;
using Microsoft.Maui.Controls;

namespace CloudFileProvider.UI.Mobile.Converters;

/// <summary>
/// Converts a full path string to only the filename portion of the string.
/// </summary>
public class PathToFilenameValueConverter : IValueConverter
{
    /// <inheritdoc/>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => Path.GetFileName(value?.ToString() ?? string.Empty);

    /// <inheritdoc/>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
