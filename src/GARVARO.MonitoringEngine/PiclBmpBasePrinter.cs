using GARVARO.PrinterServices;
using PrintEngine.Common.Framework;

namespace GARVARO.MonitoringEngine
{
    /// <summary>
    /// Prints through the app's PiclBmpService session with the printer.
    /// </summary>
    public class PiclBmpBasePrinter : IPrinter
    {
        public PiclBmpBasePrinter(PrinterInformation printerInformation)
        {
            PrinterInformation = printerInformation;
        }

        public PrinterInformation PrinterInformation { get; }

        public virtual async Task<PrintToPrinterResult> PrintToPrinter(Stream printerDataStream, string documentName, string substratePart, int totalLabelCount, bool waitForResponse = false)
        {
            var piclBmpService = (PiclBmpService)DI.Container.GetInstance(typeof(PiclBmpService));
            using var data = new MemoryStream();
            await printerDataStream.CopyToAsync(data);
            return new PrintToPrinterResult(piclBmpService?.SendPrintData(data.ToArray(), documentName, substratePart, totalLabelCount, waitForResponse) == true);
        }
    }
}
