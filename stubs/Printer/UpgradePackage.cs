// Stand-in printer (a device): the update packages it installs. A package starts with lines
// "Model=LP-400", "Type=Firmware" (or "LabelLibrary") and "Version=1.5.0"; the rest is its payload.
using System.Text;

namespace StandIn.Printer;

public record UpgradePackage(string Model, bool IsFirmware, string Version)
{
    public static UpgradePackage Read(byte[] content)
    {
        var fields = Encoding.UTF8.GetString(content).Split('\n').Select(line => line.Trim().Split('=', 2))
            .Where(pair => pair.Length == 2).GroupBy(pair => pair[0]).ToDictionary(group => group.Key, group => group.First()[1]);
        return new UpgradePackage(fields.GetValueOrDefault("Model"), fields.GetValueOrDefault("Type") == "Firmware", fields.GetValueOrDefault("Version"));
    }
}
