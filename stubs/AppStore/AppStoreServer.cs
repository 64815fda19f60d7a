// Stand-in for the update service (the app store): serves printerinfo, the updates found in a
// folder, as DataContract XML, and the update files themselves, on the loopback address.
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using AppStoreServiceDtos;
using StandIn.Printer;

namespace StandIn.AppStore;

public sealed class AppStoreServer : IDisposable
{
    private readonly string _folder;
    private readonly HttpListener _listener = new();

    /// <summary>
    /// Serves the update packages in the folder at http://127.0.0.1:port/ (0 picks a free port).
    /// </summary>
    public AppStoreServer(string folder, int port)
    {
        _folder = folder;
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseAddress = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseAddress);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string BaseAddress { get; }

    public TextWriter Log { get; set; } = Console.Out;

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
            {
                return;
            }
            var path = context.Request.Url.AbsolutePath;
            Log?.WriteLine($"app store: {context.Request.HttpMethod} {context.Request.Url.PathAndQuery}");
            if (path == "/printerinfo")
            {
                context.Response.ContentType = "application/xml";
                new DataContractSerializer(typeof(IEnumerable<PrinterUpgradeInfoDto>)).WriteObject(context.Response.OutputStream, Updates());
            }
            else if (path.StartsWith("/files/") && File.Exists(Path.Combine(_folder, Path.GetFileName(path))))
            {
                await context.Response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(Path.Combine(_folder, Path.GetFileName(path))));
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    /// <summary>
    /// One entry for each package in the folder, read from the package's own header.
    /// </summary>
    private List<PrinterUpgradeInfoDto> Updates()
    {
        return Directory.GetFiles(_folder).Select(file =>
        {
            var content = File.ReadAllBytes(file);
            var package = UpgradePackage.Read(content);
            return new PrinterUpgradeInfoDto
            {
                PrinterModel = package.Model,
                UpdateType = package.IsFirmware ? UpdateType.Firmware : UpdateType.YB,
                FirmwareVersion = package.IsFirmware ? package.Version : null,
                LabelLibraryVersion = package.IsFirmware ? null : package.Version,
                FileLocation = $"{BaseAddress}files/{Path.GetFileName(file)}",
                FileSize = content.Length,
                Hash = Convert.ToHexString(SHA256.HashData(content))
            };
        }).ToList();
    }

    public void Dispose() => _listener.Close();
}
