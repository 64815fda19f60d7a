using System.Collections.ObjectModel;
using System.Windows.Input;
using CheetahPrintUtility.Contracts;
using CheetahPrintUtility.ExtensionMethods;
using MvvmHelpers.Commands;
using PrintEngine.Logging;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.ViewModels;

/// <summary>
/// One file being sent to the printer; IsDone once the printer has it.
/// </summary>
public class ImportFileViewModel : ViewModel
{
    private bool _isDone;

    public string Name { get; set; }
    public bool IsDone { get => _isDone; set => SetProperty(ref _isDone, value); }
}

/// <summary>
/// Sends certificate, graphics and font files the user picks to the printer's folder for each
/// kind; the page shows the kinds it was opened for.
/// </summary>
public class ImportFilesPageModel : ViewModel
{
    private readonly PrinterStatusViewModel _printer;

    public ImportFilesPageModel(PrinterStatusViewModel printer)
    {
        _printer = printer;
        Title = "Import_Files".Translate();
        BrowseCertificateCommand = Command(() => ImportAsync(CertificateFiles, _printer.ValueOf(ConstPICLProperties.CertificateStore) ?? "/Store/Certificates",
            GoogleAnalyticsConstants.CertificateUploaded));
        BrowseGraphicsCommand = Command(() => ImportAsync(GraphicsFiles, "/Store/Graphics", GoogleAnalyticsConstants.FileUploaded));
        BrowseFontsCommand = Command(() => ImportAsync(FontFiles, "/Store/Fonts", GoogleAnalyticsConstants.FontUploaded));
        ContinueCommand = Command(Common.CustomNavigation.PopAsync);
    }

    public bool ShowCertificateFiles { get; set; }
    public bool ShowGraphicFiles { get; set; }
    public bool ShowFontFiles { get; set; }
    public ObservableCollection<ImportFileViewModel> CertificateFiles { get; } = new();
    public ObservableCollection<ImportFileViewModel> GraphicsFiles { get; } = new();
    public ObservableCollection<ImportFileViewModel> FontFiles { get; } = new();
    public ICommand BrowseCertificateCommand { get; }
    public ICommand BrowseGraphicsCommand { get; }
    public ICommand BrowseFontsCommand { get; }
    public ICommand ContinueCommand { get; }

    private ICommand Command(Func<Task> execute) => new AsyncCommand(execute, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Import failed"));

    /// <summary>
    /// Picks a file, lists it, sends it to the folder and checks it off once the printer lists
    /// it there.
    /// </summary>
    private async Task ImportAsync(ObservableCollection<ImportFileViewModel> files, string folder, string analyticsEvent)
    {
        var picked = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = Title });
        if (picked == null)
        {
            return;
        }
        var file = new ImportFileViewModel { Name = picked.FileName };
        await MainThread.InvokeOnMainThreadAsync(() => files.Add(file));
        await Common.CustomNavigation.ShowLoadingSpinner(file.Name);
        try
        {
            if (await _printer.SendFileAsync(picked.FullPath, folder, null) == "Successful")
            {
                var stored = await _printer.PiclBmpService.GetDirectory(folder) ?? new List<string>();
                file.IsDone = stored.Contains($"{folder.TrimEnd('/')}/{file.Name}");
                Common.GetInstance<IAnalyticsService>()?.LogEvent(analyticsEvent, file.Name);
            }
        }
        finally
        {
            await Common.CustomNavigation.HideLoadingSpinner();
        }
    }
}
