using System.Globalization;

namespace CheetahPrintUtility.Converters;

/// <summary>
/// The printer holds lengths in mils (thousandths of an inch); this shows them in the chosen
/// unit with that unit's decimals and reads them back. With the parameter "true" the unit's
/// name follows the number; a double target gets the number itself.
/// </summary>
public class MilsToUnitOfMeasurementStringConverter : IValueConverter
{
    public const int Inches = 0;
    public const int Millimetres = 1;
    private const double MillimetresPerMil = 0.0254;

    public int Unit { get; set; }

    public static int DecimalPlaces(int unit) => unit == Millimetres ? 2 : 3;

    public static string UnitName(int unit) => unit == Millimetres ? "mm" : "in";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        double length = System.Convert.ToInt32(value) * (Unit == Millimetres ? MillimetresPerMil : 0.001);
        if (targetType == typeof(double))
        {
            return Math.Round(length, DecimalPlaces(Unit));
        }
        var text = length.ToString("F" + DecimalPlaces(Unit), culture);
        return parameter as string == "true" ? $"{text} {UnitName(Unit)}" : text;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!double.TryParse(value as string, NumberStyles.Float, culture, out var length))
        {
            return Binding.DoNothing;
        }
        return (int)Math.Round(length / (Unit == Millimetres ? MillimetresPerMil : 0.001));
    }
}
