/*
 * Printer file transfers whose tasks yield the operation object: uploading an analytics file, and
 * downloading a named file while reporting progress.
 */
namespace GARVARO.Ble;

public interface IApolloPrinterToolkit
{
    Task<PrivatePiclRequestOperation> UploadAnalyticsFile(string filePath, string analyticsFileName, bool lockLz4);
    Task<DownloadPiclRequestOperation> DownloadFile(string fileName, string location, long fileSize, string hash, string localFileName, Action<int> progressAction);
}
