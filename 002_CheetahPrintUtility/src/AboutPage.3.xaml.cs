using CheetahPrintUtility.ExtensionMethods;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace CheetahPrintUtility;

public partial class AboutPage : BaseClasses.BaseContentPage
{
    /// <summary>
    /// Item template for a listed package: name, version and a hint to tap for the licence.
    /// </summary>
    private DataTemplate CreatePackageTemplate()
    {
        // The factory runs once per displayed item, so every row gets its own layout, gesture
        // recognizer and labels; sharing one instance across rows would not work.
        return new DataTemplate(() =>
        {
            var layout = new VerticalStackLayout
            {
                Padding = new Thickness(5),
                BackgroundColor = Colors.White
            };

            var tap = new TapGestureRecognizer();
            // OneTime: the command is read once when the row binds and is not tracked afterwards.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PackageTapped", BindingMode.OneTime));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Url"));
            layout.GestureRecognizers.Add(tap);

            var nameLabel = new Label { FontSize = 16 };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            layout.Children.Add(nameLabel);

            var versionLabel = new Label { FontSize = 12 };
            versionLabel.SetBinding(Label.TextProperty, new Binding("Version"));
            layout.Children.Add(versionLabel);

            var licenseLabel = new Label();
            object appBarColor = null;
            // The page's own resources are checked first; the application-wide "AppBarColor" is
            // used only when the page has none. If neither has it, the label keeps its default
            // colour.
            if (Resources.TryGetValue("AppBarColor", out appBarColor)
                || (Application.Current?.Resources.TryGetValue("AppBarColor", out appBarColor) ?? false))
            {
                licenseLabel.SetValue(Label.TextColorProperty, appBarColor);
            }
            licenseLabel.FontSize = 12;
            object licenseText = ((IMarkupExtension)new TranslateExtension { Text = "TapForLicense" }).ProvideValue(null);
            // The translate extension may return a binding rather than a fixed string, so it is
            // attached as a binding to keep the hint in step with the language.
            if (licenseText is BindingBase licenseBinding)
                licenseLabel.SetBinding(Label.TextProperty, licenseBinding);
            else
                licenseLabel.SetValue(Label.TextProperty, licenseText);
            layout.Children.Add(licenseLabel);

            return layout;
        });
    }
}
