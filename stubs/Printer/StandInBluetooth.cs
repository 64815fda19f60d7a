// Stand-in for the phone's Bluetooth LE layer (the platform part GARVARO.Ble leaves abstract): the
// stand-in printers "in range" are the devices it sees, and its connections carry the app's
// writes to them and their notifications back. There is no radio.
using GARVARO.Ble;
using GARVARO.MonitoringEngine;
using GARVARO.MonitoringEngine.Protocol.BMP;
using GARVARO.PrinterServices;
using PE.PrinterServices;

namespace StandIn.Printer;

public class StandInBluetooth : IBleDiscoveryProvider, IBleConnectionFactory
{
    private readonly List<StandInPrinter> _inRange = new();

    /// <summary>
    /// How long one scan runs before it reports back, at most timeToScan.
    /// </summary>
    public TimeSpan ScanWindow { get; set; } = TimeSpan.FromSeconds(2);

    /// <summary>
    /// How often a printer in range advertises itself.
    /// </summary>
    public TimeSpan AdvertisingInterval { get; set; } = TimeSpan.FromMilliseconds(500);

    public uint Mtu { get; set; } = 185;

    /// <summary>
    /// The connections made so far, newest last.
    /// </summary>
    public List<StandInBleConnection> Connections { get; } = new();

    public void Add(StandInPrinter printer)
    {
        lock (_inRange) _inRange.Add(printer);
    }

    public void Remove(StandInPrinter printer)
    {
        lock (_inRange) _inRange.Remove(printer);
    }

    public StandInPrinter Find(string name)
    {
        lock (_inRange) return _inRange.FirstOrDefault(printer => printer.Name == name);
    }

    /// <summary>
    /// Reports the printers in range at each advertising interval until the scan window ends or
    /// the scan is stopped; false once stopped.
    /// </summary>
    public bool ScanForBleDevices(IDiscoveredBleDevices bleDeviceDiscoveredInterface, TaskCompletionSource<bool> stopped, int timeToScan)
    {
        var end = DateTime.UtcNow + TimeSpan.FromMilliseconds(Math.Min(timeToScan, ScanWindow.TotalMilliseconds));
        while (!stopped.Task.IsCompleted && DateTime.UtcNow < end)
        {
            List<StandInPrinter> printers;
            lock (_inRange) printers = _inRange.ToList();
            if (printers.Count > 0)
            {
                bleDeviceDiscoveredInterface.HandleDiscoveredBleDevices(
                    printers.Select(printer => (BleDevice)new Advertisement(printer.Name)).ToArray(),
                    printers.Select(Advertised).ToArray());
            }
            stopped.Task.Wait(AdvertisingInterval);
        }
        return !stopped.Task.IsCompleted;
    }

    private static BleGenericPrinterInformation Advertised(StandInPrinter printer) => new()
    {
        InitialPrinterName = printer.Name,
        DebugName = printer.Name,
        DriverName = PrinterData.PrinterDataList.FirstOrDefault(data => printer.Name.Contains(data.DriverName))?.DriverName,
        ActiveConnections = printer.BluetoothConnections,
        Owned = printer.Owner != null,
        PiclConnectionContext = new ConnectionContext(printer.Name, 0)
    };

    public BleDeviceConnectionBase CreateConnection(PrinterInformation printerInformation, PiclBmpService piclBmpService)
    {
        var connection = new StandInBleConnection(this, printerInformation, piclBmpService);
        lock (Connections) Connections.Add(connection);
        return connection;
    }

    private sealed class Advertisement(string name) : BleDevice(name);
}

