/*
 * UI tests for the Printer Settings page, driven through the app host by text commands such as
 * "type", "tap" and "pick", each returning the rendered screen as text. The tests share the
 * TestApp collection, so xUnit runs them one at a time on the single host. Each test resets the
 * host, starts a Wi-Fi printer with preset offset, tear-off, density and rotation, and connects to
 * it by IP before its body runs. Assertions read the screen text, the printer's stored values and
 * its History.
 */
using System.Text;
using StandIn.MauiHost;
using StandIn.Printer;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.Tests;

[Collection(TestApp.Collection)]
public sealed class PrinterSettingsTests : IDisposable
{
    private readonly Host _host = TestApp.Reset();
    private readonly TcpPrinterServer _server;
    private readonly StandInPrinter _printer;

    public PrinterSettingsTests()
    {
        _printer = TestApp.WifiPrinter(out _server);
        // Offsets are held in mils and shown in inches, so 100 shows as 0.100 in and -20 as -0.020
        // in. A density of 1500 shows as slider 15.
        _printer.Set((ConstPICLProperties.UserXOffset, "100"), (ConstPICLProperties.TearOffAdjust, "-20"),
            (ConstPICLProperties.UserDensityAdjustment, "1500"), (ConstPICLProperties.RotatePage, "true"));
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
    }

    public void Dispose() => _server.Dispose();

    private string Run(string command) => _host.Screen.Run(command);

    [Fact]
    public void ThePage_ShowsThePrintersSettings_InTheChosenUnit()
    {
        var page = _host.GoTo("Printer Settings");
        Assert.Contains("Printer Name\nLP-400\n[PrinterName] entry: Lab", page);
        Assert.Contains("[PrinterLocation] entry: Lab bench 2", page);
        Assert.Contains("Shift horizontal by\n[ShiftHorizontalBy] entry: 0.100\nin\nShift vertical by\n[ShiftVerticalBy] entry: 0.000\nin", page);
        Assert.Contains("[TearOffPosition] entry: -0.020\nin", page);
        Assert.Contains("[MeasurementUnitsList] picker: *0:Inches* 1:Millimeters", page);
        Assert.Contains("[slider] slider: 15", page);
        Assert.Contains("[RotationList] picker: 0:Normal *1:Rotated 180°*", page);
        // With nothing edited, Apply is disabled.
        Assert.Contains("[ApplyButton] Apply (off)", page);

        // Switching to millimetres converts the shown values with two decimals: 0.100 in becomes
        // 2.54 mm and -0.020 in becomes -0.51 mm.
        var metric = Run("pick MeasurementUnitsList 1");
        Assert.Contains("[ShiftHorizontalBy] entry: 2.54\nmm", metric);
        Assert.Contains("[TearOffPosition] entry: -0.51\nmm", metric);

        // After the printer is renamed on its own side and the app reconnects from the Printers
        // page, the entry shows the new name and the header reads Unknown Printer.
        _printer.Set(ConstPICLProperties.PrinterNetworkIdentifier, "Shipping Desk");
        _host.GoTo("Printers");
        Run("tap ConnectButton");
        Assert.Contains("Printer Name\nUnknown Printer\n[PrinterName] entry: Shipping Desk", _host.GoTo("Printer Settings"));
    }

