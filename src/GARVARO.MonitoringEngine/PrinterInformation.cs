using GARVARO.MonitoringEngine;
using GARVARO.MonitoringEngine.Protocol.BMP;

namespace GARVARO.PrinterServices
{
    /// <summary>
    /// A printer the app can talk to, by the name it was first seen under.
    /// </summary>
    public class PrinterInformation
    {
        public string InitialPrinterName { get; set; }
    }

    /// <summary>
    /// A printer seen over Bluetooth LE: its advertised name and driver, how many centrals are
    /// connected to it, whether a session owns it, when it was last seen, and the session guid
    /// this app claims ownership with.
    /// </summary>
    public class BleGenericPrinterInformation : PrinterInformation
    {
        private DateTime _lastSeen = DateTime.UtcNow;

        public string DebugName { get; set; }
        public string DriverName { get; set; }
        public int ActiveConnections { get; set; }
        public bool Owned { get; set; }
        public Guid SessionOwnershipGuid { get; set; } = Guid.NewGuid();
        public ConnectionContext PiclConnectionContext { get; set; }

        public void Touch() => _lastSeen = DateTime.UtcNow;

        public bool WasNotSeenSince(DateTime time) => _lastSeen < time;

        public byte[] SessionOwnershipGuidAsBytes() => SessionOwnershipGuid.ToByteArray();

        /// <summary>
        /// The guid followed by the printer extension byte (1), which asks the printer to take
        /// this session as its owner; the empty guid that clears ownership goes without it.
        /// </summary>
        public byte[] SessionOwnershipGuidAsBytesWithPrinterExtension() => [.. SessionOwnershipGuidAsBytes(), 1];
    }

    public interface IPrinter
    {
        Task<PrintToPrinterResult> PrintToPrinter(Stream printerDataStream, string documentName, string substratePart, int totalLabelCount, bool waitForResponse = false);
    }

    public class PrintToPrinterResult
    {
        public PrintToPrinterResult(bool success) => Success = success;

        public bool Success { get; }
    }
}
