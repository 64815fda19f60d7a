/*
 * Decides what the firmware page may offer, and runs the update. LoadAsync fetches the update
 * service's entries for the printer's model and keeps the highest version of each kind. The Can
 * properties compare those with the printer's versions, and ShowVersions re-raises them on every
 * version or connection change. An update either downloads the package to the cache folder or
 * takes a picked file. InstallAsync then uploads it, triggers the install and shows the printer's
 * check result in a popup.
 */
using System.Text.Json;
using System.Windows.Input;
using AppStoreServiceDtos;
using CheetahPrintUtility.AppStore;
using CheetahPrintUtility.Contracts;
using CheetahPrintUtility.ExtensionMethods;
using CloudFileProvider.UI.Mobile.Services;
using GARVARO.MonitoringEngine;
using MvvmHelpers.Commands;
using PrintEngine.Logging;

namespace CheetahPrintUtility.ViewModels;

/// <summary>
/// Firmware and label library updates for the connected printer: the newest ones the update
/// service offers for its model, or a package the user picks. Over Bluetooth the page only says
/// that updates go over the network.
/// </summary>
public class FirmwareUpdatePageViewModel : ViewModel
{
    /// <summary>
    /// The printer folders that packages are uploaded into. The firmware folder is also written
    /// into the upgrade header.
    /// </summary>
    private const string UpgradeFolder = "/Store/Upgrade";
    private const string LabelLibraryFolder = "/Store/YB";
    private readonly AppStoreManager _appStore = new();
    private PrinterUpgradeInfoDto _appStoreFirmware, _appStoreLabelLibrary;
    /// <summary>
    /// Counts loads, so only the latest LoadAsync applies its answer.
    /// </summary>
    private int _loads;

