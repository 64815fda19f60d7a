/*
 * Scans for Bluetooth printers while the page is visible and merges each scan's results into an
 * observable list, drawn as one button per printer. An entry offers a manual IP connection. Both
 * paths go through Connect, which shows a spinner and reports failure under the entry. On success,
 * Connect sends a FetchLogs message, then either pops back to the page that opened discovery or
 * switches the shell to its second item.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.Contracts;
using CheetahPrintUtility.ExtensionMethods;
using GARVARO.Ble;
using GARVARO.PrinterServices;
using MvvmHelpers.Commands;
using PE.PrinterServices;
using PrintEngine.Logging;

namespace CheetahPrintUtility;

/// <summary>
/// Lists the Bluetooth printers in range and takes a printer's IP address. Choosing one connects
/// to it and tells the pages to fetch its logs.
/// </summary>
public class PrinterDiscoveryPage : BaseContentPage
{
    private string _ipAddress, _message;
    private bool _showing;

    public PrinterDiscoveryPage()
    {
        Title = "Printer_Discovery".Translate();
        // The parameter is the printer record behind the tapped button. Its name labels the
        // spinner and any failure message.
        ConnectBluetoothCommand = new AsyncCommand<BleGenericPrinterInformation>(printer => Connect(printer.InitialPrinterName,
            () => App.VmLocator.PrinterStatusViewModel.ConnectBluetoothAsync(printer)), onException: LogError);
        ConnectIpCommand = new AsyncCommand(() => Connect(IpAddress, async () =>
        {
            // An invalid IP fails without an attempt to connect. The analytics event records the
            // outcome either way.
            bool connected = PrinterConnection.IsValidIp(IpAddress) && await App.VmLocator.PrinterStatusViewModel.ConnectWifiAsync(IpAddress);
            Common.GetInstance<IAnalyticsService>()?.LogEvent(GoogleAnalyticsConstants.ManualConnection,
                connected ? GoogleAnalyticsConstants.ManualConnectionSuccessful : GoogleAnalyticsConstants.ManualConnectionFailed);
            return connected;
        }), onException: LogError);

        var printers = new VerticalStackLayout { Spacing = 5 };
        BindableLayout.SetItemsSource(printers, Printers);
        BindableLayout.SetItemTemplate(printers, new DataTemplate(() =>
        {
            var button = new Button();
            button.SetBinding(Button.TextProperty, nameof(BleGenericPrinterInformation.InitialPrinterName));
            // Binding to "." passes the whole printer record as the command parameter.
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            button.Command = ConnectBluetoothCommand;
            return button;
        }));
        var ipEntry = new Entry { Placeholder = "IP_Address".Translate(), AutomationId = "IpAddress", Keyboard = Keyboard.Url };
        ipEntry.SetBinding(Entry.TextProperty, new Binding(nameof(IpAddress), BindingMode.TwoWay));
        var connectButton = new Button { AutomationId = "ConnectButton", Command = ConnectIpCommand }.Translate("Connect");
        var message = new Label { TextColor = Colors.DarkRed, AutomationId = "ConnectionMessage" };
        message.SetBinding(Label.TextProperty, nameof(Message));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(10, 20),
                Spacing = 10,
                Children =
                {
                    new Label { FontAttributes = FontAttributes.Bold }.Translate("Printers_In_Range"),
                    printers,
                    new Label { FontAttributes = FontAttributes.Bold }.Translate("Manual_Connection"),
                    ipEntry,
                    connectButton,
                    message
                }
            }
        };
    }

    private void LogError(Exception ex) => ProxyLogger.Instance.Error(GetType(), ex, "Could not connect");

    public ObservableCollection<BleGenericPrinterInformation> Printers { get; } = new();
    public ICommand ConnectBluetoothCommand { get; }
    public ICommand ConnectIpCommand { get; }

    public string IpAddress
    {
        get => _ipAddress;
        set { _ipAddress = value; OnPropertyChanged(); }
    }

    public string Message
    {
        get => _message;
        set { _message = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Scans while the page shows, listing the printers of this scan; a scan that is still
    /// stopping is waited for first.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _showing = true;
        await BleDiscoveryService.Stop();
        // The page may have disappeared while Stop was awaited. The flag stops a late OnAppearing
        // from starting a scan nobody sees.
        if (_showing)
        {
            Printers.Clear();
            // Each discovery callback is dispatched to the UI thread, because it changes the bound
            // Printers collection.
            await BleDiscoveryService.Start(session => Dispatcher.Dispatch(() => ShowPrinters(session)));
        }
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        _showing = false;
        await BleDiscoveryService.Stop();
    }

    private void ShowPrinters(Guid session)
    {
        // A null result leaves the list unchanged.
        var found = BleDiscoveryService.QueryDiscoveredDevices(session);
        if (found == null)
        {
            return;
        }
        // Removals run over a copied list, since removing from Printers while enumerating it would
        // throw. Matching uses the records' equality, so a printer found again keeps its row.
        foreach (var gone in Printers.Where(printer => !found.Contains(printer)).ToList())
        {
            Printers.Remove(gone);
        }
        // Only printers not yet listed are added, so existing rows stay in place.
        foreach (var printer in found.Where(item => !Printers.Contains(item)))
        {
            Printers.Add(printer);
        }
    }

    private async Task Connect(string printer, Func<Task<bool>> connect)
    {
        // Clears the previous failure text before the new attempt.
        Message = null;
        await Common.CustomNavigation.ShowLoadingSpinner(printer);
        bool connected = await connect();
        await Common.CustomNavigation.HideLoadingSpinner();
        if (!connected)
        {
            // The printer name or typed IP is formatted into the translated failure text.
            Message = string.Format("Could_Not_Connect".Translate(), printer);
            return;
        }
        // Sent before navigating, so listeners can start loading the new printer's logs.
        MessagingCenter.Send(this, "FetchLogs");
        // If discovery was pushed from another page, it returns there. If it is the shell's root
        // item, the shell switches to its second item, which is the status page in AppShell's
        // order.
        if (Navigation.NavigationStack.Count > 1)
        {
            await Navigation.PopAsync();
        }
        else
        {
            Shell.Current.CurrentItem = Shell.Current.Items[1];
        }
    }
}
