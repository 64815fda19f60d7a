using System.Globalization;

namespace CheetahPrintUtility.Controls;

/// <summary>
/// An entry for a number between MinimumValue and MaximumValue with at most
/// MaximumDecimalPlaces decimals; other text is refused as it is typed.
/// </summary>
public class NumericEntryWithBorder : EntryWithBorder
{
    public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(nameof(MinimumValue), typeof(double), typeof(NumericEntryWithBorder), double.MinValue);
    public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(nameof(MaximumValue), typeof(double), typeof(NumericEntryWithBorder), double.MaxValue);
    public static readonly BindableProperty MaximumDecimalPlacesProperty = BindableProperty.Create(nameof(MaximumDecimalPlaces), typeof(int), typeof(NumericEntryWithBorder), 0);

    public NumericEntryWithBorder()
    {
        Entry.Keyboard = Keyboard.Numeric;
    }

    public double MinimumValue
    {
        get => (double)GetValue(MinimumValueProperty);
        set => SetValue(MinimumValueProperty, value);
    }

    public double MaximumValue
    {
        get => (double)GetValue(MaximumValueProperty);
        set => SetValue(MaximumValueProperty, value);
    }

    public int MaximumDecimalPlaces
    {
        get => (int)GetValue(MaximumDecimalPlacesProperty);
        set => SetValue(MaximumDecimalPlacesProperty, value);
    }

    /// <summary>
    /// Takes an empty text and a lone minus sign while typing; otherwise a number in range with no
    /// more decimals than allowed.
    /// </summary>
    protected override bool Accepts(string text)
    {
        if (string.IsNullOrEmpty(text) || (text == "-" && MinimumValue < 0))
        {
            return true;
        }
        var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        int decimals = text.Contains(separator) ? text.Length - text.IndexOf(separator) - separator.Length : 0;
        return decimals <= MaximumDecimalPlaces
            && double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value)
            && value >= MinimumValue && value <= MaximumValue;
    }
}
