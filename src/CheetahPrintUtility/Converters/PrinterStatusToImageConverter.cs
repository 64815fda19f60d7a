/*
 * Turns a printer status value into an image for a MAUI binding, picking one of two icon sets from
 * the converter parameter. Any input that is not a status, or a status with no match, gives null.
 */
using System;
using System.Globalization;
using CheetahPrintUtility.Models;
using Microsoft.Maui.Controls;

namespace CheetahPrintUtility.Converters
{
    public class PrinterStatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PrinterStatusDetailsModel.PrinterStatus status)
            {
                // Parse the parameter to determine whether the widget images are used
                var isWidgetContext = false;

                // Only a string that parses as a bool can pick the widget set. A null, non-string
                // or unparsable parameter such as "yes" keeps the default icons.
                if (parameter is string paramString && bool.TryParse(paramString, out var b))
                    isWidgetContext = b;

                // The widget set has no image for Info or Question, so the bound image shows
                // nothing for them.
                return status switch
                {
                    PrinterStatusDetailsModel.PrinterStatus.Connected => isWidgetContext ? ImageSource.FromFile("greenstatus.png") : ImageSource.FromFile("check_green.png"),
                    PrinterStatusDetailsModel.PrinterStatus.Warning => isWidgetContext ? ImageSource.FromFile("yellowstatus.png") : ImageSource.FromFile("warning.png"),
                    PrinterStatusDetailsModel.PrinterStatus.Error => isWidgetContext ? ImageSource.FromFile("redstatus.png") : ImageSource.FromFile("critical_error.png"),
                    PrinterStatusDetailsModel.PrinterStatus.Info => isWidgetContext ? null : ImageSource.FromFile("information.png"),
                    PrinterStatusDetailsModel.PrinterStatus.Question => isWidgetContext ? null : ImageSource.FromFile("question.png"),
                    _ => null
                };
            }
            return null;
        }

        public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The converter only works one way, from status to image.
            throw new NotSupportedException();
        }
    }
}
