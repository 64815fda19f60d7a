// Stand-in printer (a device): one connection from the app, over TCP or Bluetooth.
using System.Threading.Channels;
using GARVARO.MonitoringEngine;

namespace StandIn.Printer;

/// <summary>
/// One app connection. It cuts the bytes the app sends into packets (and the raw file bytes
/// that follow a file-transfer packet) for the printer, and sends the printer's answers in order
/// from its own task, so the printer never waits on the app.
/// </summary>
public abstract class PrinterLink
{
    private readonly List<byte> _received = new();
    private readonly Channel<byte[]> _outgoing = Channel.CreateUnbounded<byte[]>();
    private JSONPICLObject _transfer;
    private long _transferSize;
    private readonly MemoryStream _transferData = new();

    protected PrinterLink(StandInPrinter printer)
    {
        Printer = printer;
        _ = Task.Run(SendLoopAsync);
    }

    public StandInPrinter Printer { get; }

    /// <summary>
    /// The keys (component/group/property, or component/group/ for a whole group) the app
    /// subscribed to.
    /// </summary>
    public HashSet<string> Subscriptions { get; } = new();

    /// <summary>
    /// The app session that owns the printer through this link, if any (Bluetooth).
    /// </summary>
    public Guid? SessionId { get; set; }

    /// <summary>
    /// True where the boot properties go as a compressed frame (Bluetooth).
    /// </summary>
    public virtual bool CompressBootProperties => false;

    public void Send(byte[] bytes) => _outgoing.Writer.TryWrite(bytes);

    /// <summary>
    /// The packet as a compressed frame: 0x8F 0x99, the LZ4 block length + 4, the body length,
    /// then the LZ4 block of the body (the packet without its header).
    /// </summary>
    public static byte[] Compress(byte[] packet)
    {
        var block = LZ4ps.LZ4Codec.Encode32(packet, JSONPICLObject.HeaderLength, packet.Length - JSONPICLObject.HeaderLength);
        var frame = new byte[block.Length + 10];
        frame[0] = 0x8F;
        frame[1] = 0x99;
        BitConverter.TryWriteBytes(frame.AsSpan(2), block.Length + 4);
        BitConverter.TryWriteBytes(frame.AsSpan(6), packet.Length - JSONPICLObject.HeaderLength);
        block.CopyTo(frame, 10);
        return frame;
    }

    public void Close() => _outgoing.Writer.TryComplete();

    protected abstract Task WriteAsync(byte[] bytes);

    private async Task SendLoopAsync()
    {
        await foreach (var bytes in _outgoing.Reader.ReadAllAsync())
        {
            try
            {
                await WriteAsync(bytes);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Takes the next bytes from the app and hands every packet they complete to the printer.
    /// </summary>
    public void Accept(ReadOnlySpan<byte> data)
    {
        lock (_received)
        {
            _received.AddRange(data.ToArray());
            while (TakeNext())
            {
            }
        }
    }

    private bool TakeNext()
    {
        if (_transfer != null)
        {
            int count = (int)Math.Min(_transferSize - _transferData.Length, _received.Count);
            _transferData.Write(_received.GetRange(0, count).ToArray());
            _received.RemoveRange(0, count);
            if (_transferData.Length < _transferSize)
            {
                return false;
            }
            var transfer = _transfer;
            _transfer = null;
            Printer.ReceiveTransfer(this, transfer, _transferData.ToArray());
            _transferData.SetLength(0);
            return true;
        }

        var packet = TakePacket();
        if (packet == null)
        {
            return false;
        }
        var message = JSONPICLObject.DeserializeFromJson(packet, JSONPICLObject.HasPacketHeader(packet));
        if (message == null)
        {
            Printer.Write($"<- unreadable packet of {packet.Length} bytes");
            return true;
        }
        long? size = message.Download?.Size ?? message.PrintData?.Size;
        if (size != null && packet.Length >= 16 && packet.AsSpan(0, 16).SequenceEqual(PacketIdentiferGUID.JSONFileTransferGUID))
        {
            _transfer = message;
            _transferSize = size.Value;
            return true;
        }
        Printer.Receive(this, message);
        return true;
    }

    /// <summary>
    /// The next whole packet: a plain one with its header, or the body of a compressed frame.
    /// </summary>
    private byte[] TakePacket()
    {
        if (_received.Count >= 10 && _received[0] == 0x8F && _received[1] == 0x99)
        {
            var frame = TakeBytes(6 + BitConverter.ToInt32(_received.GetRange(2, 4).ToArray()));
            if (frame == null)
            {
                return null;
            }
            var body = new byte[BitConverter.ToInt32(frame, 6)];
            LZ4ps.LZ4Codec.Decode32(frame, 10, frame.Length - 10, body, 0, body.Length, true);
            return body;
        }
        if (_received.Count < JSONPICLObject.HeaderLength)
        {
            return null;
        }
        return TakeBytes(JSONPICLObject.HeaderLength + BitConverter.ToInt32(_received.GetRange(16, 4).ToArray()));
    }

    private byte[] TakeBytes(int length)
    {
        if (_received.Count < length)
        {
            return null;
        }
        var bytes = _received.GetRange(0, length).ToArray();
        _received.RemoveRange(0, length);
        return bytes;
    }
}
