using System.Collections.ObjectModel;
using System.Security.Cryptography;
using CheetahPrintUtility.Data;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.Models;
using GARVARO.Ble;
using GARVARO.MonitoringEngine;
using GARVARO.MonitoringEngine.Protocol.BMP;
using GARVARO.MonitoringEngine.Protocol.PICL;
using GARVARO.PrinterServices;
using PE.PrinterServices;
using PrintEngine.Logging;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.ViewModels;

/// <summary>
/// The connected printer: it connects over Wi-Fi (PiclBmpService over TCP) or Bluetooth
/// (BleMonitoringEngine, with PiclBmpService through that connection) and keeps what the pages
/// show from the printer's properties.
/// </summary>
public class PrinterStatusViewModel : ViewModel
{
    /// <summary>
    /// The Preferences key of the printer's PICL port, Constants.CommunicationPort unless set.
    /// </summary>
    public const string PrinterPortKey = "PrinterPort";

    private const string ArchivedAnalyticsFolder = "/Store/Analytics/Archived";

    private readonly PiclBmpService _service;
    private PropertyGetResponse[] _values = new PropertyGetResponse[0];
    private string _printerModel, _printerName, _printerSerialNumber, _ethernetMacAddress, _wifiMacAddress, _bleMacAddress;
    private string _firmwareVersion, _labelLibraryFileVersion, _bluetoothVersionNumber, _wiFiVersion;
    private string _supplyName, _supplyDimensions, _supplyRemainingText, _supplyInValidText, _buttonText;
    private bool _wirelessAdapterFound, _printingIsStopped, _isActivePrinterConnection, _settingsLocked, _loadingLogs;
    private readonly List<PrinterLogDto> _logEntries = new();
    private double _supplyRemaining;
    private int _tearOffAdjustMin, _tearOffAdjustMax;
    private ImageSource _buttonImage;
    private DeviceConnectionType? _connectionType;
    private PrinterStatusDetailsModel _printerStatusDetails = new();

    public PrinterStatusViewModel(PiclBmpService service)
    {
        _service = service;
        PrintZPLViewModel = new PrintZPLViewModel(this);
        _service.BiDiPropertiesChanged += (sender, e) => Refresh();
        _service.ServiceStatusChanged += (sender, e) => Refresh();
        Refresh();
    }

    public PiclBmpService PiclBmpService => _service;
    public PrintZPLViewModel PrintZPLViewModel { get; }
    public DeviceConnectionType? ConnectionType { get => _connectionType; private set => SetProperty(ref _connectionType, value); }

    /// <summary>
    /// The printer's address while connected over Wi-Fi.
    /// </summary>
    public string PrinterIp { get; private set; }

    /// <summary>
    /// The printer while connected over Bluetooth.
    /// </summary>
    public BleGenericPrinterInformation BlePrinter { get; private set; }

    public string PrinterModel { get => _printerModel; set => SetProperty(ref _printerModel, value); }
    public string PrinterName { get => _printerName; set => SetProperty(ref _printerName, value); }
    public string PrinterSerialNumber { get => _printerSerialNumber; set => SetProperty(ref _printerSerialNumber, value); }
    public string EthernetMacAddress { get => _ethernetMacAddress; set => SetProperty(ref _ethernetMacAddress, value); }
    public string WifiMacAddress { get => _wifiMacAddress; set => SetProperty(ref _wifiMacAddress, value); }
    public string BleMacAddress { get => _bleMacAddress; set => SetProperty(ref _bleMacAddress, value); }
    public string FirmwareVersion { get => _firmwareVersion; set => SetProperty(ref _firmwareVersion, value); }
    public string LabelLibraryFileVersion { get => _labelLibraryFileVersion; set => SetProperty(ref _labelLibraryFileVersion, value); }
    public string BluetoothVersionNumber { get => _bluetoothVersionNumber; set => SetProperty(ref _bluetoothVersionNumber, value); }
    public string WiFiVersion { get => _wiFiVersion; set => SetProperty(ref _wiFiVersion, value); }
    public bool WirelessAdapterFound { get => _wirelessAdapterFound; set => SetProperty(ref _wirelessAdapterFound, value); }
    public PrinterStatusDetailsModel PrinterStatusDetails { get => _printerStatusDetails; set => SetProperty(ref _printerStatusDetails, value); }
    public string SupplyName { get => _supplyName; set => SetProperty(ref _supplyName, value); }
    public string SupplyDimensions { get => _supplyDimensions; set => SetProperty(ref _supplyDimensions, value); }
    public double SupplyRemaining { get => _supplyRemaining; set => SetProperty(ref _supplyRemaining, value); }
    public string SupplyRemainingText { get => _supplyRemainingText; set => SetProperty(ref _supplyRemainingText, value); }
    public string SupplyInValidText { get => _supplyInValidText; set => SetProperty(ref _supplyInValidText, value); }
    public int TearOffAdjustMin { get => _tearOffAdjustMin; set => SetProperty(ref _tearOffAdjustMin, value); }
    public int TearOffAdjustMax { get => _tearOffAdjustMax; set => SetProperty(ref _tearOffAdjustMax, value); }
    public bool PrintingIsStopped { get => _printingIsStopped; set => SetProperty(ref _printingIsStopped, value); }
    public string ButtonText { get => _buttonText; set => SetProperty(ref _buttonText, value); }
    public ImageSource ButtonImage { get => _buttonImage; set => SetProperty(ref _buttonImage, value); }
    public bool IsActivePrinterConnection { get => _isActivePrinterConnection; set => SetProperty(ref _isActivePrinterConnection, value); }

