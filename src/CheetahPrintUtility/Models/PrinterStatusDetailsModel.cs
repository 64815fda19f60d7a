namespace CheetahPrintUtility.Models;

/// <summary>
/// The message the printer shows now: its severity, texts and whether it waits for OK.
/// </summary>
public class PrinterStatusDetailsModel
{
    public enum PrinterStatus
    {
        Connected,
        Warning,
        Error,
        Info,
        Question
    }

    public PrinterStatus CurrentStatus { get; set; }
    public string MessageTitle { get; set; }
    public string Message { get; set; }
    public string RemedyExplanationMessage { get; set; }
    public bool OkButtonActive { get; set; }
}
