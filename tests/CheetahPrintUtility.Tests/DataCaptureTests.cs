using System.Text;
using K4os.Compression.LZ4;
using StandIn.MauiHost;
using StandIn.Printer;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.Tests;

[Collection(TestApp.Collection)]
public sealed class DataCaptureTests : IDisposable
{
    private readonly Host _host = TestApp.Reset();
    private readonly TcpPrinterServer _server;
    private readonly StandInPrinter _printer;

    public DataCaptureTests()
    {
        _printer = TestApp.WifiPrinter(out _server);
        // Removing every file the printer starts with makes the capture's archive the only one, so
        // an empty store after the capture shows it was fetched.
        foreach (var archived in _printer.FilePaths)
        {
            _printer.DeleteFile(archived);
        }
    }

    public void Dispose() => _server.Dispose();

    private string Run(string command) => _host.Screen.Run(command);

    /// <summary>
    /// Starts a capture, has the printer print a job from elsewhere and stops the capture.
    /// </summary>
    private async Task<string> CaptureAJob(StandInPrinter printer)
    {
        Assert.StartsWith("== Data Capture ==\nPrinter Communication Data", _host.GoTo("Data Capture"));
        // The page enables logging asynchronously, so printing waits until the printer reports it
        // on, or the job might not be recorded.
        await Wait.Until(() => printer.Get(ConstPICLProperties.EnableJobLogging) == "true");
        printer.Print(Encoding.ASCII.GetBytes("^XA^FDCaptured^FS^XZ"));
        var done = Run("tap StopCaptureButtonButton");
        Assert.Contains("popup: Uploading", _host.Told);
        // Stopping turns logging off before the tap's screen is returned, so this is read once
        // without polling.
        Assert.Equal("false", printer.Get(ConstPICLProperties.EnableJobLogging));
        return done;
    }

    private static void AssertCaptured(string done)
    {
        Assert.StartsWith("== Data Capture ==\nThe captured data is saved on this phone:\nAnalytics_0003.lz4\n[DoneButton] Done", done);
        var file = Assert.Single(App.VmLocator.PrinterStatusViewModel.CapturedFiles);
        // The 20 bytes are the length of the job text "^XA^FDCaptured^FS^XZ" printed in
        // CaptureAJob.
        Assert.Contains("<- print data (20 bytes): ^XA^FDCaptured^FS^XZ", Encoding.UTF8.GetString(LZ4Pickler.Unpickle(File.ReadAllBytes(file))));
    }

    [Fact]
    public async Task ACapture_OverWifi_FetchesWhatThePrinterRecorded()
    {
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");

        AssertCaptured(await CaptureAJob(_printer));
        Assert.Empty(_printer.FilePaths);
    }

    [Fact]
    public async Task ACapture_OverBluetooth_FetchesWhatThePrinterRecorded()
    {
        var printer = new StandInPrinter("LP-400 Cart") { Log = TextWriter.Null };
        // This Bluetooth printer is new and the constructor only cleared the Wi-Fi printer, so its
        // two starting archives are deleted by name here.
        printer.DeleteFile(StandInPrinter.ArchivedAnalytics + "/Analytics_0001.lz4");
        printer.DeleteFile(StandInPrinter.ArchivedAnalytics + "/Analytics_0002.lz4");
        _host.Bluetooth.Add(printer);
        try
        {
            // "wait 0" re-renders the screen without waiting, so the poll sees each new scan.
            await Wait.Until(() => Run("wait 0").Contains("[LP-400 Cart]"));
            Run("tap LP-400 Cart");

            AssertCaptured(await CaptureAJob(printer));
        }
        finally
        {
            _host.Bluetooth.Remove(printer);
        }
    }

    [Fact]
    public void StoppingWithNothingArchived_SaysNoDataWasCaptured()
    {
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
        _host.GoTo("Data Capture");

        var stopped = Run("tap StopCaptureButtonButton");

        // With no archive on the printer, stopping shows a popup instead of a saved file name.
        Assert.Contains("-- popup --\nData Capture\nNo data was captured.\n[PopupOkButton] OK", stopped);
        Assert.DoesNotContain("The captured data is saved", stopped);
        Run("tap PopupOkButton");
    }

    [Fact]
    public async Task Back_StopsTheCountdownAndJobLogging()
    {
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
        _host.GoTo("Data Capture");
        await Wait.Until(() => _printer.Get(ConstPICLProperties.EnableJobLogging) == "true");

        // Back leaves the page, turns logging off without uploading, and shows no uploading popup.
        Assert.StartsWith("== Printer Status ==", Run("back"));
        await Wait.Until(() => _printer.Get(ConstPICLProperties.EnableJobLogging) == "false");
        Assert.DoesNotContain("popup: Uploading", _host.Told);
    }

    [Fact]
    public void TheCountdown_WaitsWhileAnotherMenuPageIsInFront()
    {
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
        // Reads the first mm:ss value on the screen as the remaining countdown.
        TimeSpan Countdown(string screen) => TimeSpan.ParseExact(System.Text.RegularExpressions.Regex.Match(screen, @"\d\d:\d\d").Value, @"mm\:ss", null);
        var shown = Countdown(_host.GoTo("Data Capture"));

        _host.GoTo("Printers");
        Run("wait 6");

        // After six seconds away on other pages the countdown moved at most three seconds, so it
        // did not run while the page was hidden.
        Assert.InRange((shown - Countdown(_host.GoTo("Printer Status"))).TotalSeconds, 0, 3);
    }
}