    /// <summary>
    /// True while the printer locks its settings against change until its password is given.
    /// </summary>
    public bool SettingsLocked { get => _settingsLocked; set => SetProperty(ref _settingsLocked, value); }

    public bool LoadingLogs { get => _loadingLogs; set => SetProperty(ref _loadingLogs, value); }

    /// <summary>
    /// The log entries the status page shows.
    /// </summary>
    public ObservableCollection<PrinterLogDto> PrinterLog { get; } = new();

    /// <summary>
    /// Every message the printer showed while connected, oldest first.
    /// </summary>
    public IReadOnlyList<PrinterLogDto> LogEntries
    {
        get { lock (_logEntries) return _logEntries.ToList(); }
    }

    /// <summary>
    /// Raised when a message is logged or dismissed.
    /// </summary>
    public event EventHandler LogChanged;

    /// <summary>
    /// Connects to the printer at the address over Wi-Fi; false when it can't be reached.
    /// </summary>
    public async Task<bool> ConnectWifiAsync(string ipAddress)
    {
        await DisconnectAsync();
        try
        {
            var context = new ConnectionContext(ipAddress, Preferences.Default.Get(PrinterPortKey, CommunicationPort));
            if (await _service.StartService(context, null, null))
            {
                PrinterIp = ipAddress;
                ConnectionType = DeviceConnectionType.Wifi;
            }
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, $"Could not connect to {ipAddress}");
        }
        Refresh();
        return ConnectionType != null;
    }

    /// <summary>
    /// Connects to the printer over Bluetooth and takes ownership of it; false when it can't be
    /// reached or another session owns it.
    /// </summary>
    public async Task<bool> ConnectBluetoothAsync(BleGenericPrinterInformation printer)
    {
        await DisconnectAsync();
        var result = await BleMonitoringEngine.StartMonitoring(printer, _service);
        if (result.Connected)
        {
            BlePrinter = printer;
            ConnectionType = DeviceConnectionType.Bluetooth;
        }
        else
        {
            await BleMonitoringEngine.StopMonitoring();
        }
        Refresh();
        return result.Connected;
    }

    public async Task DisconnectAsync()
    {
        if (ConnectionType == DeviceConnectionType.Bluetooth)
        {
            // Gives the printer up, so that the next scan's entry for it (a new session) may connect.
            var release = BleMonitoringEngine.ClearSessionIdentifierOnPrinter(BlePrinter);
            if (release.WasAccepted)
            {
                await release.Completed.Task;
            }
            await BleMonitoringEngine.StopMonitoring();
        }
        else if (ConnectionType == DeviceConnectionType.Wifi)
        {
            await _service.StopServiceAndClearCachedConnection(true);
        }
        BlePrinter = null;
        PrinterIp = null;
        ConnectionType = null;
        lock (_logEntries)
        {
            _logEntries.Clear();
        }
    }

    /// <summary>
    /// Pauses the printer when it prints, resumes it when it is paused.
    /// </summary>
    public async Task ApplyPrintingIsStoppedChangesAsync()
    {
        bool stop = !PrintingIsStopped;
        await _service.UpdatePrintingIsStopped(stop);
        ShowPrintingIsStopped(stop);
    }

    /// <summary>
    /// Turns the printer's job logging on or off.
    /// </summary>
    public Task SetEnableJobLoggingAsync(bool enable) => _service.SetEnableJobLogging(enable);

    /// <summary>
    /// The files the last data capture brought to this phone.
    /// </summary>
    public ObservableCollection<string> CapturedFiles { get; } = new();

    /// <summary>
    /// Fetches the printer's archived analytics files into a new folder in the app's data folder
    /// (locked, so the printer drops its copy); true when at least one arrived.
    /// </summary>
    public async Task<bool> GetDataCaptureFiles()
    {
        var folder = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "DataCapture", DateTime.Now.ToString("yyyyMMdd-HHmmss"))).FullName;
        var captured = new List<string>();
        foreach (var file in await _service.GetDirectory(ArchivedAnalyticsFolder) ?? new List<string>())
        {
            var local = Path.Combine(folder, Path.GetFileName(file));
            if (ConnectionType == DeviceConnectionType.Bluetooth)
            {
                await UploadOverBluetooth(local, file);
            }
            else
            {
                await _service.UploadAnalyticsFileAsync(local, file, true);
            }
            if (File.Exists(local))
            {
                captured.Add(local);
            }
        }
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            CapturedFiles.Clear();
            captured.ForEach(CapturedFiles.Add);
        });
        return captured.Count > 0;
    }

    /// <summary>
    /// The connection runs one operation at a time, so a busy one is tried again; the upload
    /// is done when the connection says the file is complete.
    /// </summary>
    private async Task UploadOverBluetooth(string local, string file)
    {
        IApolloPrinterToolkit toolkit = new PiclBmpBlePrinter(BlePrinter);
        var uploaded = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _service.SetCompletionSource(uploaded);
        for (int attempt = 0; attempt < 50; attempt++)
        {
            var operation = await toolkit.UploadAnalyticsFile(local, file, true);
            if (operation?.RequestResult != ApolloOperationRequestResult.Busy)
            {
                break;
            }
            await Task.Delay(100);
        }
        try
        {
            await uploaded.Task.WaitAsync(TimeSpan.FromSeconds(30));
            // Lets the connection start deleting the printer's copy before the next request.
            await Task.Delay(200);
        }
        catch (TimeoutException)
        {
        }
    }

    /// <summary>
    /// Sends a local file into the printer's folder (over Wi-Fi through the session, over
    /// Bluetooth through IApolloPrinterToolkit), reporting the bytes sent; "Successful" or why not.
    /// </summary>
    public async Task<string> SendFileAsync(string localPath, string folder, Action<int> progress)
    {
        var content = await File.ReadAllBytesAsync(localPath);
        var hash = Convert.ToHexString(SHA256.HashData(content));
        if (ConnectionType != DeviceConnectionType.Bluetooth)
        {
            return await _service.DownloadFileAsync(Path.GetFileName(localPath), folder, content.Length, hash, localPath, progress);
        }
        IApolloPrinterToolkit toolkit = new PiclBmpBlePrinter(BlePrinter);
        var operation = await toolkit.DownloadFile(Path.GetFileName(localPath), folder, content.Length, hash, localPath, progress);
        return operation?.WasAccepted == true && await operation.Completed.Task ? "Successful" : operation?.RequestResult.ToString() ?? "Not Connected";
    }

    /// <summary>
    /// Answers OK to the printer's message; the printer then clears it.
    /// </summary>
    public Task DismissMessageAsync() => _service.DismissMessage();

    /// <summary>
    /// Unlocks the printer's settings with its password; the printer reports the lock it keeps.
    /// </summary>
    public Task<bool> UnlockSettingsAsync(string password) => _service.ValidatePasswordAsync(password, true);

    /// <summary>
    /// The property's latest value from the printer, or null.
    /// </summary>
    public string ValueOf(PICLProperty property) => _values.FirstOrDefault(value => value.EqualTo(property))?.Value;

    private void Refresh()
    {
        _values = _service.GetLatestBidiProperties() ?? new PropertyGetResponse[0];
        bool adapter1IsWireless = ValueOf(ConstPICLProperties.Adapter1IsWireless) == "true";
        PrinterName = ValueOf(ConstPICLProperties.PrinterNetworkIdentifier);
        PrinterModel = BlePrinter?.DriverName
            ?? PrinterData.PrinterDataList.FirstOrDefault(data => PrinterName?.Contains(data.DriverName) == true)?.DriverName
            ?? (PrinterName == null ? null : "Unknown_Printer".Translate());
        PrinterSerialNumber = ValueOf(ConstPICLProperties.PrinterSerialNumber);
        EthernetMacAddress = ValueOf(adapter1IsWireless ? ConstPICLProperties.Adapter2MacAddress : ConstPICLProperties.Adapter1MacAddress);
        WifiMacAddress = ValueOf(adapter1IsWireless ? ConstPICLProperties.Adapter1MacAddress : ConstPICLProperties.Adapter2MacAddress);
        BleMacAddress = ValueOf(ConstPICLProperties.BleMacAddress);
        FirmwareVersion = ValueOf(ConstPICLProperties.FirmwareVersion);
        LabelLibraryFileVersion = ValueOf(ConstPICLProperties.FileRevisionLabelLibrary);
        BluetoothVersionNumber = ValueOf(ConstPICLProperties.BluetoothVersion);
        WiFiVersion = _service.WiFiVersionNumber;
        WirelessAdapterFound = ValueOf(ConstPICLProperties.WirelessAdapterFound) == "true";
        TearOffAdjustMin = _service.TearOffAdjustMin;
        TearOffAdjustMax = _service.TearOffAdjustMax;
        SettingsLocked = ValueOf(ConstPICLProperties.UserEditableSettingsLock) == "true";
        IsActivePrinterConnection = _service.ServiceState == SessionState.FullyConnected;
        ShowPrintingIsStopped(ValueOf(ConstPICLProperties.PrintingIsStopped) == "true");
        ShowMessage();
        ShowSupply();
    }

    private void ShowPrintingIsStopped(bool stopped)
    {
        PrintingIsStopped = stopped;
        ButtonText = (stopped ? "Resume_Printer" : "Pause_Printer").Translate();
        ButtonImage = ImageSource.FromFile(stopped ? "play.png" : "pause.png");
    }

    /// <summary>
    /// The printer's current message; with none, the printer is ready.
    /// </summary>
    private void ShowMessage()
    {
        var title = ValueOf(ConstPICLProperties.DisplayedErrorTitle);
        var details = new PrinterStatusDetailsModel
        {
            MessageTitle = string.IsNullOrEmpty(title) ? (IsActivePrinterConnection ? "Ready".Translate() : null) : title,
            Message = ValueOf(ConstPICLProperties.DisplayedErrorBody),
            RemedyExplanationMessage = ValueOf(ConstPICLProperties.DisplayedErrorRemedy),
            OkButtonActive = ValueOf(ConstPICLProperties.OkButtonActive) == "true",
            CurrentStatus = Enum.TryParse<PrinterStatusDetailsModel.PrinterStatus>(ValueOf(ConstPICLProperties.DisplayedErrorSeverity), true, out var status)
                ? status : PrinterStatusDetailsModel.PrinterStatus.Connected
        };
        if (details.MessageTitle != PrinterStatusDetails.MessageTitle || details.Message != PrinterStatusDetails.Message
            || details.RemedyExplanationMessage != PrinterStatusDetails.RemedyExplanationMessage
            || details.OkButtonActive != PrinterStatusDetails.OkButtonActive || details.CurrentStatus != PrinterStatusDetails.CurrentStatus)
        {
            PrinterStatusDetails = details;
            LogMessage(string.IsNullOrEmpty(title) ? null : details);
        }
    }

    /// <summary>
    /// Logs a message the printer starts showing; the one it stops showing counts as dismissed.
    /// </summary>
    private void LogMessage(PrinterStatusDetailsModel shown)
    {
        lock (_logEntries)
        {
            var last = _logEntries.LastOrDefault();
            var name = shown == null ? null : string.IsNullOrEmpty(shown.Message) ? shown.MessageTitle : $"{shown.MessageTitle}: {shown.Message}";
            if (last != null && !last.Acknowledged && last.DisplayName != name)
            {
                last.Acknowledged = true;
            }
            else if (last != null && last.DisplayName == name && !last.Acknowledged)
            {
                return;
            }
            if (shown != null)
            {
                _logEntries.Add(new PrinterLogDto { DisplayName = name, Severity = shown.CurrentStatus, DateTime = DateTime.Now });
            }
        }
        LogChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The loaded supply: its part number, its size (the printer gives mils, shown in inches) and
    /// how much of it is left.
    /// </summary>
    private void ShowSupply()
    {
        SupplyName = ValueOf(ConstPICLProperties.SubstratePartNumber);
        SupplyDimensions = int.TryParse(ValueOf(ConstPICLProperties.SubstrateWidth), out var width)
            && int.TryParse(ValueOf(ConstPICLProperties.SubstrateHeight), out var height)
            ? $"{width / 1000.0:0.00} in x {height / 1000.0:0.00} in" : null;
        bool known = int.TryParse(ValueOf(ConstPICLProperties.SubstrateRemainingPercent), out var percent);
        SupplyRemaining = known ? percent / 100.0 : 0;
        SupplyRemainingText = known ? $"{percent}%" : null;
        SupplyInValidText = ValueOf(ConstPICLProperties.SubstrateIsInvalid) == "true" ? "Invalid_Supply".Translate() : null;
    }
}
