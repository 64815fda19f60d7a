/*
 * Drives PiclBmpService end to end against a StandInPrinter served by a loopback TcpPrinterServer.
 * Each test gets a fresh printer, server and service. The constructor binds the server,
 * InitializeAsync starts a session as an LP-400 over USB, and DisposeAsync stops the service and
 * clears its cached connection before closing the server. Writes are checked both in the printer's
 * state and in the bidi properties the service later reports, and those arrive asynchronously, so
 * such checks poll with Wait.Until. The printer's History records incoming lines prefixed "<- ",
 * which lets tests count boots or find sent commands.
 */
using System.Text;
using GARVARO.MonitoringEngine;
using GARVARO.MonitoringEngine.Protocol.BMP;
using GARVARO.MonitoringEngine.Protocol.PICL;
using StandIn.Printer;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.Tests;

public sealed class PiclSessionTests : IAsyncLifetime
{
    /// <summary>
    /// The printer's log goes to TextWriter.Null, which keeps it out of the test output.
    /// </summary>
    private readonly StandInPrinter _printer = new() { Log = TextWriter.Null };
    private readonly TcpPrinterServer _server;
    private readonly PiclBmpService _service = new();
    private readonly ConnectionContext _context;

    public PiclSessionTests()
    {
        // Port 0 lets the server take any free port. _server.Port then gives the real port, which
        // the connection context needs.
        _server = new TcpPrinterServer(_printer, 0);
        _context = new ConnectionContext("127.0.0.1", _server.Port);
    }

    public Task InitializeAsync() => _service.StartService(_context, "LP-400", "USB");

    public async Task DisposeAsync()
    {
        await _service.StopServiceAndClearCachedConnection(true);
        _server.Dispose();
    }

    /// <summary>
    /// Finds the latest bidi value for one property, or null if the service has not reported that
    /// property yet. Callers compare against it inside Wait.Until.
    /// </summary>
    private string Bidi(PICLProperty property) =>
        _service.GetLatestBidiProperties().FirstOrDefault(value => value.EqualTo(property))?.Value;

    [Fact]
    public async Task StartService_ConnectsAndReadsThePrinter_AndStopsOnRequest()
    {
        Assert.Equal(SessionState.FullyConnected, _service.ServiceState);
        Assert.True(_service.IsAlreadyConnected(new ConnectionContext("127.0.0.1", _server.Port)));
        Assert.Equal("1.4.2", _service.FirmwareVersionNumber);
        Assert.Equal("LP4-000042", _service.PrinterSerialNumber);
        Assert.Equal("2024.10", _service.YBFileVersionNumber);
        Assert.Equal("2.1.0", _service.BluetoothVersionNumber);
        Assert.Equal("7.3.1", _service.WiFiVersionNumber);
        Assert.Equal("00:1B:2C:3D:4E:5F", _service.BleMacAddress);
        Assert.Equal((120, -120), (_service.TearOffAdjustMax, _service.TearOffAdjustMin));

        // A second start for the same printer waits on the first session instead of booting again.
        Assert.True(await _service.StartService(new ConnectionContext("127.0.0.1", _server.Port), "LP-400", "USB"));
        Assert.Single(_printer.History, line => line.StartsWith("<- boot"));

        // StopService moves the session to Disconnected, so IsAlreadyConnected turns false. Only
        // the clearing stop returns the state to ReadyToConnect and drops the values read at
        // start, such as the firmware version.
        await _service.StopService(useAsyncDisconnect: true);
        Assert.Equal(SessionState.Disconnected, _service.ServiceState);
        Assert.False(_service.IsAlreadyConnected(_context));
        await _service.StopServiceAndClearCachedConnection(true);
        Assert.Equal(SessionState.ReadyToConnect, _service.ServiceState);
        Assert.Null(_service.FirmwareVersionNumber);
    }

    [Fact]
    public async Task StartService_ToAnUnreachablePrinter_Throws()
    {
        // Binding a server and then disposing it yields a port with no listener, so the connection
        // attempt fails.
        var closed = new TcpPrinterServer(new StandInPrinter { Log = TextWriter.Null }, 0);
        int port = closed.Port;
        closed.Dispose();
        var service = new PiclBmpService();
        await Assert.ThrowsAnyAsync<Exception>(() => service.StartService(new ConnectionContext("127.0.0.1", port), "LP-400", "USB"));
        // A failed start must leave the service in ReadyToConnect, not partly connected.
        Assert.Equal(SessionState.ReadyToConnect, service.ServiceState);
    }

