using CheetahPrintUtility.ExtensionMethods;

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
        Add("Stop_Resume", () => new StopResumePrinterPage("Stop_Resume".Translate(), App.VmLocator.PrinterStatusViewModel));
        Add("AboutTitle", () => new AboutPage());
    }

    private void Add(string titleKey, Func<Page> createPage)
    {
        Items.Add(new ShellContent { Title = titleKey.Translate(), Route = titleKey, ContentTemplate = new DataTemplate(createPage) });
    }
}
