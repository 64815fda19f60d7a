/*
 * Gives derived views a Border wrapper whose padding and margin follow two bindable properties.
 * The defaults are padding of 5 left and right and 0 top and bottom, and no margin.
 */
namespace CheetahPrintUtility.Controls;

/// <summary>
/// A view shown inside a Border whose padding and margin can be set.
/// </summary>
public abstract class BorderedView : ContentView
{
    public static readonly BindableProperty BorderPaddingProperty = BindableProperty.Create(nameof(BorderPadding), typeof(Thickness), typeof(BorderedView), new Thickness(5, 0));
    public static readonly BindableProperty BorderMarginProperty = BindableProperty.Create(nameof(BorderMargin), typeof(Thickness), typeof(BorderedView), new Thickness(0));

    public Thickness BorderPadding
    {
        get => (Thickness)GetValue(BorderPaddingProperty);
        set => SetValue(BorderPaddingProperty, value);
    }

    public Thickness BorderMargin
    {
        get => (Thickness)GetValue(BorderMarginProperty);
        set => SetValue(BorderMarginProperty, value);
    }

    protected void ShowInBorder(View view)
    {
        var border = new Border { Content = view };
        // The view itself is the binding source, so later changes to BorderPadding or BorderMargin
        // reach the border.
        border.SetBinding(Border.PaddingProperty, new Binding(nameof(BorderPadding), source: this));
        border.SetBinding(MarginProperty, new Binding(nameof(BorderMargin), source: this));
        // Replaces any Content the derived view set before.
        Content = border;
    }
}
