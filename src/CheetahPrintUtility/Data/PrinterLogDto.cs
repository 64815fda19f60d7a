using CheetahPrintUtility.Models;

namespace CheetahPrintUtility.Data;

/// <summary>
/// One message the printer showed while connected: when it appeared, its severity, and whether
/// it was dismissed.
/// </summary>
public class PrinterLogDto
{
    public string DisplayName { get; set; }
    public DateTime DateTime { get; set; }
    public PrinterStatusDetailsModel.PrinterStatus Severity { get; set; }
    public bool Acknowledged { get; set; }
}
