using CheetahPrintUtility.AppStore;
using StandIn.AppStore;
using StandIn.MauiHost;
using StandIn.Printer;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.Tests;

[Collection(TestApp.Collection)]
public sealed class FirmwareUpdateTests : IDisposable
{
    private readonly Host _host = TestApp.Reset();
    private readonly TcpPrinterServer _server;
    private readonly StandInPrinter _printer;
    private readonly string _updates = Directory.CreateTempSubdirectory("updates").FullName;
    private readonly AppStoreServer _appStore;

    public FirmwareUpdateTests()
    {
        _printer = TestApp.WifiPrinter(out _server);
        _appStore = new AppStoreServer(_updates, 0) { Log = TextWriter.Null };
        // The preference is set before any test connects, so the page's update check uses this
        // local server.
        Preferences.Default.Set(AppStoreManager.AppStoreUrlKey, _appStore.BaseAddress);
    }

    public void Dispose()
    {
        _appStore.Dispose();
        _server.Dispose();
    }

    private string Run(string command) => _host.Screen.Run(command);

    /// <summary>
    /// Packages are written into the served folder, so each one is on offer unless it is moved out.
    /// </summary>
    private string Package(string name, string model, string type, string version)
    {
        var path = Path.Combine(_updates, name);
        File.WriteAllText(path, $"Model={model}\nType={type}\nVersion={version}\nPAYLOAD\n");
        return path;
    }

    private void ConnectOverWifi()
    {
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
    }

    [Fact]
    public async Task UpdateNow_InstallsTheNewestFirmwareAndLabelLibrary_AndIsOffOnceCurrent()
    {
        // Both 1.4.9 and 1.5.0 are newer than the printer's 1.4.2, so the page must pick 1.5.0.
        // The LP-200 package does not match the model and is not offered.
        Package("fw-1.4.9.upg", "LP-400", "Firmware", "1.4.9");
        Package("fw-1.5.0.upg", "LP-400", "Firmware", "1.5.0");
        Package("yb-2025.01.ybf", "LP-400", "LabelLibrary", "2025.01");
        Package("other-9.0.upg", "LP-200", "Firmware", "9.0");
        ConnectOverWifi();
        _host.GoTo("Firmware Update");
        // The catalogue is fetched after the page opens, so the test polls until the offer shows.
        await Wait.Until(() => Run("wait 0").Contains("New Version Available\n1.5.0"));
        Assert.Contains("[FirmwareUpdateNowButton] Update Now\nCurrent Firmware\n1.4.2\nNew Version Available\n1.5.0", Run("wait 0"));
        Assert.Contains("[LabelLibraryUpdateNowButton] Update Now\nCurrent Version\n2024.10\nNew Version Available\n2025.01", Run("wait 0"));

        Assert.Contains("-- popup --\nFirmware Update\nThe printer installed the update.", Run("tap FirmwareUpdateNowButton"));
        // The sending spinner is recorded with the host while the install runs; the tap returns
        // only once the result popup is up.
        Assert.Contains("popup: Sending to the printer", _host.Told);
        Assert.Equal("1.5.0", _printer.Get(ConstPICLProperties.FirmwareVersion));
        Run("tap PopupOkButton");
        Run("tap LabelLibraryUpdateNowButton");
        Assert.Equal("2025.01", _printer.Get(ConstPICLProperties.FileRevisionLabelLibrary));
        var current = Run("tap PopupOkButton");

        // After both installs each Update Now button is off and the current versions show the
        // installed packages.
        Assert.Contains("[FirmwareUpdateNowButton] Update Now (off)\nCurrent Firmware\n1.5.0\nFirmware Update from a File", current);
        Assert.Contains("[LabelLibraryUpdateNowButton] Update Now (off)\nCurrent Version\n2025.01\nLabel Library Update from a File", current);
    }

