// Stand-in printer (a device): its Wi-Fi side, PICL over TCP on the loopback address.
using System.Net;
using System.Net.Sockets;

namespace StandIn.Printer;

/// <summary>
/// Accepts TCP clients on the loopback address, each served on its own task: it attaches a link to
/// the printer, feeds every received chunk to it until the client closes or errors, then detaches
/// and disposes.
/// </summary>
public sealed class TcpPrinterServer : IDisposable
{
    private readonly TcpListener _listener;

    /// <summary>
    /// Listens on 127.0.0.1 at the port (0 picks a free one).
    /// </summary>
    public TcpPrinterServer(StandInPrinter printer, int port)
    {
        Printer = printer;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = Task.Run(AcceptLoopAsync);
    }

    public StandInPrinter Printer { get; }
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    private async Task AcceptLoopAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                return;
            }
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        var link = new TcpLink(Printer, client.GetStream());
        Printer.Attach(link);
        Printer.Write("app connected over TCP");
        var buffer = new byte[64 * 1024];
        try
        {
            int read;
            while ((read = await client.GetStream().ReadAsync(buffer)) > 0)
            {
                link.Accept(buffer.AsSpan(0, read));
            }
        }
        catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
        {
        }
        Printer.Detach(link);
        client.Dispose();
        Printer.Write("app disconnected");
    }

    public void Dispose() => _listener.Stop();

    private sealed class TcpLink(StandInPrinter printer, NetworkStream stream) : PrinterLink(printer)
    {
        protected override Task WriteAsync(byte[] bytes) => stream.WriteAsync(bytes).AsTask();
    }
}
