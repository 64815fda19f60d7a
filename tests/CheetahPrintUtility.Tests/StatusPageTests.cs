/*
 * UI tests for the Printer Status page: the status card with the printer's current message and
 * icon, the supply details, and the message log with its filter picker, date range and export.
 * Setup resets the host, starts a Wi-Fi printer on a local server and connects to it by IP.
 * Messages raised on the printer reach the page asynchronously, so checks poll the rendered screen
 * with Wait.Until. The chosen filter is saved in Preferences, so it survives a new page and a
 * reconnect.
 */
using CheetahPrintUtility.Helpers;
using StandIn.MauiHost;
using StandIn.Printer;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.Tests;

[Collection(TestApp.Collection)]
public sealed class StatusPageTests : IDisposable
{
    private readonly Host _host = TestApp.Reset();
    private readonly TcpPrinterServer _server;
    private readonly StandInPrinter _printer;

    public StatusPageTests()
    {
        _printer = TestApp.WifiPrinter(out _server);
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
    }

    public void Dispose() => _server.Dispose();

    private string Run(string command) => _host.Screen.Run(command);

    /// <summary>
    /// Returns the first image file on the current page other than bar.png, which these tests treat
    /// as the status icon. The visual tree is read on the UI thread.
    /// </summary>
    private string StatusIcon() => _host.Dispatcher.Run(() => Task.FromResult(
        ((IVisualTreeElement)_host.CurrentPage()).GetVisualTreeDescendants().OfType<Image>()
            .Select(image => (image.Source as FileImageSource)?.File).First(file => file != "bar.png")));

    [Fact]
    public async Task TheCard_ShowsThePrintersMessage_AndOkDismissesItOnThePrinter()
    {
        Assert.StartsWith("== Printer Status ==\ntoolbar [PrintersToolbarItem] Printers\nPrinter Status\nReady\n", _host.GoTo("Printer Status"));
        Assert.Equal("check_green.png", StatusIcon());

        // An Error message shows on the card with its three text lines and an OK button, and it
        // switches the icon to critical_error.png.
        _printer.ShowMessage("Error", "Out of labels", "The supply ran out.", "Load a new roll.", true);
        await Wait.Until(() => Run("wait 0").Contains("Out of labels\nThe supply ran out.\nLoad a new roll.\n[OK] OK"));
        Assert.Equal("critical_error.png", StatusIcon());

        // Tapping OK clears the title on the printer, after which the card returns to Ready.
        var dismissed = Run("tap OK");
        await Wait.Until(() => _printer.Get(ConstPICLProperties.DisplayedErrorTitle) == "");
        await Wait.Until(() => Run("wait 0").Contains("Printer Status\nReady\nCarrier"));
        Assert.DoesNotContain("[OK] OK", Run("wait 0"));
    }

    [Fact]
    public async Task TheSupply_ShowsNameSizeAndRemaining_AndWhenItIsInvalid()
    {
        // Remaining supply shows as a progress percentage, followed by the media type and its size
        // in inches.
        Assert.Contains("progress: 75 %\n75%\nMedia Type\nLL-1000-422\nSpecifications\n1.00 in x 0.50 in", _host.GoTo("Printer Status"));

        _printer.Set((ConstPICLProperties.SubstrateRemainingPercent, "40"), (ConstPICLProperties.SubstrateIsInvalid, "true"));
        // Marking the supply invalid adds a warning line under Carrier, and the remaining figure
        // still updates.
        await Wait.Until(() => Run("wait 0").Contains("Carrier\nThe loaded supply is not valid for this printer.\nprogress: 40 %\n40%"));
    }

