using System.Net;
using System.Net.Sockets;

namespace PE.PrinterServices
{
    /// <summary>
    /// The printer models this app knows. A printer's name contains its driver name.
    /// </summary>
    public class PrinterData
    {
        public string DriverName { get; set; }
        public bool IsBle { get; set; }

        public static List<PrinterData> PrinterDataList { get; } = new List<PrinterData>
        {
            new PrinterData { DriverName = "LP-200", IsBle = true },
            new PrinterData { DriverName = "LP-400", IsBle = true },
            new PrinterData { DriverName = "LP-600", IsBle = false }
        };
    }

    public static class PrinterConnection
    {
        /// <summary>
        /// True for a dotted IPv4 address with four parts, such as 192.168.1.20.
        /// </summary>
        public static bool IsValidIp(string ip)
        {
            return ip != null && ip.Split('.').Length == 4
                && IPAddress.TryParse(ip, out var address) && address.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
