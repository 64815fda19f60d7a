/*
 * Drives the printer's Wi-Fi page. LoadAsync reads the radio state, the current network and the
 * certificate names, then has ScanAsync run a printer scan that fills NetworkList. Picking a
 * network runs ChooseNetworkAsync, which fetches that network's security and hands it to
 * ShowSecurity. ShowSecurity sets the flags on WifiConnectionViewModelInstance that decide which
 * fields the page asks for and what CanConnect requires. ConnectAsync, DisconnectAsync,
 * SetBandAsync and EnableWirelessNetworkAsync each send one change through
 * PrinterStatusViewModel's service and then re-read the current network with
 * ShowCurrentNetworkAsync. _networks and NetworkList must stay in step, with the hidden-network
 * entry one past the last scanned network.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CheetahPrintUtility.Contracts;
using CheetahPrintUtility.ExtensionMethods;
using GARVARO.MonitoringEngine;
using GARVARO.MonitoringEngine.Protocol.PICL;
using MvvmHelpers.Commands;
using PrintEngine.Logging;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;
using MauiCommand = Microsoft.Maui.Controls.Command<int>;

namespace CheetahPrintUtility.ViewModels;

/// <summary>
/// The network the printer's wireless adapter joins, as the Wi-Fi page shows and edits it.
/// </summary>
public class WifiConnectionViewModel : ViewModel
{
    /// <summary>
    /// Only ShowSecurity sets the enterprise, user name, password and TLS flags. CanConnect and
    /// ConnectAsync read them to decide which secrets are required and which are sent.
    /// </summary>
    private bool _enableWirelessNetwork, _isEnterpriseNetwork, _hasUserName, _hasPassword, _isTls;
    private string _hiddenNetworkSsid, _eapUserName;

    public bool EnableWirelessNetwork { get => _enableWirelessNetwork; set => SetProperty(ref _enableWirelessNetwork, value); }
    public string HiddenNetworkSsid { get => _hiddenNetworkSsid; set => SetProperty(ref _hiddenNetworkSsid, value); }
    public bool IsEnterpriseNetwork { get => _isEnterpriseNetwork; set => SetProperty(ref _isEnterpriseNetwork, value); }
    public bool HasUserName { get => _hasUserName; set => SetProperty(ref _hasUserName, value); }
    public string EAPUserName { get => _eapUserName; set => SetProperty(ref _eapUserName, value); }
    public bool HasPassword { get => _hasPassword; set => SetProperty(ref _hasPassword, value); }
    public bool IsTls { get => _isTls; set => SetProperty(ref _isTls, value); }
}

/// <summary>
/// The Wi-Fi page: the printer's wireless radio, its current network and band, the networks
/// its scan found (and a hidden one typed by hand), their security, and joining or leaving one.
/// </summary>
public class WifiEntryPageViewModel : ViewModel
{
    /// <summary>
    /// ShowSecurity compares the printer's reported authentication against Personal and Enterprise.
    /// Any other string, including Open, asks for no secret at all.
    /// </summary>
    private const string Open = "Open", Personal = "WPA2-PSK", Enterprise = "WPA2-Enterprise", Tls = "TLS";
    /// <summary>
    /// The order here is the order of SecurityList, so a security picker index maps straight to one
    /// of these strings. An index outside the array falls back to Open through ElementAtOrDefault.
    /// </summary>
    private static readonly string[] Securities = { Open, Personal, Enterprise };
    /// <summary>
    /// Runs parallel to NetworkList: entry i of NetworkList is _networks[i].Ssid, and index
    /// _networks.Count is the hidden-network entry. Group is the PropertyId the scan answer carried
    /// for that network, and later per-network requests are addressed to it.
    /// </summary>
    private readonly List<(string Group, string Ssid)> _networks = new();
    /// <summary>
    /// _authentication and _encryption hold the security last passed to ShowSecurity, and
    /// ConnectAsync sends exactly these. They start as Open with "None" until a network is chosen.
    /// </summary>
    private string _authentication = Open, _encryption = "None", _ssidBand, _currentNetwork, _password;
    /// <summary>
    /// -1 means nothing is chosen. CanConnect needs SelectedNetwork &gt;= 0 for a scanned network,
    /// and all three certificate indexes &gt;= 0 when TLS is in use.
    /// </summary>
    private int _selectedNetwork = -1, _securityIndex, _authenticationIndex, _serverCertificateIndex = -1, _clientCertificateIndex = -1, _clientKeyIndex = -1, _bandIndex;
    /// <summary>
    /// _wirelessEnabled is the radio state the printer was last known to have. LoadAsync sets it,
    /// and EnableWirelessNetworkAsync compares against it so that an unchanged switch sends
    /// nothing.
    /// </summary>
    private bool _hiddenNetwork, _canDisconnect, _wirelessEnabled;

    public WifiEntryPageViewModel(PrinterStatusViewModel printerStatusViewModel)
    {
        PrinterStatusViewModel = printerStatusViewModel;
        Title = Constants.AddWifi;
        // Command wraps these in AsyncCommand, which logs a thrown exception instead of letting it
        // escape to the UI.
        DisconnectCommand = Command(DisconnectAsync);
        ConnectCommand = Command(ConnectAsync);
        // Opens the import page limited to certificate files. CertificateList is refilled only by
        // LoadAsync, so an upload shows up in the pickers once LoadAsync runs again.
        UploadCommand = Command(() => Common.CustomNavigation.PushAsync(new ImportFilesPage(new ImportFilesPageModel(PrinterStatusViewModel) { ShowCertificateFiles = true })));
        // HiddenNetworkSsid lives on WifiConnectionViewModelInstance, so typing into it raises no
        // change for CanConnect here. This command makes the page re-evaluate CanConnect.
        SsidTextChangedCommand = new Microsoft.Maui.Controls.Command(() => OnPropertyChanged(nameof(CanConnect)));
        // The picker passes its index. An index equal to _networks.Count means the hidden-network
        // entry, and -1 means no selection.
        NetworkSelectedIndexChangedCommand = new MauiCommand(async index => await ChooseNetworkAsync(index));
        // Maps the security picker index to a string through Securities and keeps the current
        // encryption.
        SecurityIndexChangedCommand = new MauiCommand(index => ShowSecurity(Securities.ElementAtOrDefault(index) ?? Open, _encryption));
        // The argument is ignored. ShowSecurity is re-run with the same authentication because it
        // reads AuthenticationIndex to decide between TLS (certificates) and a password.
        AuthenticationIndexChangedCommand = new MauiCommand(index => ShowSecurity(_authentication, _encryption));
        // The three certificate pickers share this one command, since a change to any of them only
        // affects CanConnect.
        ServerCertificateIndexChangedCommand = new MauiCommand(index => OnPropertyChanged(nameof(CanConnect)));
        ClientCertificateIndexChangedCommand = ServerCertificateIndexChangedCommand;
        ClientKeyIndexChangedCommand = ServerCertificateIndexChangedCommand;
        // The index follows BandList order: 0 both bands, 1 2.4 GHz only, 2 5 GHz only.
        BandIndexChangedCommand = new MauiCommand(async index => await SetBandAsync(index));
    }

    public PrinterStatusViewModel PrinterStatusViewModel { get; }
    public WifiConnectionViewModel WifiConnectionViewModelInstance { get; } = new();
    /// <summary>
    /// This is computed rather than stored, so LoadAsync raises its change by hand before reading
    /// it.
    /// </summary>
    public bool CanApply => PrinterStatusViewModel.IsActivePrinterConnection;
    public string SSIDBand { get => _ssidBand; set => SetProperty(ref _ssidBand, value); }
    public string CurrentNetwork { get => _currentNetwork; set => SetProperty(ref _currentNetwork, value); }
    public bool CanDisconnect { get => _canDisconnect; set => SetProperty(ref _canDisconnect, value); }
    public ObservableCollection<string> NetworkList { get; } = new();
    public int SelectedNetwork { get => _selectedNetwork; set => SetProperty(ref _selectedNetwork, value); }
    public bool HiddenNetwork { get => _hiddenNetwork; set => SetProperty(ref _hiddenNetwork, value); }
    public List<string> SecurityList { get; } = Securities.ToList();
    public int SecurityIndex { get => _securityIndex; set => SetProperty(ref _securityIndex, value); }
    public List<string> AuthenticationList { get; } = new() { "PEAP", "TTLS", Tls };
    public int AuthenticationIndex { get => _authenticationIndex; set => SetProperty(ref _authenticationIndex, value); }
    public string UserNameText => "User_Name".Translate();
    /// <summary>
    /// The password is one of CanConnect's inputs, so setting it also re-evaluates CanConnect.
    /// </summary>
    public string Password { get => _password; set { SetProperty(ref _password, value); OnPropertyChanged(nameof(CanConnect)); } }
    public ObservableCollection<string> CertificateList { get; } = new();
    public int ServerCertificateIndex { get => _serverCertificateIndex; set => SetProperty(ref _serverCertificateIndex, value); }
    public int ClientCertificateIndex { get => _clientCertificateIndex; set => SetProperty(ref _clientCertificateIndex, value); }
    public int ClientKeyIndex { get => _clientKeyIndex; set => SetProperty(ref _clientKeyIndex, value); }
    /// <summary>
    /// SetBandAsync and ShowCurrentNetworkAsync both depend on this order of entries.
    /// </summary>
    public List<string> BandList { get; } = new() { "Wifi_Band_Both".Translate(), "Wifi_Band_2_4".Translate(), "Wifi_Band_5".Translate() };
    public int BandIndex { get => _bandIndex; set => SetProperty(ref _bandIndex, value); }
    public ICommand DisconnectCommand { get; }
    public ICommand ConnectCommand { get; }
    public ICommand UploadCommand { get; }
    public ICommand SsidTextChangedCommand { get; }
    public ICommand NetworkSelectedIndexChangedCommand { get; }
    public ICommand SecurityIndexChangedCommand { get; }
    public ICommand AuthenticationIndexChangedCommand { get; }
    public ICommand ServerCertificateIndexChangedCommand { get; }
    public ICommand ClientCertificateIndexChangedCommand { get; }
    public ICommand ClientKeyIndexChangedCommand { get; }
    public ICommand BandIndexChangedCommand { get; }

    /// <summary>
    /// A network is chosen (a hidden one by its typed name), and every secret its security
    /// takes is given.
    /// </summary>
    public bool CanConnect
    {
        get
        {
            var connection = WifiConnectionViewModelInstance;
            // For example, a hidden network named "Office" with Personal security and an empty
            // Password yields false. A scanned network at index 2 with Open security yields true
            // whenever the printer connection is active.
            return CanApply && (HiddenNetwork ? !string.IsNullOrWhiteSpace(connection.HiddenNetworkSsid) : SelectedNetwork >= 0)
                && (!connection.HasPassword || !string.IsNullOrEmpty(Password))
                && (!connection.IsTls || (ServerCertificateIndex >= 0 && ClientCertificateIndex >= 0 && ClientKeyIndex >= 0));
        }
    }

    /// <summary>
    /// Every printer request on this page goes through the status view model's service.
    /// </summary>
    private PiclBmpService Service => PrinterStatusViewModel.PiclBmpService;

    /// <summary>
    /// The wireless adapter is the printer's first or second adapter.
    /// </summary>
    private bool Adapter1 => PrinterStatusViewModel.ValueOf(ConstPICLProperties.Adapter1IsWireless) == "true";

    /// <summary>
    /// Exceptions are logged and not rethrown, so a failing command ends quietly.
    /// </summary>
    private ICommand Command(Func<Task> execute) => new AsyncCommand(execute, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Wi-Fi command failed"));

    /// <summary>
    /// Reads the printer's radio, its current network, its certificates, and scans for networks.
    /// </summary>
    public async Task LoadAsync()
    {
        // Raised first so the page reflects a lost connection even when the method returns early.
        OnPropertyChanged(nameof(CanApply));
        if (!CanApply)
        {
            return;
        }
        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading".Translate());
        // Taken from the status view model's cached property values, read from whichever adapter
        // is the wireless one.
        _wirelessEnabled = PrinterStatusViewModel.ValueOf(Adapter1 ? ConstPICLProperties.Adapter1EnableWirelessNetwork : ConstPICLProperties.Adapter2EnableWirelessNetwork) == "true";
        WifiConnectionViewModelInstance.EnableWirelessNetwork = _wirelessEnabled;
        await ShowCurrentNetworkAsync();
        // A missing certificate-store property is replaced by an empty path, and a null listing
        // becomes an empty list.
        var certificates = await Service.GetDirectory(PrinterStatusViewModel.ValueOf(ConstPICLProperties.CertificateStore) ?? "") ?? new List<string>();
        // CertificateList is bound to the page, so it is changed on the main thread.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            CertificateList.Clear();
            // Only file names are kept, and ConnectAsync sends these names as the certificate and
            // key settings.
            certificates.Select(Path.GetFileName).ToList().ForEach(CertificateList.Add);
        });
        // A scan is started only when the radio is on. Otherwise the network list keeps whatever
        // it held before.
        if (WifiConnectionViewModelInstance.EnableWirelessNetwork)
        {
            await ScanAsync();
        }
        await Common.CustomNavigation.HideLoadingSpinner();
    }

    /// <summary>
    /// Shows the printer's network and band; returns the network it is connected to, or null.
    /// </summary>
    private async Task<string> ShowCurrentNetworkAsync()
    {
        // The Value helper returns the first answer with that PropertyId, or null when the printer
        // sent none.
        var adapter = await Service.GetWifiParameters(Adapter1);
        string Value(string propertyId) => adapter.FirstOrDefault(value => value.PropertyId == propertyId)?.Value;
        // Anything other than "false", including a missing value, counts as enabled.
        bool band2_4 = Value(ConstPICLPropertyIds.Enable2_4GHzNetwork) != "false", band5 = Value(ConstPICLPropertyIds.Enable5GHzNetwork) != "false";
        var status = await Service.GetWirelessConnectionStatus();
        CurrentNetwork = $"{Value(ConstPICLPropertyIds.Ssid)} ({status})";
        CanDisconnect = Value(ConstPICLPropertyIds.IsConnected) == "true";
        // Example: 2.4 GHz "true" and 5 GHz "false" gives index 1. Both missing gives index 0
        // (both bands).
        BandIndex = band2_4 && band5 ? 0 : band2_4 ? 1 : 2;
        SSIDBand = BandList[BandIndex];
        // ConnectAsync compares this result with the SSID it asked for, so a disconnected adapter
        // has to return null rather than a stale name.
        return CanDisconnect ? Value(ConstPICLPropertyIds.Ssid) : null;
    }

    /// <summary>
    /// Has the printer scan, waits until it says the scan is complete, and lists what it found,
    /// with the entry for a hidden network last; nothing is chosen yet.
    /// </summary>
    private async Task ScanAsync()
    {
        await Common.CustomNavigation.ShowLoadingSpinner("Scanning".Translate());
        await Service.StartSsidScan(Adapter1);
        // Polls at most 20 times, 500 ms apart, so the wait is about 10 seconds plus request time.
        // After that the SSIDs are read whether or not the scan reported complete.
        for (int attempt = 0; attempt < 20 && !await Service.GetScanComplete(); attempt++)
        {
            await Task.Delay(500);
        }
        var found = await Service.GetSsids();
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            _networks.Clear();
            // The scan answer's PropertyId becomes the network's group, and its Value becomes the
            // name shown.
            _networks.AddRange(found.Select(network => (network.PropertyId, network.Value)));
            NetworkList.Clear();
            _networks.ForEach(network => NetworkList.Add(network.Ssid));
            // Appended after the scanned names, so its index is always _networks.Count, which
            // ChooseNetworkAsync relies on.
            NetworkList.Add("Hidden_Network".Translate());
            // A new list invalidates any old index, so the selection and security are reset to
            // none and Open.
            SelectedNetwork = -1;
            HiddenNetwork = false;
            ShowSecurity(Open, "None");
        });
        await Common.CustomNavigation.HideLoadingSpinner();
    }

    /// <summary>
    /// A scanned network shows its security as the printer reports it; the hidden network entry
    /// takes a typed name and a chosen security.
    /// </summary>
    private async Task ChooseNetworkAsync(int index)
    {
        // Index _networks.Count is the hidden-network entry appended by ScanAsync.
        HiddenNetwork = index == _networks.Count;
        if (HiddenNetwork || index < 0)
        {
            // A hidden network has no scan data, so the security picker's choice is used and AES
            // encryption is assumed. No selection is treated the same way.
            ShowSecurity(Securities.ElementAtOrDefault(SecurityIndex) ?? Open, "AES");
            return;
        }
        // Both following requests are addressed to the group recorded for this network during the
        // scan.
        var parameters = await Service.GetSsidParameters(_networks[index].Group, Adapter1);
        string Value(string propertyId) => parameters.FirstOrDefault(value => value.PropertyId == propertyId)?.Value;
        // A missing authentication shows as Open. A missing encryption becomes "None" inside
        // ShowSecurity.
        ShowSecurity(Value(ConstPICLPropertyIds.Authentication) ?? Open, Value(ConstPICLPropertyIds.Encryption));
        var bands = await Service.GetSsidBandParameters(_networks[index].Group, Adapter1);
        // Lists each band answered "true" in the order received. Any PropertyId other than the 5
        // GHz one reads as 2.4 GHz, so both bands give "2.4 GHz / 5 GHz" when 2.4 is answered
        // first.
        SSIDBand = string.Join(" / ", bands.Where(band => band.Value == "true")
            .Select(band => band.PropertyId == ConstPICLPropertyIds.Is5GHzNetwork ? "5 GHz" : "2.4 GHz"));
    }

    private void ShowSecurity(string authentication, string encryption)
    {
        (_authentication, _encryption) = (authentication, encryption ?? "None");
        var connection = WifiConnectionViewModelInstance;
        // Example: Enterprise with PEAP gives a user name and a password. Enterprise with TLS
        // gives a user name and three certificates but no password. WPA2-PSK gives a password
        // only.
        connection.IsEnterpriseNetwork = authentication == Enterprise;
        connection.HasUserName = connection.IsEnterpriseNetwork;
        connection.IsTls = connection.IsEnterpriseNetwork && AuthenticationList[AuthenticationIndex] == Tls;
        connection.HasPassword = authentication == Personal || (connection.IsEnterpriseNetwork && !connection.IsTls);
        // Every flag above is an input to CanConnect.
        OnPropertyChanged(nameof(CanConnect));
    }

    private async Task ConnectAsync()
    {
        var connection = WifiConnectionViewModelInstance;
        // This relies on CanConnect having kept the button off until SelectedNetwork >= 0. A -1
        // index here would throw and be logged by the command wrapper.
        var ssid = HiddenNetwork ? connection.HiddenNetworkSsid : _networks[SelectedNetwork].Ssid;
        // Certificate names are sent only for TLS, and an index outside CertificateList gives
        // null.
        string Certificate(int index) => connection.IsTls ? CertificateList.ElementAtOrDefault(index) : null;
        await Common.CustomNavigation.ShowLoadingSpinner("Connecting".Translate());
        // A personal network's password is set on its own first. HasPassword is true for it, so
        // the same password is also part of the full update below.
        if (_authentication == Personal)
        {
            await Service.SetWifiPasswordSettings(Password, Adapter1);
        }
        // Settings the chosen security does not use are sent as null.
        await Service.UpdateWifiConnection(Adapter1, ssid, _authentication, _encryption, connection.IsEnterpriseNetwork,
            connection.IsEnterpriseNetwork ? AuthenticationList[AuthenticationIndex] : null, Certificate(ServerCertificateIndex),
            Certificate(ClientCertificateIndex), Certificate(ClientKeyIndex), connection.HasUserName ? connection.EAPUserName : null,
            connection.HasPassword ? Password : null);
        // The analytics event is logged only when the re-read shows the adapter connected to the
        // requested SSID.
        if (await ShowCurrentNetworkAsync() == ssid)
        {
            // The analytics service may be absent, in which case nothing is logged.
            Common.GetInstance<IAnalyticsService>()?.LogEvent(GoogleAnalyticsConstants.WifiConnected, ssid);
        }
        await Common.CustomNavigation.HideLoadingSpinner();
    }

    private async Task DisconnectAsync()
    {
        await Service.DisconnectWirelessNetwork(Adapter1);
        Common.GetInstance<IAnalyticsService>()?.LogEvent(GoogleAnalyticsConstants.DisconnectWifi);
        // Re-reads the adapter so CurrentNetwork and CanDisconnect reflect the disconnect.
        await ShowCurrentNetworkAsync();
    }

    private async Task SetBandAsync(int index)
    {
        // Index 0 enables both bands, 1 enables 2.4 GHz only, and 2 enables 5 GHz only, matching
        // BandList.
        await Service.SetBandSettings(index != 2, index != 1, Adapter1);
        Common.GetInstance<IAnalyticsService>()?.LogEvent(GoogleAnalyticsConstants.WifiBandChanged, BandList.ElementAtOrDefault(index));
        await ShowCurrentNetworkAsync();
    }

    /// <summary>
    /// Switches the printer's wireless radio, when the switch differs from what the printer was last known to have.
    /// </summary>
    public async Task EnableWirelessNetworkAsync(bool enable)
    {
        // Nothing is sent when the switch matches the known state or when no printer connection is
        // active.
        if (enable == _wirelessEnabled || !CanApply)
        {
            return;
        }
        // Recorded before the request, so a repeat of the same switch is ignored even while this
        // call is still running.
        _wirelessEnabled = enable;
        await Service.EnableWirelessNetwork(Adapter1, enable);
        await ShowCurrentNetworkAsync();
        // Turning the radio on rescans for networks. Turning it off leaves the last list in place.
        if (enable)
        {
            await ScanAsync();
        }
    }
}