    [Fact]
    public async Task Settings_ChangeThePrinter_AndComeBackAsBidiUpdates()
    {
        // Each call writes a different group of PICL properties. The expected table below lists
        // the value each property should end up with.
        await _service.UpdatePrinterSettings("Shipping", "Dock 4", 30, 100, -50, 1, 250, true, false);
        await _service.UpdatePrintingIsStopped(true);
        await _service.SetEnableJobLogging(true);
        await _service.UpdateNetworkSettings(true, false, "10.0.0.99", "10.0.0.254", "255.255.0.0");
        await _service.EnableWirelessNetwork(false, false);
        await _service.SetBandSettings(true, false, false);
        await _service.UpdateWifiConnection(false, "Guest", "Open", "None", false, "", "", "", "", "", "");
        await _service.UpdateDateTime(new DateTime(2026, 12, 14, 9, 30, 5), 1);

        var expected = new (PICLProperty Property, string Value)[]
        {
            (ConstPICLProperties.PrinterNetworkIdentifier, "Shipping"), (ConstPICLProperties.PrinterLocation, "Dock 4"),
            (ConstPICLProperties.TearOffAdjust, "30"), (ConstPICLProperties.UserXOffset, "100"), (ConstPICLProperties.UserYOffset, "-50"),
            (ConstPICLProperties.MeasurementUnit, "1"), (ConstPICLProperties.UserDensityAdjustment, "250"), (ConstPICLProperties.RotatePage, "true"),
            (ConstPICLProperties.PrintingIsStopped, "true"), (ConstPICLProperties.EnableJobLogging, "true"),
            (ConstPICLProperties.Adapter1IpAddress, "10.0.0.99"), (ConstPICLProperties.Adapter1IsDhcpEnabled, "false"),
            (ConstPICLProperties.Adapter2EnableWirelessNetwork, "false"), (ConstPICLProperties.Enable5GHzNetwork, "false"),
            (ConstPICLProperties.Adapter2Ssid, "Guest"), (ConstPICLProperties.Authentication, "Open"),
            (ConstPICLProperties.SetTime, "14:12:2026:09:30:05"), (ConstPICLProperties.SystemTime, "14:12:2026:09:30:05"),
        };
        // Polls until every pair matches both on the printer and in the service's bidi cache. The
        // date comes back in day:month:year:hh:mm:ss form for both SetTime and SystemTime.
        await Wait.Until(() => expected.All(item => _printer.Get(item.Property) == item.Value && Bidi(item.Property) == item.Value));
    }

    [Fact]
    public async Task DismissMessage_ClearsThePrintersMessage()
    {
        // Both values are set on the printer side. The test waits for the title to reach the bidi
        // cache before dismissing, so the dismiss acts on a message the service has seen.
        _printer.Set(ConstPICLProperties.DisplayedErrorTitle, "Printer paused");
        _printer.Set(ConstPICLProperties.OkButtonActive, "true");
        await Wait.Until(() => Bidi(ConstPICLProperties.DisplayedErrorTitle) == "Printer paused");

        await _service.DismissMessage();

        // The printer's title is already cleared when DismissMessage returns. The bidi view
        // catches up later and reports OkButtonActive as false.
        Assert.Equal("", _printer.Get(ConstPICLProperties.DisplayedErrorTitle));
        await Wait.Until(() => Bidi(ConstPICLProperties.DisplayedErrorTitle) == "" && Bidi(ConstPICLProperties.OkButtonActive) == "false");
    }

    [Fact]
    public async Task Reads_ReturnWhatThePrinterHolds()
    {
        Assert.Equal("Connected", await _service.GetWirelessConnectionStatus());
        Assert.False(await _service.GetScanComplete());
        var wifi = await _service.GetWifiParameters(false);
        Assert.Contains(wifi, value => value.EqualTo(ConstPICLProperties.Adapter2Ssid) && value.Value == "Lab-WiFi");
        Assert.Contains(await _service.GetSystemTime(), value => value.EqualTo(ConstPICLProperties.TimeZone));
    }

    [Fact]
    public async Task UpgradeProcessCheck_ReportsTheCheck_AndAnErrorFlagWins()
    {
        _printer.Set(ConstPICLProperties.UpgradeProcessCheck, "2");
        // With no error flag set, check value 2 reads as FullUpgrade.
        Assert.Equal(PiclBmpService.ProcessCheckValue.FullUpgrade, await _service.GetUpgradeProcessCheck());

        // Each added flag changes the result, which shows the order of precedence:
        // NoUpgradePackageFound over NotEnoughMemoryForUpgrade, that over UpgradeNotCompatible,
        // and each over the plain check value.
        _printer.Set(ConstPICLProperties.UpgradeNotCompatible, "true");
        Assert.Equal(PiclBmpService.ProcessCheckValue.UpgradeNotCompatible, await _service.GetUpgradeProcessCheck());
        _printer.Set(ConstPICLProperties.NotEnoughMemoryForUpgrade, "true");
        Assert.Equal(PiclBmpService.ProcessCheckValue.NotEnoughMemory, await _service.GetUpgradeProcessCheck());
        _printer.Set(ConstPICLProperties.NoUpgradePackageFound, "true");
        Assert.Equal(PiclBmpService.ProcessCheckValue.Error, await _service.GetUpgradeProcessCheck());
        // Reading the check also sends an OK acknowledgement to the printer, as its History shows.
        Assert.Contains(_printer.History, line => line.StartsWith("<- set OK Button Acknowledged = true"));
    }

