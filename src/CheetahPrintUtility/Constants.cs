/*
 * Gives the "Add_Wifi" text, translated afresh on every read.
 */
using CheetahPrintUtility.ExtensionMethods;

namespace CheetahPrintUtility;

public static class Constants
{
    public static string AddWifi => "Add_Wifi".Translate();
}