    public FirmwareUpdatePageViewModel(PrinterStatusViewModel printerStatusViewModel)
    {
        PrinterStatusViewModel = printerStatusViewModel;
        Title = "Firmware_Update".Translate();
        UpdateFirmwareCommand = Command(() => UpdateFromAppStoreAsync(AppStoreFirmware, true));
        UpdateLabelLibraryCommand = Command(() => UpdateFromAppStoreAsync(AppStoreLabelLibrary, false));
        BrowseFirmwareCommand = Command(() => BrowseAsync(true));
        BrowseLabelLibraryCommand = Command(() => BrowseAsync(false));
        // A version change only re-raises the derived properties. A connection change reloads,
        // without the no-update popup.
        PrinterStatusViewModel.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName is nameof(PrinterStatusViewModel.FirmwareVersion) or nameof(PrinterStatusViewModel.LabelLibraryFileVersion))
            {
                ShowVersions();
            }
            else if (e.PropertyName == nameof(PrinterStatusViewModel.ConnectionType))
            {
                _ = LoadAsync(false);
            }
        };
        // Started without awaiting, since a constructor cannot await. Only this first load may
        // show the popup for no updates.
        _ = LoadAsync(true);
    }

    public PrinterStatusViewModel PrinterStatusViewModel { get; }
    public bool IsBle => PrinterStatusViewModel.ConnectionType == DeviceConnectionType.Bluetooth;
    public string Message1 => "Firmware_Update_Over_Network".Translate();
    public PrinterUpgradeInfoDto AppStoreFirmware { get => _appStoreFirmware; set => SetProperty(ref _appStoreFirmware, value); }
    public PrinterUpgradeInfoDto AppStoreLabelLibrary { get => _appStoreLabelLibrary; set => SetProperty(ref _appStoreLabelLibrary, value); }
    /// <summary>
    /// True only off Bluetooth and when the offered version is newer than the printer's. With no
    /// offer it is false, and the image shows the green check.
    /// </summary>
    public bool CanUpdateFirmware => !IsBle && IsNewer(AppStoreFirmware?.FirmwareVersion, PrinterStatusViewModel.FirmwareVersion);
    public bool CanUpdateLabelLibrary => !IsBle && IsNewer(AppStoreLabelLibrary?.LabelLibraryVersion, PrinterStatusViewModel.LabelLibraryFileVersion);
    public bool CanBrowseFirmware => !IsBle && PrinterStatusViewModel.IsActivePrinterConnection;
    public bool CanBrowseLabelLibrary => CanBrowseFirmware;
    public ImageSource FirmwareImage => ImageSource.FromFile(CanUpdateFirmware ? "warning.png" : "check_green.png");
    public ImageSource LabelLibraryImage => ImageSource.FromFile(CanUpdateLabelLibrary ? "warning.png" : "check_green.png");
    public ICommand UpdateFirmwareCommand { get; }
    public ICommand UpdateLabelLibraryCommand { get; }
    public ICommand BrowseFirmwareCommand { get; }
    public ICommand BrowseLabelLibraryCommand { get; }

    private ICommand Command(Func<Task> execute) => new AsyncCommand(execute, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Update failed"));

    /// <summary>
    /// Compares as versions when both strings parse, so 2.10 beats 2.9. Otherwise it falls back to
    /// ordinal order, where "2.10" sorts before "2.9". A null offer is never newer, while an
    /// unknown current version makes any offer newer, because ordinal comparison puts null first.
    /// </summary>
    private static bool IsNewer(string offered, string current)
        => offered != null && (Version.TryParse(offered, out var offeredVersion) && Version.TryParse(current, out var currentVersion)
            ? offeredVersion > currentVersion : string.CompareOrdinal(offered, current) > 0);

    /// <summary>
    /// An unreadable version ranks as 0.0, the lowest, when MaxBy picks an offer.
    /// </summary>
    private static Version VersionOf(string version) => Version.TryParse(version, out var parsed) ? parsed : new Version();

    private void ShowVersions()
    {
        // Raises every derived property, since none has a backing field that would notify on its
        // own.
        foreach (var property in new[] { nameof(IsBle), nameof(CanUpdateFirmware), nameof(CanUpdateLabelLibrary), nameof(CanBrowseFirmware),
            nameof(CanBrowseLabelLibrary), nameof(FirmwareImage), nameof(LabelLibraryImage) })
        {
            OnPropertyChanged(property);
        }
    }

    /// <summary>
    /// Reads the update service's newest firmware and label library for the printer's model;
    /// when the page opens, says so if it offers neither (or can't be reached).
    /// </summary>
    private async Task LoadAsync(bool tellWhenNone)
    {
        // There is nothing to fetch over Bluetooth or without a connection. The derived properties
        // are still refreshed, so the page shows the disabled state.
        if (IsBle || !PrinterStatusViewModel.IsActivePrinterConnection)
        {
            ShowVersions();
            return;
        }
        int load = ++_loads;
        // A null answer from the service counts as no updates.
        var updates = (await _appStore.GetPrinterInfosFromAppStoreAsync())?.Where(update => update.PrinterModel == PrinterStatusViewModel.PrinterModel).ToList()
            ?? new List<PrinterUpgradeInfoDto>();
        if (load != _loads)
        {
            // A newer load (another printer) is under way; this answer is stale.
            return;
        }
        // Flags are tested separately, so one entry can be both the firmware offer and the label
        // library offer. The highest parsed version wins, for example 1.4 over 1.3.9. With no
        // match, MaxBy yields null.
        AppStoreFirmware = updates.Where(update => update.UpdateType.HasFlag(UpdateType.Firmware)).MaxBy(update => VersionOf(update.FirmwareVersion));
        AppStoreLabelLibrary = updates.Where(update => update.UpdateType.HasFlag(UpdateType.YB)).MaxBy(update => VersionOf(update.LabelLibraryVersion));
        ShowVersions();
        if (tellWhenNone && AppStoreFirmware == null && AppStoreLabelLibrary == null)
        {
            await Common.CustomNavigation.OpenPopupMessage(Title, "No_Update_Available".Translate());
        }
    }

    private async Task UpdateFromAppStoreAsync(PrinterUpgradeInfoDto update, bool firmware)
    {
        await Common.CustomNavigation.ShowLoadingSpinner("Downloading".Translate());
        // The package keeps the file name from the URL's path, so …/fw/pkg.zip becomes pkg.zip in
        // the cache folder. File.Create overwrites any earlier copy.
        var package = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(new Uri(update.FileLocation).LocalPath));
        try
        {
            await using (var download = await _appStore.GetFile(update.FileLocation))
            await using (var file = File.Create(package))
            {
                await download.CopyToAsync(file);
            }
        }
        catch (Exception ex)
        {
            // The popup is started without awaiting and finally hides the spinner. The rethrow
            // then reaches the command's logging handler, so nothing is installed.
            _ = Common.CustomNavigation.OpenPopupMessage(Title, string.Format("Send_Failed".Translate(), ex.Message));
            throw;
        }
        finally
        {
            await Common.CustomNavigation.HideLoadingSpinner();
        }
        await InstallAsync(package, firmware, firmware ? GoogleAnalyticsConstants.FirmwareUpdateNow : GoogleAnalyticsConstants.LabelLibraryUpdateNow);
    }

    private async Task BrowseAsync(bool firmware)
    {
        var file = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = Title });
        if (file != null)
        {
            await InstallAsync(file.FullPath, firmware, firmware ? GoogleAnalyticsConstants.FirmwareUpdateBrowse : GoogleAnalyticsConstants.LabelLibraryBrowse);
        }
    }

    /// <summary>
    /// Sends the package to the printer (progress in the spinner), has the printer install it
    /// (the firmware through the upgrade header and trigger, the label library through the YB
    /// file update) and tells how the printer's check came out.
    /// </summary>
    private async Task InstallAsync(string package, bool firmware, string analyticsAction)
    {
        var service = PrinterStatusViewModel.PiclBmpService;
        var name = Path.GetFileName(package);
        // Size is read once, both for the percentage and for the upgrade header.
        long size = new FileInfo(package).Length;
        var sending = "Sending_To_Printer".Translate();
        await Common.CustomNavigation.ShowLoadingSpinner(sending);
        var sent = await PrinterStatusViewModel.SendFileAsync(package, firmware ? UpgradeFolder : LabelLibraryFolder,
            bytes => Common.GetInstance<SpinnerService>().UpdateText($"{sending} {bytes * 100 / Math.Max(size, 1)}%"));
        string message;
        // Success is the exact string "Successful". Any other answer is shown as the failure
        // reason.
        if (sent != "Successful")
        {
            message = string.Format("Send_Failed".Translate(), sent);
        }
        else
        {
            if (firmware)
            {
                // The header names the uploaded file, its folder and its size before the trigger.
                // The YB path sends no header.
                await service.SetUpgradeHeaderJson(JsonSerializer.Serialize(new { FileName = name, Location = UpgradeFolder, Size = size }));
                await service.SetTriggerFirmwareUpgrade();
            }
            else
            {
                await service.UpdateYBFileUpdate();
            }
            // Anything other than the three listed results counts as a started update. The memory
            // and compatibility results log their own events, and the rest log the caller's
            // action.
            message = await service.GetUpgradeProcessCheck() switch
            {
                PiclBmpService.ProcessCheckValue.NotEnoughMemory => Report(GoogleAnalyticsConstants.FirmwareNotEnoughMemory, "Firmware_Not_Enough_Memory"),
                PiclBmpService.ProcessCheckValue.UpgradeNotCompatible => Report(GoogleAnalyticsConstants.FirmwareUpdateToOldVersion, "Firmware_Not_Compatible"),
                PiclBmpService.ProcessCheckValue.Error => Report(analyticsAction, "Firmware_No_Package"),
                _ => Report(analyticsAction, "Firmware_Update_Started")
            };
        }
        await Common.CustomNavigation.HideLoadingSpinner();
        await Common.CustomNavigation.OpenPopupMessage(Title, message);
    }

    /// <summary>
    /// Logs the event with the untranslated key as its detail, and returns the translated text for
    /// the popup.
    /// </summary>
    private static string Report(string analyticsEvent, string messageKey)
    {
        Common.GetInstance<IAnalyticsService>()?.LogEvent(analyticsEvent, messageKey);
        return messageKey.Translate();
    }
}
