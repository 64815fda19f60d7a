using CheetahPrintUtility;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.ViewModels;
using CommunityToolkit.Maui.Core;
using GARVARO.Ble;
using PrintEngine.Common.Framework;
using StandIn.MauiHost;
using StandIn.Printer;

namespace CheetahPrintUtility.Tests;

/// <summary>
/// The app, started once in the host that plays the phone. Tests that use it, or the static
/// Bluetooth engine it uses, run one at a time in the collection.
/// </summary>
public static class TestApp
{
    public const string Collection = "App";

    private static readonly Lazy<Host> _host = new(() => Host.Start(Directory.CreateTempSubdirectory("app-tests").FullName));

    public static Host Host => _host.Value;

    public static void Start() => _ = _host.Value;

    /// <summary>
    /// Disconnects, goes back to the first page and gives the app its own Bluetooth again.
    /// </summary>
    public static Host Reset()
    {
        var host = Host;
        host.Output = TextWriter.Null;
        // What the last test left running ends first, so that its spinner is not closed under it.
        host.Settle();
        DI.Container.Register<IBleConnectionFactory>(() => host.Bluetooth);
        DI.Container.Register<IBleDiscoveryProvider>(() => host.Bluetooth);
        host.Dispatcher.Run(async () =>
        {
            foreach (var popup in ((PopupService)Common.GetInstance<IPopupService>()).OpenPopups)
            {
                await popup.CloseAsync();
            }
            await App.VmLocator.PrinterStatusViewModel.DisconnectAsync();
            await Shell.Current.Navigation.PopToRootAsync();
            return true;
        });
        // Leaving and coming back to the first page restarts its printer discovery.
        host.Screen.Run("go 2");
        host.Screen.Run("go 1");
        return host;
    }

    /// <summary>
    /// Opens the menu item with that title.
    /// </summary>
    public static string GoTo(this Host host, string title)
    {
        var item = host.Screen.Menu().Split('\n').First(line => line.Substring(line.IndexOf(' ') + 1).TrimEnd(' ', '*') == title);
        return host.Screen.Run($"go {item.Split(' ')[0]}");
    }

    /// <summary>
    /// The rows of the list on the screen.
    /// </summary>
    public static string ListOf(string screen) => screen.Substring(screen.IndexOf("list:"));

    /// <summary>
    /// A stand-in printer on a free local port, which the app's Wi-Fi connection is pointed at.
    /// </summary>
    public static StandInPrinter WifiPrinter(out TcpPrinterServer server, string name = "LP-400 Lab")
    {
        var printer = new StandInPrinter(name) { Log = TextWriter.Null };
        server = new TcpPrinterServer(printer, 0);
        Preferences.Default.Set(PrinterStatusViewModel.PrinterPortKey, server.Port);
        return printer;
    }
}

[CollectionDefinition(TestApp.Collection)]
public class AppCollection
{
}
