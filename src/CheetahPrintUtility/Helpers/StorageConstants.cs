namespace CheetahPrintUtility.Helpers;

/// <summary>
/// Preferences keys and message names the pages share.
/// </summary>
public static class StorageConstants
{
    public const string FilterSelectedIndex = "FilterSelectedIndex";
    public const string CheckLatestPrinterStatus = "CheckLatestPrinterStatus";
}