    [Fact]
    public async Task UpdateNow_WhenTheDownloadFails_ClosesTheSpinnerAndSaysSo()
    {
        Package("fw-1.5.0.upg", "LP-400", "Firmware", "1.5.0");
        ConnectOverWifi();
        _host.GoTo("Firmware Update");
        await Wait.Until(() => Run("wait 0").Contains("New Version Available\n1.5.0"));
        // Closing the store after the offer is shown makes the download itself fail.
        _appStore.Dispose();

        var failed = Run("tap FirmwareUpdateNowButton");
        Assert.Contains("popup: Downloading", _host.Told);
        Assert.Matches(@"-- popup --\nFirmware Update\nThe file could not be sent to the printer: .+\n\[PopupOkButton\] OK$", failed);
        // "Downloading" is gone from the returned screen, so the spinner was closed before the
        // error popup.
        Assert.DoesNotContain("Downloading", failed);
        Assert.Contains("[FirmwareUpdateNowButton] Update Now\nCurrent Firmware\n1.4.2", Run("tap PopupOkButton"));
        Assert.Equal("1.4.2", _printer.Get(ConstPICLProperties.FirmwareVersion));
    }

    [Fact]
    public void BrowseAndUpdate_InstallsAPickedPackage_AndRefusesOneThatDoesNotFit()
    {
        // An older package on the service, so the page has nothing new to offer.
        Package("fw-1.0.upg", "LP-400", "Firmware", "1.0");
        // The picked packages are moved out of the served folder, so the service offers only the
        // older 1.0.
        var local = Directory.CreateTempSubdirectory("picked").FullName;
        File.Move(Package("fw-1.6.0.upg", "LP-400", "Firmware", "1.6.0"), Path.Combine(local, "fw-1.6.0.upg"));
        File.Move(Package("fw-2.0.upg", "LP-200", "Firmware", "2.0"), Path.Combine(local, "fw-2.0.upg"));
        ConnectOverWifi();
        _host.GoTo("Firmware Update");

        Run("tap BrowseFirmwareButton");
        // After Browse, the next command string is taken as the picked file's path.
        Assert.Contains("The printer installed the update.", Run(Path.Combine(local, "fw-1.6.0.upg")));
        Assert.Equal("1.6.0", _printer.Get(ConstPICLProperties.FirmwareVersion));
        Run("tap PopupOkButton");

        Run("tap BrowseFirmwareButton");
        // An LP-200 package is refused for this LP-400, the firmware stays at 1.6.0 and an
        // analytics event names the reason.
        Assert.Contains("This update does not fit this printer.", Run(Path.Combine(local, "fw-2.0.upg")));
        Assert.Equal("1.6.0", _printer.Get(ConstPICLProperties.FirmwareVersion));
        Assert.Contains("analytics: FW Update tried to old version (Firmware_Not_Compatible)", _host.Told);
        Run("tap PopupOkButton");
    }

    [Fact]
    public async Task WithTheServiceUnreachable_ThePageSaysNoUpdateIsAvailable()
    {
        // Points the check at an address where no update service answers.
        Preferences.Default.Set(AppStoreManager.AppStoreUrlKey, "http://127.0.0.1:1/");
        ConnectOverWifi();
        _host.GoTo("Firmware Update");
        await Wait.Until(() => Run("wait 0").Contains("-- popup --\nFirmware Update\nNo update is available for this printer."));
        Assert.Contains("[FirmwareUpdateNowButton] Update Now (off)", Run("tap PopupOkButton"));
    }

    [Fact]
    public async Task OverBluetooth_ThePageSaysUpdatesGoOverTheNetwork()
    {
        var printer = new StandInPrinter("LP-400 Bench") { Log = TextWriter.Null };
        _host.Bluetooth.Add(printer);
        try
        {
            await Wait.Until(() => Run("wait 0").Contains("[LP-400 Bench]"));
            Run("tap LP-400 Bench");
            var page = _host.GoTo("Firmware Update");
            // Over Bluetooth the page shows a notice in place of the update controls, and the
            // browse button is absent.
            Assert.Contains("Firmware updates need the printer on Wi-Fi or Ethernet: connect to it by its IP address.", page);
            Assert.DoesNotContain("BrowseFirmwareButton", page);
        }
        finally
        {
            _host.Bluetooth.Remove(printer);
        }
    }
}
