using System.ComponentModel;
using System.Globalization;
using CheetahPrintUtility.Resources.Strings;

namespace CheetahPrintUtility.Helpers;

/// <summary>
/// The app's text in the current culture. Changing the culture tells every binding to the
/// indexer to read its text again.
/// </summary>
public class LocalizationResourceManager : INotifyPropertyChanged
{
    public static LocalizationResourceManager Current { get; } = new LocalizationResourceManager();

    public event PropertyChangedEventHandler PropertyChanged;

    public CultureInfo Culture { get; private set; } = CultureInfo.CurrentUICulture;

    /// <summary>
    /// The text for the key; the key itself when there is none.
    /// </summary>
    public string this[string key] => Localization.ResourceManager.GetString(key, Culture) ?? key;

    public void SetCulture(CultureInfo culture)
    {
        Culture = culture;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }
}
