using CheetahPrintUtility.BaseClasses;
using GARVARO.Ble;
using PrintEngine.Logging;
using StandIn.MauiHost;
using StandIn.Printer;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.Tests;

[Collection(TestApp.Collection)]
public sealed class AppStartTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the host is already reset when
    /// WifiPrinter creates the printer and its server.
    /// </summary>
    private readonly Host _host = TestApp.Reset();
    private readonly TcpPrinterServer _server;
    private readonly StandInPrinter _printer;

    public AppStartTests()
    {
        // The server is kept only so Dispose can close it after the test.
        _printer = TestApp.WifiPrinter(out _server);
    }

    public void Dispose() => _server.Dispose();

    /// <summary>
    /// Screen.Run takes a command string such as "type", "tap", "pick" or "wait" and returns the
    /// screen as rendered after that command.
    /// </summary>
    private string Run(string command) => _host.Screen.Run(command);

    /// <summary>
    /// The explicit cast throws if the proxy holds a logger that is not a LoggerBase, so these log
    /// assertions depend on the app's usual logger being installed.
    /// </summary>
    private static string AppLog() => ((LoggerBase)ProxyLogger.Instance.Logger).GetLogContents();

    [Fact]
    public void ManualConnection_RefusesAWrongAddress_AndConnectsToThePrinter()
    {
        Assert.StartsWith("== Printers ==", _host.Screen.Render());

        Run("type IpAddress 127.0.0.2");
        var refused = Run("tap ConnectButton");
        Assert.StartsWith("== Printers ==", refused);
        Assert.Contains("Could not connect to the printer at 127.0.0.2.", refused);
        // The pattern fixes both the source file and the fully qualified method in the log line;
        // the number in parentheses may be any value.
        Assert.Matches(@"ERROR .* in .*PrinterStatusViewModel\.cs \(\d+\) - CheetahPrintUtility\.ViewModels\.PrinterStatusViewModel\.ConnectWifiAsync: Could not connect to 127\.0\.0\.2", AppLog());

        Run("type IpAddress 127.0.0.1");
        var connected = Run("tap ConnectButton");
        Assert.StartsWith("== Printer Status ==", connected);
        // History entries starting with "<-" are what the printer received, and a boot entry shows
        // the connection reached it.
        Assert.Contains(_printer.History, line => line.StartsWith("<- boot"));
        Assert.Contains("analytics: Manual Connection (Successful)", _host.Told);
    }

    [Fact]
    public async Task ABluetoothPrinterInRange_IsListedAndConnected()
    {
        var printer = new StandInPrinter("LP-200 Desk") { Log = TextWriter.Null };
        _host.Bluetooth.Add(printer);
        try
        {
            // Discovery runs in the background, so the page is polled until the scan lists the
            // printer.
            await Wait.Until(() => _host.Screen.Render().Contains("[LP-200 Desk] LP-200 Desk"));
            Assert.StartsWith("== Printer Status ==", Run("tap LP-200 Desk"));
            // A single Bluetooth connection means the tap opened exactly one link.
            Assert.Equal(1, printer.BluetoothConnections);
            Assert.NotNull(printer.Owner);

            // Another phone takes the printer and lets it go; the next scan's entry connects.
            printer.SeizeOwnership(Guid.NewGuid());
            await Wait.Until(() => BleMonitoringEngine.GetMonitoringEngineState() == MonitoringEngineState.MonitoringStoppedLostOwnership);
            printer.WriteSessionId(null, new byte[16]);
            // Each pass returns to Printers and waits for a scan to list the printer again before
            // tapping, so the tap always uses the current scan's entry.
            for (int scan = 0; scan < 2; scan++)
            {
                // The second time the app gives up its own session for the new scan's.
                _host.GoTo("Printers");
                await Wait.Until(() => _host.Screen.Render().Contains("[LP-200 Desk] LP-200 Desk"));
                Assert.StartsWith("== Printer Status ==", Run("tap LP-200 Desk"));
            }

            // A printer that left while the page was closed is not listed when it opens again.
            _host.Bluetooth.Remove(printer);
            _host.GoTo("Printers");
            await Wait.Until(() => !_host.Screen.Render().Contains("LP-200 Desk"));
        }
        finally
        {
            // Removal sits in finally so a failed assertion does not leave this printer on the
            // host's radio for later tests.
            _host.Bluetooth.Remove(printer);
        }
    }

    [Fact]
    public void About_ShowsThePrinterAndTheApp_AndATapOpensALicence()
    {
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
        // GoTo returns the rendered page, which is then searched for label and value lines in the
        // order the page shows them.
        var about = _host.GoTo("About");
        Assert.Matches(@"INFO .*AboutPage\.xaml\.cs \(\d+\) - CheetahPrintUtility\.AboutPage\.\.ctor: About page launched", AppLog());

        Assert.Contains("Printer Model\nLP-400\nSerial Number\nLP4-000042\nEthernet MAC\n00:1B:2C:3D:4E:60\nWi-Fi MAC\n00:1B:2C:3D:4E:61\n"
            + "Bluetooth MAC\n00:1B:2C:3D:4E:5F\nFirmware\n1.4.2\nLabel Library\n2024.10\nBluetooth Firmware\n2.1.0\nWi-Fi Firmware\n7.3.1", about);
        Assert.Contains("Cheetah Print Utility\n1.0.0", about);
        Assert.Contains("Ben Adams\nBen.Demystifier (tap)\n0.4.1", about);

        Run("tap Ben.Demystifier");
        Assert.Contains("launcher: open https://github.com/benaadams/Ben.Demystifier/blob/main/LICENSE", _host.Told);

        // Reporting no wireless adapter needs a reconnect before About reads it again; after that
        // the Wi-Fi rows are left out.
        _printer.Set(ConstPICLProperties.WirelessAdapterFound, "false");
        _host.GoTo("Printers");
        Run("tap ConnectButton");
        var wired = _host.GoTo("About");
        Assert.DoesNotContain("Wi-Fi MAC", wired);
        Assert.DoesNotContain("Wi-Fi Firmware", wired);
    }

    [Fact]
    public async Task StopResume_PausesAndResumesThePrinter_WithTheSpinnerNamingTheAction()
    {
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
        // The button's label names the action the next tap will take.
        Assert.Contains("[StopResumeButton] Pause Printer", _host.GoTo("Stop / Resume"));

        var paused = Run("tap StopResumeButton");

        Assert.Contains("popup: Pause Printer", _host.Told);
        // The property write reaches the printer asynchronously, so the test polls instead of
        // reading it once.
        await Wait.Until(() => _printer.Get(ConstPICLProperties.PrintingIsStopped) == "true");
        Assert.Contains("<- set Printing Is Stopped = true", _printer.History);
        Assert.Contains("analytics: Printer Paused", _host.Told);
        // After a pause the same button offers Resume, and after the resume below it offers Pause
        // again.
        Assert.Contains("[StopResumeButton] Resume Printer", paused);

        Assert.Contains("[StopResumeButton] Pause Printer", Run("tap StopResumeButton"));
        await Wait.Until(() => _printer.Get(ConstPICLProperties.PrintingIsStopped) == "false");
        Assert.Contains("analytics: Printer Resumed", _host.Told);
    }
}
