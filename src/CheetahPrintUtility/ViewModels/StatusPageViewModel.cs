/*
 * Feeds the status page from the shared printer view model. Each log change rebuilds the shown
 * PrinterLog from LogEntries through the filter and the date range. Each connection change
 * rebuilds the active printer record and messages the page. Commands dismiss the printer's message
 * and mail the shown log.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CheetahPrintUtility.Contracts;
using CheetahPrintUtility.Data;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.Models;
using CheetahPrintUtility.PlatformDependencies;
using MvvmHelpers.Commands;
using PrintEngine.Logging;

namespace CheetahPrintUtility.ViewModels;

/// <summary>
/// The printer a page talks to, as the status page knows it.
/// </summary>
public class ActivePrinterInfo
{
    public string model { get; set; }
    public string printerIp { get; set; }
    /// <summary>
    /// True for a Bluetooth connection, as set in ShowActivePrinter.
    /// </summary>
    public bool directConnect { get; set; }
    public bool leaveConnectionOpen { get; set; }
}

/// <summary>
/// The status page: the printer's message and supply, and its log filtered by the picker
/// (All, Unacknowledged, Override, Errors, Informational, Warnings) and by an optional date range.
/// </summary>
public class StatusPageViewModel : ViewModel
{
    private int _filterIndex, _mediaIndex, _dateRangeIndex;
    /// <summary>
    /// The start lies after the end, which GetData treats as no date filter, so the log starts out
    /// unfiltered by date.
    /// </summary>
    private DateTime _selectedDateStart = DateTime.MaxValue, _selectedDateEnd = DateTime.MinValue;
    /// <summary>
    /// The date pickers span from a year before today to tomorrow, computed once when the view
    /// model is built.
    /// </summary>
    private DateTime _minDateTime = DateTime.Now.AddYears(-1).Date, _maxDateTime = DateTime.Now.Date.AddDays(1);

    public StatusPageViewModel(PrinterStatusViewModel printerStatusViewModel)
    {
        PrinterStatusViewModel = printerStatusViewModel;
        Title = "Printer_Status".Translate();
        DismissMessageCommand = new AsyncCommand(PrinterStatusViewModel.DismissMessageAsync, onException: LogError);
        ExportLogsCommand = new AsyncCommand(ExportLogsAsync, onException: LogError);
        // The picker index selects the GetData filter: 0 all, 1 unacknowledged, 2 acknowledged, 3
        // errors, 4 info, 5 warnings.
        FilterSelectedIndexChangedCommand = new Microsoft.Maui.Controls.Command<int>(index => FilterIndex = index);
        ShowActivePrinter();
        PrinterStatusViewModel.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == nameof(PrinterStatusViewModel.ConnectionType))
            {
                ShowActivePrinter();
            }
        };
        // Any change to the printer's log refilters from scratch.
        PrinterStatusViewModel.LogChanged += (sender, e) => GetData();
    }

    public PrinterStatusViewModel PrinterStatusViewModel { get; }
    public ActivePrinterInfo ActivePrinter { get; private set; }
    public IList<string> FilterList { get; } = new ObservableCollection<string>();
    public ObservableCollection<PrinterLogDto> PrinterLog => PrinterStatusViewModel.PrinterLog;
    public ICommand FilterSelectedIndexChangedCommand { get; }
    public ICommand DismissMessageCommand { get; }
    public ICommand ExportLogsCommand { get; }

    public int FilterIndex { get => _filterIndex; set => SetProperty(ref _filterIndex, value); }
    public int MediaIndex { get => _mediaIndex; set => SetProperty(ref _mediaIndex, value); }
    public int DateRangeIndex { get => _dateRangeIndex; set => SetProperty(ref _dateRangeIndex, value); }
    /// <summary>
    /// Changing either date refilters at once. Setting the start after the end turns the date
    /// filter off.
    /// </summary>
    public DateTime SelectedDateStart { get => _selectedDateStart; set => SetProperty(ref _selectedDateStart, value, onChanged: () => _ = GetData()); }
    public DateTime SelectedDateEnd { get => _selectedDateEnd; set => SetProperty(ref _selectedDateEnd, value, onChanged: () => _ = GetData()); }
    public DateTime SelectedDateStartChanged { get; set; }
    public DateTime SelectedDateEndChanged { get; set; }
    public DateTime MinDateTime { get => _minDateTime; set => SetProperty(ref _minDateTime, value); }
    public DateTime MaxDateTime { get => _maxDateTime; set => SetProperty(ref _maxDateTime, value); }

    private void LogError(Exception ex) => ProxyLogger.Instance.Error(GetType(), ex, "Status page command failed");

    /// <summary>
    /// Tells the page the printer changed, so it shows or hides the log for it.
    /// </summary>
    private void ShowActivePrinter()
    {
        var printer = PrinterStatusViewModel;
        // No connection type means no printer, so ActivePrinter becomes null.
        ActivePrinter = printer.ConnectionType == null ? null : new ActivePrinterInfo
        {
            model = printer.PrinterModel,
            printerIp = printer.PrinterIp,
            directConnect = printer.ConnectionType == DeviceConnectionType.Bluetooth
        };
        // Posted to the main thread for the page that listens for this message.
        MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "OkButtonEnabled"));
    }

    /// <summary>
    /// Marks every logged message as dismissed.
    /// </summary>
    public Task AcknowledgeLogs()
    {
        // Sets the flag on every entry, whatever the current filter shows.
        foreach (var entry in PrinterStatusViewModel.LogEntries)
        {
            entry.Acknowledged = true;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows the logged messages the filter and the date range (whole days, when start is not
    /// after end) let through, newest first.
    /// </summary>
    public async Task GetData()
    {
        // LoadingLogs is set around the work. The filtering itself runs on the calling thread.
        PrinterStatusViewModel.LoadingLogs = true;
        // Dates compare by whole day. With a start at 10:00 on day 3 and an end at 08:00 on day 5,
        // every entry from day 3 through day 5 passes, whatever its time.
        var entries = PrinterStatusViewModel.LogEntries.Where(entry => FilterIndex switch
        {
            1 => !entry.Acknowledged,
            2 => entry.Acknowledged,
            3 => entry.Severity == PrinterStatusDetailsModel.PrinterStatus.Error,
            4 => entry.Severity == PrinterStatusDetailsModel.PrinterStatus.Info,
            5 => entry.Severity == PrinterStatusDetailsModel.PrinterStatus.Warning,
            _ => true
        }).Where(entry => SelectedDateStart > SelectedDateEnd || (entry.DateTime.Date >= SelectedDateStart.Date && entry.DateTime.Date <= SelectedDateEnd.Date))
            .OrderByDescending(entry => entry.DateTime).ToList();
        // The filtered list is built first, so only the Clear and the Adds to the bound collection
        // run on the main thread.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            PrinterLog.Clear();
            foreach (var entry in entries)
            {
                PrinterLog.Add(entry);
            }
        });
        PrinterStatusViewModel.LoadingLogs = false;
    }

    /// <summary>
    /// Hands the shown log, with the app's own log, to the mail app.
    /// </summary>
    private async Task ExportLogsAsync()
    {
        var mail = Common.GetInstance<IExternalApplicationUtil>();
        // Returns without a message when the mail utility is missing or reports that it cannot
        // send.
        if (mail == null || !mail.CanSendEmail())
        {
            return;
        }
        var printer = PrinterStatusViewModel;
        // The first line is the model, name and serial. Then comes one line per shown entry, with
        // time, severity and name, in the current filter and order.
        var body = $"{printer.PrinterModel} {printer.PrinterName} ({printer.PrinterSerialNumber})" + Environment.NewLine
            + string.Join(Environment.NewLine, PrinterLog.Select(entry => $"{entry.DateTime:yyyy-MM-dd HH:mm:ss}  {entry.Severity}  {entry.DisplayName}"));
        await mail.StartEmail(body, "Error_Logs".Translate(), true);
        // The event is logged only after the mail app has been handed the body.
        Common.GetInstance<IAnalyticsService>()?.LogEvent(GoogleAnalyticsConstants.LogsExported);
    }
}
