// Stand-in printer (a device): what someone at the printer does, typed on its console.
using System.Reflection;
using GARVARO.MonitoringEngine.Protocol.PICL;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace StandIn.Printer;

public static class PrinterConsole
{
    public const string Help = "printer commands: set PROPERTY VALUE (a ConstPICLProperties name) | message SEVERITY TITLE|BODY|REMEDY";

    public static string Run(StandInPrinter printer, string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 3 && words[0] == "set"
            && typeof(ConstPICLProperties).GetField(words[1], BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is PICLProperty property)
        {
            printer.Set(property, words[2]);
            return $"{words[1]} = {printer.Get(property)}";
        }
        if (words.Length == 3 && words[0] == "message")
        {
            var texts = words[2].Split('|');
            printer.ShowMessage(words[1], texts[0], texts.ElementAtOrDefault(1) ?? "", texts.ElementAtOrDefault(2) ?? "", true);
            return "message shown";
        }
        return Help;
    }
}
