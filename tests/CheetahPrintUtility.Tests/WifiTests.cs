/*
 * UI tests for the Wi-Fi page against the printer's wireless adapter. Wireless reads one property
 * of the NetworkConfigManager component on StandInPrinter.WirelessAdapter straight from the
 * printer, so checks see what the page actually sent. OpenPage waits until the scanned list
 * includes its last entry, Hidden network, because the list fills in after the page is shown.
 * Setup resets the host and connects to a Wi-Fi printer over loopback.
 */
using StandIn.MauiHost;
using StandIn.Printer;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.Tests;

[Collection(TestApp.Collection)]
public sealed class WifiTests : IDisposable
{
    private readonly Host _host = TestApp.Reset();
    private readonly TcpPrinterServer _server;
    private readonly StandInPrinter _printer;

    public WifiTests()
    {
        _printer = TestApp.WifiPrinter(out _server);
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
    }

    public void Dispose() => _server.Dispose();

    private string Run(string command) => _host.Screen.Run(command);

    private string Wireless(string propertyId) => _printer.Get(new(null, PICLComponentIds.NetworkConfigManager, StandInPrinter.WirelessAdapter, propertyId, false));

    private async Task<string> OpenPage()
    {
        _host.GoTo("Wi-Fi");
        await Wait.Until(() => Run("wait 0").Contains("3:Hidden network"));
        return Run("wait 0");
    }

    [Fact]
    public async Task ThePage_ShowsTheCurrentNetwork_AndTheSwitchTurnsTheRadioOffAndOn()
    {
        var page = await OpenPage();
        Assert.Contains("[WiFiEnabledSwitch] switch: on\nConnected Network\n2.4 GHz and 5 GHz\nLab-WiFi (Connected)\n[DisconnectButton] Disconnect\n", page);

        // Turning the switch off disables the radio on the printer, which then reports Disabled,
        // and the available-network list disappears from the page.
        var off = Run("toggle WiFiEnabledSwitch");
        await Wait.Until(() => Wireless(ConstPICLPropertyIds.EnableWirelessNetwork) == "false");
        Assert.Equal("Disabled", Wireless(ConstPICLPropertyIds.WirelessConnectionStatus));
        Assert.DoesNotContain("Available Networks", off);

        Run("toggle WiFiEnabledSwitch");
        // Turning the switch back on reconnects. The test waits for Connected before checking the
        // enable flag.
        await Wait.Until(() => Wireless(ConstPICLPropertyIds.WirelessConnectionStatus) == "Connected");
        Assert.Equal("true", Wireless(ConstPICLPropertyIds.EnableWirelessNetwork));
    }

    [Fact]
    public async Task AWpaNetwork_JoinsWithItsPassword_AndAWrongOneShowsTheFailedStatus()
    {
        Assert.Contains("[WifiNetwork] picker: 0:Lab-WiFi 1:Guest 2:Corp-Secure 3:Hidden network", await OpenPage());
        // Counts the analytics events for joining Lab-WiFi, so that only joins made after this
        // point are measured.
        int Connected() => _host.Told.Count(line => line == "analytics: Wifi Connected (Lab-WiFi)");
        int connected = Connected();
        Run("tap DisconnectButton");
        Run("pick WifiNetwork 0");
        // After disconnecting and picking a WPA network, Connect stays off until a password is
        // typed.
        Assert.Contains("[ConnectButton] Connect (off)", Run("wait 0"));

        Run("type Password not-it");
        // A wrong password shows Wrong password, leaves IsConnected "false" and sends no analytics
        // event.
        Assert.Contains("Lab-WiFi (Wrong password)\n[DisconnectButton] Disconnect (off)", Run("tap ConnectButton"));
        Assert.Equal("false", Wireless(ConstPICLPropertyIds.IsConnected));
        Assert.Equal(connected, Connected());

        Run("type Password labpass123");
        Assert.Contains("Lab-WiFi (Connected)\n[DisconnectButton] Disconnect\n", Run("tap ConnectButton"));
        Assert.Equal("true", Wireless(ConstPICLPropertyIds.IsConnected));
        Assert.Equal(connected + 1, Connected());
    }

    [Fact]
    public async Task AnEnterpriseNetwork_AsksForAuthenticationUserAndCertificates_AndSendsThem()
    {
        await OpenPage();
        var enterprise = Run("pick WifiNetwork 2");
        // An enterprise network adds an authentication picker, with PEAP chosen first, plus user
        // name and password fields.
        Assert.Contains("[WifiAuthentication] picker: *0:PEAP* 1:TTLS 2:TLS\nUser Name\n[UserName] entry: \nPassword", enterprise);

        // TLS drops the password field and asks for a server certificate, a client certificate and
        // a key, each picked from the printer's file list.
        var tls = Run("pick WifiAuthentication 2");
        Assert.DoesNotContain("[Password]", tls);
        Assert.Contains("[ServerCertificate] picker: 0:corp-ca.pem 1:printer.key 2:printer.pem", tls);
        Run("type UserName printer-7");
        Run("pick ServerCertificate 0");
        Run("pick ClientCertificate 2");
        Run("pick ClientKey 1");

        // Connecting writes the chosen method, user name and file names to the adapter on the
        // printer.
        Assert.Contains("Corp-Secure (Connected)", Run("tap ConnectButton"));
        Assert.Equal("TLS", Wireless(ConstPICLPropertyIds.ExtensibleAuthenticationProtocol));
        Assert.Equal("printer-7", Wireless(ConstPICLPropertyIds.EAPUserName));
        Assert.Equal("corp-ca.pem", Wireless(ConstPICLPropertyIds.ServerCertificateFileName));
        Assert.Equal("printer.pem", Wireless(ConstPICLPropertyIds.ClientCertificateFileName));
        Assert.Equal("printer.key", Wireless(ConstPICLPropertyIds.ClientKeyFileName));
    }

    [Fact]
    public async Task Disconnect_LeavesTheNetwork_AndTheBandReachesThePrinter()
    {
        // Opening the page shows the printer's band without sending anything back.
        _printer.Set(new(null, PICLComponentIds.NetworkConfigManager, StandInPrinter.WirelessAdapter, ConstPICLPropertyIds.Enable2_4GHzNetwork, false), "false");
        // With 2.4 GHz disabled on the printer, the page reads the band as 5 GHz only.
        Assert.Contains("Connected Network\n5 GHz only\n", await OpenPage());
        Assert.DoesNotContain(_printer.History, line => line.StartsWith("<- set Enable"));
        Assert.Contains("Lab-WiFi (Disconnected)\n[DisconnectButton] Disconnect (off)", Run("tap DisconnectButton"));
        Assert.Equal("false", Wireless(ConstPICLPropertyIds.IsConnected));

        // Picking band index 1 shows 2.4 GHz only and sets the printer's two enable flags to
        // "true" and "false".
        Assert.Contains("Connected Network\n2.4 GHz only\n", Run("pick WifiBand 1"));
        Assert.Equal("true", Wireless(ConstPICLPropertyIds.Enable2_4GHzNetwork));
        Assert.Equal("false", Wireless(ConstPICLPropertyIds.Enable5GHzNetwork));
    }
}
