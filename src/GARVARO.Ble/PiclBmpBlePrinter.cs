/*
 * Exposes a BLE printer through IApolloPrinterToolkit. Each transfer is handed to
 * BleMonitoringEngine, and the printer then waits until that operation finishes. PrintToPrinter
 * always throws, so printing must go through the toolkit methods instead.
 */
using GARVARO.MonitoringEngine;
using GARVARO.PrinterServices;

namespace GARVARO.Ble;

public class PiclBmpBlePrinter(PrinterInformation printerInformation) : PiclBmpBasePrinter(printerInformation), IPrinter, IApolloPrinterToolkit
{
    public string Name { get; set; }
    /// <summary>
    /// Both transfer methods read this property, so replacing it changes which printer later
    /// requests target.
    /// </summary>
    public PrinterInformation PrinterInfo { get; set; } = printerInformation;
    public override async Task<PrintToPrinterResult> PrintToPrinter(Stream printerDataStream, string documentName, string substratePart, int totalLabelCount, bool waitForResponse = false)
    {
        throw new NotImplementedException("use the IApolloPrinterToolkit");
    }

    /// <summary>
    /// Invokes the factory, then awaits the operation's Completed task only if the request was
    /// accepted, so a rejected operation returns at once with its request result. A cancelled wait
    /// ends quietly, which means callers get the operation back either way and must check its state
    /// themselves.
    /// </summary>
    public async Task<T> RunRequest<T>(Func<T> request) where T: ApolloOperation
    {
        var requestResult = request.Invoke();
        if (requestResult.WasAccepted)
        {
            try
            {
                await requestResult.Completed.Task;
            }
            catch (TaskCanceledException)
            {
                
            }
        }

        return requestResult;
    }

    public async Task<PrivatePiclRequestOperation> UploadAnalyticsFile(string filePath,string analyticsFileName, bool lockLz4)
    {
        return await RunRequest(() => BleMonitoringEngine.UploadAnalyticsFile(filePath,PrinterInfo, analyticsFileName, lockLz4));
    }

    public async Task<DownloadPiclRequestOperation> DownloadFile(string fileName, string location, long fileSize, string hash, string localFileName, Action<int> progressAction)
    {
        return await RunRequest(() => BleMonitoringEngine.DownloadFile(PrinterInfo,  fileName,  location,  fileSize,  hash,  localFileName,  progressAction));
    }
}
