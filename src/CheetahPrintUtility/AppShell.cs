/*
 * Builds the flyout menu from translation keys. Each page entry is a ShellContent whose page a
 * DataTemplate creates on demand. Import Files and Data Capture are plain menu items that push
 * their pages onto the custom navigation instead. The order of the entries matters: after a
 * connection, the discovery page switches to the second item, which is the status page here.
 */
using CheetahPrintUtility.Contracts;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.ViewModels;

namespace CheetahPrintUtility;

/// <summary>
/// The app's menu: printer discovery first, then the pages for the connected printer.
/// </summary>
public class AppShell : Shell
{
    public AppShell()
    {
        Add("Printer_Discovery", () => new PrinterDiscoveryPage());
        Add("Printer_Status", () => new StatusPage());
        Add("Printer_Settings", () => new PrinterSettingsPage { Title = "Printer_Settings".Translate() });
        Add("Firmware_Update", () => new FirmwareUpdatePage());
        Add("Add_Wifi", () => new WifiEntryPage());
        Items.Add(new MenuItem { Text = "Import_Files".Translate(), Command = new Command(ImportFiles) });
        Items.Add(new MenuItem { Text = "Data_Capture".Translate(), Command = new Command(StartDataCapture) });
        Add("Stop_Resume", () => new StopResumePrinterPage("Stop_Resume".Translate(), App.VmLocator.PrinterStatusViewModel));
        Add("AboutTitle", () => new AboutPage());
    }

    /// <summary>
    /// Turns the printer's job logging on and shows the capture's countdown.
    /// </summary>
    private async void StartDataCapture()
    {
        var printer = App.VmLocator.PrinterStatusViewModel;
        // The progress page is pushed only after the logging call has completed, so its countdown
        // starts once the printer has taken the setting.
        await printer.SetEnableJobLoggingAsync(true);
        Common.GetInstance<IAnalyticsService>()?.LogEvent(GoogleAnalyticsConstants.DataCaptureStarted);
        await Common.CustomNavigation.PushAsync(new DataCaptureProgressPage("Data_Capture".Translate(), printer));
    }

    private async void ImportFiles()
    {
        // The import page is opened with all three file kinds shown: certificates, graphics and
        // fonts.
        var model = new ImportFilesPageModel(App.VmLocator.PrinterStatusViewModel) { ShowCertificateFiles = true, ShowGraphicFiles = true, ShowFontFiles = true };
        await Common.CustomNavigation.PushAsync(new ImportFilesPage(model));
    }

    private void Add(string titleKey, Func<Page> createPage)
    {
        // The key is both the route and, once translated, the title. The factory runs only when
        // Shell needs the page.
        Items.Add(new ShellContent { Title = titleKey.Translate(), Route = titleKey, ContentTemplate = new DataTemplate(createPage) });
    }
}
