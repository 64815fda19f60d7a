using StandIn.MauiHost;
using StandIn.Printer;

namespace CheetahPrintUtility.Tests;

[Collection(TestApp.Collection)]
public sealed class ImportFilesTests : IDisposable
{
    private readonly Host _host = TestApp.Reset();
    private readonly TcpPrinterServer _server;
    private readonly StandInPrinter _printer;
    private readonly string _folder = Directory.CreateTempSubdirectory("import").FullName;

    public ImportFilesTests()
    {
        _printer = TestApp.WifiPrinter(out _server);
        Run("type IpAddress 127.0.0.1");
        Run("tap ConnectButton");
    }

    public void Dispose() => _server.Dispose();

    private string Run(string command) => _host.Screen.Run(command);

    /// <summary>
    /// This helper is named File, so the static System.IO.File it calls has to be written out in
    /// full.
    /// </summary>
    private string File(string name, string content)
    {
        var path = Path.Combine(_folder, name);
        System.IO.File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public void GraphicsAndFonts_AreSentAndCheckedOff_AndACancelledPickerAddsNothing()
    {
        Assert.StartsWith("== Import Files ==", _host.GoTo("Import Files"));
        Run("tap BrowseGraphicsButton");
        Run(File("logo.png", "GRAPHIC-0123456789-0123456789"));
        Run("tap BrowseFontsButton");
        var page = Run(File("label.ttf", "FONT-0123456789-0123456789"));

        Assert.Contains("Graphics Files\n[BrowseGraphicsButton] (upload_icon.png)\nlist:\n  - logo.png | (check_green.png)", page);
        Assert.Contains("Font Files\n[BrowseFontsButton] (upload_icon.png)\nlist:\n  - label.ttf | (check_green.png)", page);
        // The byte counts are the content lengths: "GRAPHIC-0123456789-0123456789" has 29
        // characters and the font text has 26.
        Assert.Contains("<- stored /Store/Graphics/logo.png (29 bytes)", _printer.History);
        Assert.Contains("<- stored /Store/Fonts/label.ttf (26 bytes)", _printer.History);

        Run("tap BrowseCertificateButton");
        // An empty command answers the certificate picker with nothing, so the list stays empty
        // and the next section's heading follows it directly.
        Assert.Contains("Certificate Files\n[BrowseCertificateButton] (upload_icon.png)\nlist:\nGraphics Files", Run(""));
        Assert.StartsWith("== Printer Status ==", Run("tap ContinueButton"));
    }

    [Fact]
    public async Task ACertificateUploadedFromTheWifiPage_IsOfferedByItsPickers()
    {
        _host.GoTo("Wi-Fi");
        // The Wi-Fi page fills its network list asynchronously, so the test waits for the last
        // entry before going on.
        await Wait.Until(() => Run("wait 0").Contains("3:Hidden network"));
        // Opened from the Wi-Fi page, Import Files shows only the certificate section.
        var import = Run("tap UploadCertificateButton");
        Assert.Contains("Certificate Files", import);
        Assert.DoesNotContain("Graphics Files", import);

        Run("tap BrowseCertificateButton");
        Assert.Contains("  - site-ca.pem | (check_green.png)", Run(File("site-ca.pem", "-----BEGIN CERTIFICATE-----\nSITE\n")));
        Assert.Contains("/Store/Certificates/site-ca.pem", _printer.FilePaths);

        // Continue returns to the page that opened the import, here Wi-Fi rather than Printer
        // Status.
        Assert.StartsWith("== Wi-Fi ==", Run("tap ContinueButton"));
        Run("pick WifiNetwork 2");
        var tls = Run("pick WifiAuthentication 2");
        // The uploaded certificate is listed as option 3, after the files the printer already
        // stored.
        Assert.Matches(@"\[ServerCertificate\] picker: \*?0:corp-ca.pem\*? 1:printer.key 2:printer.pem 3:site-ca.pem", tls);
    }
}