    [Fact]
    public async Task ValidatePassword_ChecksTheRecoveryPasscodeOnThePrinter()
    {
        // Only the passcode the printer holds validates. After the wrong one, the printer's
        // RecoveryPasscodeIsValid is left "false".
        Assert.True(await _service.ValidatePasswordAsync("RECOVER-42", false));
        Assert.False(await _service.ValidatePasswordAsync("guess", false));
        Assert.Equal("false", _printer.Get(ConstPICLProperties.RecoveryPasscodeIsValid));

        // The built command is plain JSON: a single property set of PasswordInputToValidate
        // holding the given text, with no Delete part.
        var command = PrintEngine.Common.Framework.JsonDataContractBase<JSONPICLObject>.DeserializeFromJson(_service.GetValidatePasswordCommand("secret"), true);
        Assert.Null(command.Delete);
        var set = Assert.Single(command.PropertySetRequests);
        Assert.Equal(ConstPICLPropertyIds.PasswordInputToValidate, set.PropertyId);
        Assert.Equal("secret", set.Value);
    }

    [Fact]
    public async Task Files_MoveBothWays()
    {
        var archived = await _service.GetDirectory(StandInPrinter.ArchivedAnalytics);
        // A directory listing returns full paths of its entries, and a parent lists its subfolder
        // the same way.
        Assert.Equal(new[] { "/Store/Analytics/Archived/Analytics_0001.lz4", "/Store/Analytics/Archived/Analytics_0002.lz4" }, archived);
        Assert.Equal(new[] { "/Store/Analytics/Archived" }, await _service.GetDirectory("/Store/Analytics"));

        var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lz4");
        // Copies the first archived file from the printer to a local temp path. The local bytes
        // must equal the printer's copy.
        await _service.UploadAnalyticsFileAsync(local, archived[0], false);
        Assert.Equal(_printer.GetFile(archived[0]), File.ReadAllBytes(local));

        // Records user-file space before the download. After 3000 bytes are stored, Item1 must
        // drop by exactly 3000 and Item2 must rise by the same amount.
        var space = await _service.GetUserFilesSpaceAsync();
        var logo = new byte[3000];
        Random.Shared.NextBytes(logo);
        File.WriteAllBytes(local, logo);
        var progress = new List<int>();
        Assert.Equal("Successful", await _service.DownloadFileAsync("logo.png", "/Store/Graphics", logo.Length, null, local, progress.Add));
        // Progress reports the running total per 1024-byte chunk: 1024, then 2048, then the last
        // 952 bytes bring it to 3000.
        Assert.Equal(new[] { 1024, 2048, 3000 }, progress);
        // Success is reported before the printer has finished storing the file, so the test waits
        // for it to appear.
        await Wait.Until(() => _printer.GetFile("/Store/Graphics/logo.png") != null);
        Assert.Equal(logo, _printer.GetFile("/Store/Graphics/logo.png"));
        Assert.Equal(new Tuple<int, int>(space.Item1 - 3000, space.Item2 + 3000), await _service.GetUserFilesSpaceAsync());

        await _service.DeleteFileAsync(archived[1]);
        await Wait.Until(() => _printer.GetFile(archived[1]) == null);
        File.Delete(local);
    }

    [Fact]
    public async Task SendPrintData_WithADocumentName_IsStoredUnderThatName()
    {
        var label = Encoding.ASCII.GetBytes("^XA^FDHello^FS^XZ");
        // SendPrintData returns a bool at once, and storage on the printer happens afterwards,
        // hence the wait.
        Assert.True(_service.SendPrintData(label, "Doc1", "12-34-56-78", 3));
        await Wait.Until(() => _printer.GetFile("/Store/Documents/Doc1") != null);
        Assert.Equal(label, _printer.GetFile("/Store/Documents/Doc1"));
        // The printer logs the document name with JSON metadata. The substrate part is cut to its
        // first three groups ("12-34-56"), and the page count passes through unchanged.
        Assert.Contains(_printer.History, line => line.Contains("""Doc1 {"SubstratePart":"12-34-56","NumberOfPages":3}"""));
    }
}
