/*
 * Shows the file names in the printer view model's CapturedFiles, under a done message, with a
 * Done button that pops this page.
 */
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.ViewModels;

namespace CheetahPrintUtility;

/// <summary>
/// The files a data capture brought to this phone.
/// </summary>
public class DataCaptureDonePage : BaseContentPage
{
    public DataCaptureDonePage(string title, PrinterStatusViewModel viewModel) : base(viewModel)
    {
        Title = title;
        var files = new VerticalStackLayout { Spacing = 5, Margin = new Thickness(20, 0) };
        BindableLayout.SetItemsSource(files, viewModel.CapturedFiles);
        BindableLayout.SetItemTemplate(files, new DataTemplate(() =>
        {
            var file = new Label();
            // Each row receives its path as the BindingContext and shows only the file name part.
            // A context that is not a string leaves the text null.
            file.BindingContextChanged += (sender, e) => file.Text = Path.GetFileName(file.BindingContext as string);
            return file;
        }));
        // Done pops only this page off the custom navigation stack.
        var done = new Button { AutomationId = "DoneButton", Command = new Command(async () => await Common.CustomNavigation.PopAsync()) }.Translate("Done");
        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(10, 20),
                Spacing = 10,
                Children = { new Label().Translate("Data_Capture_Done"), files, done }
            }
        };
    }
}