    [Fact]
    public async Task TheLog_ListsTheMessages_FilteredByThePicker_AndTheFilterIsKept()
    {
        _host.GoTo("Printer Status");
        _printer.ShowMessage("Warning", "Head hot", "Printing slows down.", "", false);
        await Wait.Until(() => Run("wait 0").Contains("Head hot"));
        _printer.ShowMessage("Error", "Door open", "Close the door.", "", true);
        await Wait.Until(() => Run("wait 0").Contains("Door open: Close the door. | "));

        var all = Run("wait 0");
        // Rows are the indented "  - " lines after the "list:" marker. The newest comes first,
        // each as "title: description | timestamp".
        var rows = all.Substring(all.IndexOf("list:")).Split('\n').Skip(1).TakeWhile(row => row.StartsWith("  - ")).ToList();
        Assert.Equal(2, rows.Count);
        Assert.StartsWith("  - Door open: Close the door. | ", rows[0]);
        Assert.StartsWith("  - Head hot: Printing slows down. | ", rows[1]);
        // The timestamp is a numeric date with a four-digit year, followed by an h:mm:ss time.
        Assert.Matches(@"\| \d+/\d+/\d{4} \d+:\d\d:\d\d", rows[0]);

        // The page refills the list in the background after each pick.
        async Task<string> Pick(int filter, string shown)
        {
            Run($"pick ErrorLogFilterPicker {filter}");
            await Wait.Until(() => TestApp.ListOf(Run("wait 0")).Contains(shown));
            return TestApp.ListOf(Run("wait 0"));
        }
        // Filter indexes 3 and 1 keep only the Error, and 5 and 2 keep only the Warning.
        Assert.DoesNotContain("Head hot", await Pick(3, "Door open"));
        Assert.DoesNotContain("Door open", await Pick(5, "Head hot"));
        Assert.DoesNotContain("Door open", await Pick(2, "Head hot"));
        Assert.DoesNotContain("Head hot", await Pick(1, "Door open"));

        // The last pick, index 1, is saved to Preferences, and a newly built StatusPage opens with
        // it selected.
        Assert.Equal(1, Preferences.Default.Get(StorageConstants.FilterSelectedIndex, -1));
        var reopened = _host.Dispatcher.Run(() => Task.FromResult(new StatusPage()));
        Assert.Contains("*1:Unacknowledged*", _host.Dispatcher.Run(() => Task.FromResult(string.Join(" ",
            ((IVisualTreeElement)reopened).GetVisualTreeDescendants().OfType<Picker>().Select(picker => $"*{picker.SelectedIndex}:{picker.SelectedItem}*")))));

        // A date range lets through the whole days from its start to its end, under the filter.
        var headHot = App.VmLocator.PrinterStatusViewModel.LogEntries.Single(entry => entry.DisplayName.StartsWith("Head hot"));
        // Moving the warning two days back lets a range of that single day hold it alone.
        headHot.DateTime = headHot.DateTime.AddDays(-2);
        Run($"date DateRangeStart {headHot.DateTime:yyyy-MM-dd}");
        Assert.DoesNotContain("Door open", TestApp.ListOf(Run($"date DateRangeEnd {headHot.DateTime:yyyy-MM-dd}")));
        // Index 0 keeps both kinds, so only the date range hides Door open here.
        Assert.DoesNotContain("Door open", await Pick(0, "Head hot"));
        // With the start later than the end, the range no longer excludes Door open.
        Assert.Contains("Door open", TestApp.ListOf(Run("date DateRangeStart 2100-12-31")));
    }

    [Fact]
    public async Task TheChosenFilter_IsChosenAgain_AfterReconnecting()
    {
        _host.GoTo("Printer Status");
        _printer.ShowMessage("Error", "Door open", "Close the door.", "", true);
        // The Errors filter, index 3, is chosen before leaving the page.
        Run("pick ErrorLogFilterPicker 3");
        await Wait.Until(() => TestApp.ListOf(Run("wait 0")).Contains("Door open"));

        Run("tap PrintersToolbarItem");
        Run("type IpAddress 127.0.0.1");
        // After reconnecting, the screen comes back with Errors still selected.
        Assert.Contains("*3:Errors*", Run("tap ConnectButton"));
        await Wait.Until(() => TestApp.ListOf(Run("wait 0")).Contains("Door open"));
        Run("pick ErrorLogFilterPicker 0");
    }

    [Fact]
    public async Task ExportLogs_SendsTheLogText()
    {
        _host.GoTo("Printer Status");
        // Index 0 lets the Info message into the list, so it is included in the export.
        Run("pick ErrorLogFilterPicker 0");
        _printer.ShowMessage("Info", "Cleaning due", "Clean the print head.", "", false);
        await Wait.Until(() => Run("wait 0").Contains("Cleaning due: Clean the print head. | "));

        Run("tap ExportLogsButton");

        // Export sends a single mail. It carries a header with model, name and serial, one line
        // per entry with timestamp, severity and text, and the app log attached.
        var mail = Assert.Single(_host.Told, line => line.StartsWith("mail: Error Logs"));
        Assert.Contains("LP-400 LP-400 Lab (LP4-000042)", mail);
        Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d  Info  Cleaning due: Clean the print head\.", mail);
        Assert.Contains("(attached: app log,", mail);
        Assert.Contains("analytics: Logs Exported", _host.Told);
    }
}