    [Fact]
    public async Task Apply_SendsTheEdits_CancelPutsBackThePrinters_AndBrokenValuesKeepApplyOff()
    {
        _host.GoTo("Printer Settings");
        Run("type PrinterName Dock 7");
        Run("type ShiftHorizontalBy 0.25");
        // PlusButton raises density by one slider step, from 1500 to 1600.
        Run("tap PlusButton");
        // "wait 0" renders the screen without waiting. The appended newline makes the match
        // require "Apply" with no "(off)" after it.
        Assert.Contains("[ApplyButton] Apply\n", Run("wait 0") + "\n");

        Run("tap ApplyButton");
        // The typed name reaches the printer with the model prefixed, while the page shows it
        // without the prefix. 0.25 in is sent as 250 mils.
        await Wait.Until(() => _printer.Get(ConstPICLProperties.PrinterNetworkIdentifier) == "LP-400 Dock 7");
        Assert.Equal("250", _printer.Get(ConstPICLProperties.UserXOffset));
        Assert.Equal("1600", _printer.Get(ConstPICLProperties.UserDensityAdjustment));
        Assert.Contains("<- set User X Offset [mils] = 250", _printer.History);
        // Host.Told collects what the app sends outward, here an analytics event.
        Assert.Contains("analytics: Printer Settings Changed", _host.Told);
        Assert.Contains("Printer Model\nLP-400\n", _host.GoTo("About"));
        var reopened = _host.GoTo("Printer Settings");
        Assert.Contains("Printer Name\nLP-400\n[PrinterName] entry: Dock 7", reopened);
        Assert.Contains("[ShiftHorizontalBy] entry: 0.250", reopened);
        Assert.Contains("[slider] slider: 16", reopened);

        Run("type PrinterLocation Somewhere else");
        // Cancel puts back the values last read from the printer and turns Apply off again.
        var cancelled = Run("tap CancelButton");
        Assert.Contains("[PrinterLocation] entry: Lab bench 2", cancelled);
        Assert.Contains("[ApplyButton] Apply (off)", cancelled);

        // Offsets that are too large or have more than three decimals are refused, and the entry
        // keeps its last valid value.
        Assert.Contains("[ShiftHorizontalBy] entry: 0.250", Run("type ShiftHorizontalBy 1.5"));
        Assert.Contains("[ShiftHorizontalBy] entry: 0.250", Run("type ShiftHorizontalBy 0.1234"));
        // A blank name, or one containing "*", leaves Apply disabled.
        Assert.Contains("[ApplyButton] Apply (off)", Run("type PrinterName  "));
        Assert.Contains("[ApplyButton] Apply (off)", Run("type PrinterName Dock*7"));
    }

    [Fact]
    public async Task PrintZplFile_SendsThePickedFilesBytes()
    {
        var label = Path.Combine(Directory.CreateTempSubdirectory().FullName, "label.zpl");
        File.WriteAllText(label, "^XA^FO50,50^FDPicked file^FS^XZ");
        _host.GoTo("Printer Settings");

        // The host asks for a file path in place of a real picker. The next Run line answers that
        // prompt.
        Run("tap PrintZPLFileButton");
        Assert.Contains("file picker: type the path of a file, or an empty line to cancel", _host.Told);
        Run(label);

        await Wait.Until(() => _printer.PrintJobs.Count == 1);
        // The file's bytes arrive unchanged as a single print job.
        Assert.Equal(File.ReadAllBytes(label), _printer.PrintJobs[0]);
    }

    [Fact]
    public async Task LockedSettings_StayOffUntilThePrintersPasswordIsGiven()
    {
        _host.GoTo("Printer Settings");
        // The lock set on the printer reaches the page through bidi updates. The page then shows
        // an Unlock toolbar item and disables Cancel.
        _printer.Set(ConstPICLProperties.UserEditableSettingsLock, "true");
        await Wait.Until(() => Run("wait 0").Contains("toolbar [UnlockToolbarItem] Unlock"));
        Assert.Contains("[CancelButton] Cancel (off)", Run("wait 0"));

        Assert.Contains("-- popup --\nUnlock\nThe printer's settings are locked.", Run("tap UnlockToolbarItem"));
        // A wrong password keeps the lock, and the printer records PasswordIsValid as "false".
        Run("type PopupEntry 9999");
        Run("tap PopupOkButton");
        await Wait.Until(() => _printer.Get(ConstPICLProperties.PasswordIsValid) == "false");
        Assert.Contains("toolbar [UnlockToolbarItem] Unlock", Run("wait 0"));

        Run("tap UnlockToolbarItem");
        Run("type PopupEntry 1234");
        // The right password removes the Unlock item and enables Cancel again.
        Run("tap PopupOkButton");
        await Wait.Until(() => !Run("wait 0").Contains("Unlock"));
        Assert.Contains("[CancelButton] Cancel\n", Run("wait 0") + "\n");
    }
}
