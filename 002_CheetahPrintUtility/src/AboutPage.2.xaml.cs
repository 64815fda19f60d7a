using Microsoft.Maui;
using Microsoft.Maui.Controls;
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.Resources.Strings;
using CheetahPrintUtility.Dependencies;
using PE.Logging;

namespace CheetahPrintUtility;

/// <summary>
/// About page.
/// </summary>
public partial class AboutPage : BaseContentPage
{
    public AboutPage()
    {
        Logger.LogMessage(LoggerSeverities.Info, Localization.AboutPageLaunched, GetType());
        InitializeComponent();
        GetAppInfo();
        GetOpenSourceLicenseAcknowledgements();
    }

    /// <summary>
    /// Builds the template for one open source author: the author's name in bold,
    /// followed by the packages used from that author.
    /// </summary>
    private static DataTemplate CreateAuthorTemplate(DataTemplate packageTemplate)
    {
        // The factory runs once per author item, so every author gets fresh views; a view can have
        // only one parent, so views can't be shared between items.
        return new DataTemplate(() =>
        {
            var authorLayout = new StackLayout();

            var authorLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16d
            };
            authorLabel.SetBinding(Label.TextProperty, nameof(OpenSourceAuthorList.AuthorName));
            authorLabel.Padding = new Thickness(5d);
            authorLayout.Children.Add(authorLabel);

            var packagesLayout = new StackLayout();
            // The binding resolves against the author item inherited as BindingContext; an empty
            // or null PackageList leaves just the bold name.
            packagesLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(OpenSourceAuthorList.PackageList));
            BindableLayout.SetItemTemplate(packagesLayout, packageTemplate);
            authorLayout.Children.Add(packagesLayout);

            return authorLayout;
        });
    }
}
