// Stand-in for the CommunityToolkit.Maui package, which is not served here: the Popup view, the
// toolkit's XAML namespace and a popup service, with only the members this app calls.
using Microsoft.Maui.Graphics;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views;

/// <summary>
/// A view shown above the current page. PopupService opens it; CloseAsync closes it.
/// </summary>
public class Popup : ContentView
{
    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);

    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
        BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    /// <summary>
    /// Raised once when the popup closes.
    /// </summary>
    public event EventHandler Closed;

    public bool IsOpen { get; internal set; }

    public Task CloseAsync()
    {
        if (IsOpen)
        {
            IsOpen = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }
        return Task.CompletedTask;
    }
}
