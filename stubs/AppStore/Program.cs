// Stand-in update service: `dotnet run --project stubs/AppStore -- --folder DIR [--port N]`.
using StandIn.AppStore;

string folder = null;
int port = 8085;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--folder": folder = args[i + 1]; break;
        case "--port": port = int.Parse(args[i + 1]); break;
    }
}
if (folder == null || !Directory.Exists(folder))
{
    Console.Error.WriteLine("usage: --folder DIR (the update packages) [--port N]");
    return 1;
}
using var server = new AppStoreServer(folder, port);
Console.WriteLine($"Stand-in app store serving {folder} at {server.BaseAddress}. Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
return 0;