/// <summary>
/// One connection to a stand-in printer over the phone's Bluetooth.
/// </summary>
public class StandInBleConnection(StandInBluetooth radio, PrinterInformation printerInformation, PiclBmpService piclBmpService)
    : BleDeviceConnectionBase(printerInformation, piclBmpService)
{
    private StandInPrinter _printer;
    private BleLink _link;

    /// <summary>
    /// The PICL request writes made, including lost ones.
    /// </summary>
    public List<byte[]> Writes { get; } = new();

    /// <summary>
    /// Decides which writes the radio loses: a lost write never reaches the printer and reports
    /// no status.
    /// </summary>
    public Predicate<byte[]> LoseWrite { get; set; }

    protected override BleConnectError? MakeBleConnection()
    {
        _printer = radio.Find(PrinterInformation.InitialPrinterName);
        if (_printer == null)
        {
            return BleConnectError.CouldNotFindDevice;
        }
        MTU = radio.Mtu;
        _link = new BleLink(_printer, HandleIncomingPiclPacketData, (int)MTU - 3) { Dropped = OnDropped };
        _printer.Attach(_link);
        _printer.Write($"app connected over Bluetooth (MTU {MTU})");
        return null;
    }

    protected override Tuple<bool, int, bool> WriteCharacteristicValue(string attributeUUID, byte[] data, bool writeWithResponse, Func<Task, bool> wait)
    {
        var link = _link;
        if (link == null)
        {
            return Tuple.Create(false, -1, false);
        }
        if (attributeUUID == APOLLO_SERVICE_SESSION_ID_CHARACTERISTIC_UUID)
        {
            int status = _printer.WriteSessionId(link, data);
            return Tuple.Create(wait(Task.CompletedTask), status, true);
        }
        lock (Writes)
        {
            Writes.Add(data.ToArray());
        }
        if (LoseWrite?.Invoke(data) == true)
        {
            return Tuple.Create(false, -1, false);
        }
        link.Write(data);
        return Tuple.Create(wait(Task.CompletedTask), -1, false);
    }

    protected override void OnDisconnect()
    {
        var link = Interlocked.Exchange(ref _link, null);
        if (link != null)
        {
            _printer.Detach(link);
        }
    }

    protected override void OnClose()
    {
    }

    protected override bool WasOwnershipTakenAway() => _printer?.Owner is Guid owner && owner != PrinterInformation.SessionOwnershipGuid;

    protected override void MainConnectionTaskForPlatform()
    {
        MainConnectionTask(PrinterInformation.InitialPrinterName);
        Disconnected.Wait();
    }

    private void OnDropped()
    {
        _link = null;
        TrySetSystemDisconnectResult(new BleDisconnectResult(false,
            WasOwnershipTakenAway() ? DisconnectReason.OwnershipTakenAway : DisconnectReason.SystemDisconnect));
    }
}

/// <summary>
/// The printer's end of a Bluetooth connection. Writes carry a 3-byte header (1, 2 at the end
/// of each window of 16, 3 on the last; the packet number low byte first); a packet already
/// received is a resend and is skipped. Answers go back as notifications of at most the
/// connection's size, none of them shorter than a packet header where that can be helped.
/// </summary>
public sealed class BleLink(StandInPrinter printer, Action<byte[]> notify, int notificationSize) : PrinterLink(printer)
{
    private int _expected;

    public Action Dropped { get; set; }

    public override bool CompressBootProperties => true;

    public void Write(byte[] hunk)
    {
        int number = hunk[1] | hunk[2] << 8;
        lock (this)
        {
            if (number != (_expected & 0xFFFF))
            {
                return;
            }
            _expected = hunk[0] == 3 ? 0 : _expected + 1;
            Accept(hunk.AsSpan(3));
        }
    }

    protected override Task WriteAsync(byte[] bytes)
    {
        int offset = 0;
        while (offset < bytes.Length)
        {
            int size = Math.Min(notificationSize, bytes.Length - offset);
            int rest = bytes.Length - offset - size;
            if (rest > 0 && rest < JSONPICLObject.HeaderLength)
            {
                size -= JSONPICLObject.HeaderLength - rest;
            }
            notify(bytes.AsSpan(offset, size).ToArray());
            offset += size;
        }
        return Task.CompletedTask;
    }
}
