// Stand-in for the phone: `dotnet run --project stubs/MauiHost -- [--ble NAME]... [--port N] [--appstore URL]`.
// Reads one command a line from stdin and prints the screen after each.
using CheetahPrintUtility.ViewModels;
using StandIn.MauiHost;
using StandIn.Printer;

var host = Host.Start(Path.Combine(Path.GetTempPath(), $"MauiHost-{Environment.ProcessId}"));
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--ble" when i + 1 < args.Length:
            host.Bluetooth.Add(new StandInPrinter(args[++i]));
            break;
        case "--appstore" when i + 1 < args.Length:
            Preferences.Default.Set(CheetahPrintUtility.AppStore.AppStoreManager.AppStoreUrlKey, args[++i]);
            break;
        case "--port" when i + 1 < args.Length && int.TryParse(args[i + 1], out var port):
            Preferences.Default.Set(PrinterStatusViewModel.PrinterPortKey, port);
            i++;
            break;
        default:
            Console.Error.WriteLine($"unknown option {args[i]}; options: --ble NAME (a printer in Bluetooth range), --port N (the printers' PICL port), --appstore URL (the update service)");
            return 1;
    }
}

Console.WriteLine(TextScreen.Help);
Console.WriteLine(host.Screen.Render());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine(host.Screen.Run(line));
}
return 0;
