/*
 * Sends a picked file's bytes to the connected printer as a print job. It runs only once a page
 * has registered and the connection is Wi-Fi. A spinner covers the send, and a popup reports a
 * failure.
 */
using System.Windows.Input;
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.ExtensionMethods;
using GARVARO.MonitoringEngine;
using GARVARO.PrinterServices;
using MvvmHelpers.Commands;
using PrintEngine.Logging;

namespace CheetahPrintUtility.ViewModels;

/// <summary>
/// Prints a ZPL file the user picks, as print data over the printer's Wi-Fi session, from the
/// page registered for it.
/// </summary>
public class PrintZPLViewModel
{
    private readonly PrinterStatusViewModel _printer;
    private BaseContentPage _page;

    public PrintZPLViewModel(PrinterStatusViewModel printer)
    {
        _printer = printer;
        PrintZplCommand = new AsyncCommand(PrintZplAsync, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Could not print the ZPL file"));
    }

    public ICommand PrintZplCommand { get; }

    /// <summary>
    /// True where the file can go: a printer reached over Wi-Fi.
    /// </summary>
    public bool CanPrintZplFile => _printer.ConnectionType == DeviceConnectionType.Wifi;

    public void RegisterOnPrintZpl(BaseContentPage page) => _page = page;

    private async Task PrintZplAsync()
    {
        // Does nothing until a page has registered, or when the printer is not on Wi-Fi.
        if (_page == null || !CanPrintZplFile)
        {
            return;
        }
        var file = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = "Print_ZPL_File".Translate() });
        if (file == null)
        {
            return;
        }
        await Common.CustomNavigation.ShowLoadingSpinner(file.FileName);
        PrintToPrinterResult result = null;
        try
        {
            await using (var data = File.OpenRead(file.FullPath))
            {
                // The printer is built from the shared view model's printer name, and the open
                // file stream is passed as the print data.
                result = await new PiclBmpBasePrinter(new PrinterInformation { InitialPrinterName = _printer.PrinterName }).PrintToPrinter(data, null, null, 1);
            }
        }
        finally
        {
            await Common.CustomNavigation.HideLoadingSpinner();
            // This is in finally, so the failure popup also appears when opening or sending
            // throws. The exception still reaches the command's logging handler afterwards.
            if (result?.Success != true)
            {
                await Common.CustomNavigation.OpenPopupMessage("Print_ZPL_File".Translate(), "Print_Failed".Translate());
            }
        }
    }
}
