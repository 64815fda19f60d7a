// Stand-in printer (a device): `dotnet run --project stubs/Printer -- [--port N] [--name NAME]`.
using GARVARO.MonitoringEngine.Protocol.PICL;
using StandIn.Printer;

int port = Constants.CommunicationPort;
string name = "LP-400 Lab";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[i + 1]); break;
        case "--name": name = args[i + 1]; break;
        default: Console.Error.WriteLine($"unknown option {args[i]}"); return 1;
    }
}

var printer = new StandInPrinter(name);
using var server = new TcpPrinterServer(printer, port);
Console.WriteLine($"Stand-in printer {name} listening on 127.0.0.1:{server.Port}. Ctrl+C stops it.");
Console.WriteLine(PrinterConsole.Help);
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.TrySetResult(); };
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine(PrinterConsole.Run(printer, line));
}
await stop.Task;
return 0;
