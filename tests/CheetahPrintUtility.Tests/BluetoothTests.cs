using System.Text;
using GARVARO.Ble;
using GARVARO.MonitoringEngine;
using GARVARO.MonitoringEngine.Protocol.BMP;
using GARVARO.MonitoringEngine.Protocol.PICL;
using GARVARO.PrinterServices;
using PrintEngine.Common.Framework;
using StandIn.Printer;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility.Tests;

[Collection(TestApp.Collection)]
public sealed class BleMonitoringEngineTests : IAsyncLifetime
{
    /// <summary>
    /// The Guid in the name keeps this printer distinct from printers left over from other tests,
    /// so old sessions or ownership do not match it.
    /// </summary>
    private readonly StandInPrinter _printer = new($"LP-400 {Guid.NewGuid():N}") { Log = TextWriter.Null };
    private readonly StandInBluetooth _radio = new();
    private readonly PiclBmpService _service = new();
    /// <summary>
    /// The engine raises its state handler from its own threads, so every access to this list takes
    /// its lock.
    /// </summary>
    private readonly List<MonitoringEngineState> _states = new();
    private readonly BleGenericPrinterInformation _info;

    public BleMonitoringEngineTests()
    {
        TestApp.Reset();
        _radio.Add(_printer);
        // Every connection the engine opens comes from this radio, which lets tests reach the live
        // link through _radio.Connections.
        DI.Container.Register<IBleConnectionFactory>(() => _radio);
        _info = InformationAbout(_printer);
        // The handler ignores its argument and records the engine's current state at the moment of
        // the notice.
        BleMonitoringEngine.MonitoringEngineStateChangedHandler = _ =>
        {
            lock (_states) _states.Add(BleMonitoringEngine.GetMonitoringEngineState());
        };
        // Notices are held back until the state is read; an earlier session may have left one.
        BleMonitoringEngine.GetMonitoringEngineState();
    }

    /// <summary>
    /// Builds the Bluetooth printer information the engine uses to find a printer by name; it is
    /// used both for _printer and for a second printer that is meant to be refused.
    /// </summary>
    private static BleGenericPrinterInformation InformationAbout(StandInPrinter printer) => new()
    {
        InitialPrinterName = printer.Name, DebugName = printer.Name, DriverName = "LP-400",
        PiclConnectionContext = new ConnectionContext(printer.Name, 0)
    };

    private bool Reached(MonitoringEngineState state)
    {
        lock (_states) return _states.Contains(state);
    }

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// WaitAsync bounds the stop at 20 seconds, so a stuck engine fails this test instead of
    /// blocking the whole collection.
    /// </summary>
    public async Task DisposeAsync()
    {
        await BleMonitoringEngine.StopMonitoring().WaitAsync(TimeSpan.FromSeconds(20));
        BleMonitoringEngine.MonitoringEngineStateChangedHandler = null;
    }

    [Fact]
    public async Task StartMonitoring_ConnectsWithOwnership_AndThePiclSessionRunsThroughIt()
    {
        var result = await BleMonitoringEngine.StartMonitoring(_info, _service);

        Assert.True(result.Connected);
        Assert.Equal(Ownership.OwnedByMe, result.Ownership);
        await Wait.Until(() => Reached(MonitoringEngineState.Connected));
        // The recorded list must be exactly Monitoring, Connecting, Connected, so any extra
        // transition during startup fails the test.
        Assert.Equal(new[] { MonitoringEngineState.Monitoring, MonitoringEngineState.Connecting, MonitoringEngineState.Connected }, _states);
        // The session Guid from the information object is what the printer now holds as its owner.
        Assert.Equal(_info.SessionOwnershipGuid, _printer.Owner);
        Assert.True(_service.DummyService);
        Assert.Equal("1.4.2", _service.FirmwareVersionNumber);

        // A property set through the service is checked twice: once on the printer, and once as it
        // comes back among the service's latest bidi properties.
        await _service.UpdatePrintingIsStopped(true);
        Assert.Equal("true", _printer.Get(ConstPICLProperties.PrintingIsStopped));
        await Wait.Until(() => _service.GetLatestBidiProperties().Any(value => value.EqualTo(ConstPICLProperties.PrintingIsStopped) && value.Value == "true"));
        Assert.Equal("Connected", await _service.GetWirelessConnectionStatus());
        await Wait.Until(() => BleMonitoringEngine.GetBlePiclState() != null);
        Assert.Equal(2, (await _service.GetDirectory(StandInPrinter.ArchivedAnalytics)).Count);
        Assert.Equal(2, _service.AnalyticsArchivedFiles.Count);

        var other = new StandInPrinter("LP-400 Other") { Log = TextWriter.Null };
        _radio.Add(other);
        // While the engine is monitoring _printer, a start for another printer is refused with
        // ConnectedToDifferentPrinter instead of switching.
        var refused = await BleMonitoringEngine.StartMonitoring(InformationAbout(other), new PiclBmpService());
        Assert.Equal(BleConnectError.ConnectedToDifferentPrinter, refused.BleConnectError);
    }

    [Fact]
    public async Task APrinterOwnedByAnotherSession_IsNotMonitored()
    {
        // Ownership is taken by an unknown session before monitoring starts, so the engine finds
        // the printer already owned.
        _printer.SeizeOwnership(Guid.NewGuid());

        var result = await BleMonitoringEngine.StartMonitoring(_info, _service);

        Assert.Equal(BleConnectError.DontHaveOwnership, result.BleConnectError);
        Assert.Equal(Ownership.OwnedBySomeoneElse, result.Ownership);
        await Wait.Until(() => Reached(MonitoringEngineState.MonitoringStoppedOwnedBySomeoneElse));
        // Plain PrinterInformation, not the Bluetooth kind, never yields a connection.
        Assert.False((await BleMonitoringEngine.StartMonitoring(new PrinterInformation(), _service)).Connected);
    }

    [Fact]
    public async Task AnUnexpectedDrop_Reconnects_ButLostOwnershipStopsAndBarsTheSession()
    {
        await BleMonitoringEngine.StartMonitoring(_info, _service);

        // After an unexpected drop the engine reconnects on its own: the radio has seen two
        // connections, while the printer has only one live link.
        _printer.DropBluetoothConnections();
        await Wait.Until(() => _radio.Connections.Count == 2 && _printer.BluetoothConnections == 1
            && BleMonitoringEngine.GetMonitoringEngineState() == MonitoringEngineState.Connected);
        Assert.Contains(MonitoringEngineState.ReconnectingAfterSessionOwnershipWasSeized, _states);

        _printer.SeizeOwnership(Guid.NewGuid());
        await Wait.Until(() => Reached(MonitoringEngineState.MonitoringStoppedLostOwnership));
        // Once ownership has been lost, starting again with the same information is refused with
        // RemoteOwnershipWasPreviouslyTakenAway.
        var again = await BleMonitoringEngine.StartMonitoring(_info, _service);
        Assert.Equal(BleConnectError.RemoteOwnershipWasPreviouslyTakenAway, again.BleConnectError);
    }

    [Fact]
    public async Task StopMonitoring_FollowsItsStrategy()
    {
        await BleMonitoringEngine.StartMonitoring(_info, _service);
        await Wait.Until(() => Reached(MonitoringEngineState.Connected));
        var guid = _info.SessionOwnershipGuidAsBytes();

        // DontStopIfBeingMonitored, given this printer's name and session, leaves the connection
        // alone. DontStopIfNotBeingMonitored, given another printer's name, does too. Only Always
        // below disconnects, even though the name does not match.
        var kept = await BleMonitoringEngine.StopMonitoring(_printer.Name, guid, StopMonitoringStrategy.DontStopIfBeingMonitored);
        Assert.Equal(DisconnectReason.IgnoredSinceOk, kept.DisconnectReason);
        var notOurs = await BleMonitoringEngine.StopMonitoring("LP-400 Other", null, StopMonitoringStrategy.DontStopIfNotBeingMonitored);
        Assert.Equal(DisconnectReason.IgnoredSinceOk, notOurs.DisconnectReason);
        Assert.Equal(MonitoringEngineState.Connected, BleMonitoringEngine.GetMonitoringEngineState());

        var stopped = await BleMonitoringEngine.StopMonitoring("LP-400 Other", null, StopMonitoringStrategy.Always);
        Assert.Equal(DisconnectReason.UserDisconnect, stopped.DisconnectReason);
        Assert.Equal(MonitoringEngineState.MonitoringStopped, BleMonitoringEngine.GetMonitoringEngineState());
        Assert.Equal(0, _printer.BluetoothConnections);
    }

    [Fact]
    public async Task Operations_RunOneAtATime_OnAReadyConnection()
    {
        // Before monitoring starts an operation reports NotConnected, and while the start is still
        // running it reports NotReady.
        Assert.Equal(ApolloOperationRequestResult.NotConnected, BleMonitoringEngine.ClearSessionIdentifierOnPrinter(_info).RequestResult);
        var starting = BleMonitoringEngine.StartMonitoring(_info, _service);
        Assert.Equal(ApolloOperationRequestResult.NotReady, BleMonitoringEngine.ClearSessionIdentifierOnPrinter(_info).RequestResult);
        await starting;
        // The toolkit built from the same information sends its operations through the running
        // engine's connection.
        var toolkit = new PiclBmpBlePrinter(_info);
        var folder = Directory.CreateTempSubdirectory().FullName;

        var uploaded = new TaskCompletionSource();
        // WasAccepted only means the upload was queued; the service completes this source when the
        // file has actually arrived.
        _service.SetCompletionSource(uploaded);
        var archived = StandInPrinter.ArchivedAnalytics + "/Analytics_0001.lz4";
        var upload = await toolkit.UploadAnalyticsFile(Path.Combine(folder, "Analytics_0001.lz4"), archived, true);
        Assert.True(upload.WasAccepted);
        await uploaded.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // The fetched file is stored LZ4-pickled, so it is unpickled before its text is compared.
        Assert.Equal("job 1: 12 labels printed\n", Encoding.UTF8.GetString(K4os.Compression.LZ4.LZ4Pickler.Unpickle(File.ReadAllBytes(Path.Combine(folder, "Analytics_0001.lz4")))));
        // The true argument makes the upload remove the archived file from the printer afterwards.
        await Wait.Until(() => _printer.GetFile(archived) == null);

        var label = Path.Combine(folder, "label.zpl");
        File.WriteAllBytes(label, Encoding.ASCII.GetBytes(new string('L', 2500)));
        var progress = new List<int>();
        var download = await toolkit.DownloadFile("label.zpl", "/Store/Files", 2500, null, label, progress.Add);
        Assert.True(await download.Completed.Task);
        // Progress is reported after each 1024-byte block and once at the end with the full size,
        // so 2500 bytes give 1024, 2048, 2500.
        Assert.Equal(new[] { 1024, 2048, 2500 }, progress);
        Assert.Equal(File.ReadAllBytes(label), _printer.GetFile("/Store/Files/label.zpl"));

        var big = Path.Combine(folder, "big.bin");
        File.WriteAllBytes(big, new byte[100_000]);
        var held = new ManualResetEventSlim();
        // LoseWrite drops a write when it returns true. Here each write blocks until held is set
        // (at most 10 s) and is then kept, which holds the download busy while the clear request
        // below is made.
        _radio.Connections.Last().LoseWrite = _ => !held.Wait(TimeSpan.FromSeconds(10));
        var running = BleMonitoringEngine.DownloadFile(_info, "big.bin", "/Store/Files", 100_000, null, big, null);
        Assert.Equal(ApolloOperationRequestResult.Busy, BleMonitoringEngine.ClearSessionIdentifierOnPrinter(_info).RequestResult);
        held.Set();
        Assert.True(await running.Completed.Task);

        var cleared = BleMonitoringEngine.ClearSessionIdentifierOnPrinter(_info);
        Assert.True(await cleared.Completed.Task);
        // Clearing the session identifier leaves the printer with no owner.
        Assert.Null(_printer.Owner);
    }

    [Fact]
    public async Task Writes_AreSplitByMtu_AndAWindowIsResentAfterAFailedWrite_UntilTenFailures()
    {
        await BleMonitoringEngine.StartMonitoring(_info, _service);
        var connection = _radio.Connections.Last();
        // The write number is the little-endian value of bytes 1 and 2; bytes 20, 0 give 20, and
        // shift binds tighter than the bitwise or.
        int Number(byte[] write) => write[1] | write[2] << 8;

        connection.Writes.Clear();
        bool lost = false;
        // The assignment inside the condition sets lost on the first write numbered 20, so only
        // that one write is dropped.
        connection.LoseWrite = write => Number(write) == 20 && !lost && (lost = true);
        var location = new string('x', 4000);
        await _service.UpdatePrinterSettings("Bench", location, 0, 0, 0, 0, 0, false, false);

        Assert.Equal(location, _printer.Get(ConstPICLProperties.PrinterLocation));
        // Every write fits into the MTU minus 5 bytes.
        Assert.All(connection.Writes, write => Assert.True(write.Length <= _radio.Mtu - 5));
        Assert.Equal(new[] { 0, 1, 2 }, connection.Writes.Take(3).Select(Number));
        // Byte 0 differs between writes: write 15 carries 2 and the final write carries 3, and
        // both values are pinned here.
        Assert.Equal(2, connection.Writes.Single(write => Number(write) == 15)[0]);
        Assert.Equal(3, connection.Writes.Last()[0]);
        // Writes 0 to 19 go out in order. After write 20 is lost, sending restarts at 16, so
        // positions 19 to 22 hold 19, 20, 16, 17.
        Assert.Equal(new[] { 19, 20, 16, 17 }, connection.Writes.Skip(19).Take(4).Select(Number));

        connection.Writes.Clear();
        connection.LoseWrite = _ => true;
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // With every write lost, the request is still accepted but completes false after 11
        // writes: the first send plus ten resends.
        var failing = connection.PrivatePiclRequest(new List<byte[]> { new byte[40] });
        Assert.Equal(ApolloOperationRequestResult.Accepted, failing.RequestResult);
        Assert.False(await failing.Completed.Task);
        Assert.Equal(11, connection.Writes.Count);
        Assert.True(watch.ElapsedMilliseconds >= 900, $"ten resends, 100 ms apart: {watch.ElapsedMilliseconds} ms");
    }
}

[Collection(TestApp.Collection)]
public class BleDiscoveryServiceTests
{
    [Fact]
    public async Task Discovery_ListsBlePrinters_NotifiesOncePerRead_AndDropsPrintersNoLongerSeen()
    {
        TestApp.Reset().Screen.Run("go 2");
        var printer = new StandInPrinter("LP-400 Shelf") { Log = TextWriter.Null };
        // A 300 ms scan window and 100 ms advertising keep each scan short, so several scans fit
        // into the test.
        var radio = new StandInBluetooth { ScanWindow = TimeSpan.FromMilliseconds(300), AdvertisingInterval = TimeSpan.FromMilliseconds(100) };
        radio.Add(printer);
        radio.Add(new StandInPrinter("LP-600 Wired") { Log = TextWriter.Null });
        radio.Add(new StandInPrinter("Scale 9") { Log = TextWriter.Null });
        DI.Container.Register<IBleDiscoveryProvider>(() => radio);
        var notices = new List<Guid>();
        void StartAgain() => BleDiscoveryService.Start(_ => { });

        // Stop comes first because the reset host may already have discovery running.
        await BleDiscoveryService.Stop();
        await BleDiscoveryService.Start(session => { lock (notices) notices.Add(session); });
        // Starting while discovery is already running throws.
        Assert.Throws<InvalidOperationException>(StartAgain);
        await Wait.Until(() => notices.Count == 1);
        // Waiting past a whole scan window still yields one notice: no new notice comes until the
        // list for the current session has been read.
        await Task.Delay(500);
        Assert.Single(notices);

        // An unknown session id returns null rather than an empty list.
        Assert.Null(BleDiscoveryService.QueryDiscoveredDevices(Guid.NewGuid()));
        var found = Assert.Single(BleDiscoveryService.QueryDiscoveredDevices(notices[0]));
        Assert.Equal("LP-400 Shelf", found.InitialPrinterName);
        Assert.False(found.Owned);

        await Wait.Until(() => notices.Count == 2);
        printer.SeizeOwnership(Guid.NewGuid());
        // A change of ownership shows up in a later scan's entry.
        await Wait.Until(() => BleDiscoveryService.GetDiscoveredDevice("LP-400 Shelf").Owned);

        radio.Remove(printer);
        await Wait.Until(() => BleDiscoveryService.GetDiscoveredDevice("LP-400 Shelf") == null, 12);

        await BleDiscoveryService.Stop().WaitAsync(TimeSpan.FromSeconds(5));
        // After Stop, the old session's list is gone.
        Assert.Null(BleDiscoveryService.QueryDiscoveredDevices(notices[0]));

        // The application may read the list on another thread while it is being told of it.
        radio.Add(printer);
        var read = new TaskCompletionSource<bool>();
        // The handler reads the list on another thread and waits at most 2 s. True means that read
        // finished while the notice was still being handled.
        await BleDiscoveryService.Start(_ => read.TrySetResult(Task.Run(() => BleDiscoveryService.GetDiscoveredDevice("LP-400 Shelf")).Wait(2000)));
        Assert.True(await read.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        await BleDiscoveryService.Stop().WaitAsync(TimeSpan.FromSeconds(5));
    }
}

public class PiclDataProcessorTests
{
    [Fact]
    public void Packets_AreReassembledAcrossNotifications_AndCompressedFramesDecoded()
    {
        // GetNextPiclPacket returns null until a whole packet is buffered, then one packet per
        // call, so bytes may arrive split or joined in any way.
        var processor = new PiclDataProcessor();
        var message = new JSONPICLObject { PropertyChangeNotices = new() { new PropertyGetResponse(ConstPICLProperties.FirmwareVersion, "9.9") } };
        var packet = message.ToPacket(PacketIdentiferGUID.JSONIdentifierGUID);

        processor.PushData(packet[..10]);
        Assert.Null(processor.GetNextPiclPacket(out _));
        processor.PushData(packet[10..30]);
        Assert.Null(processor.GetNextPiclPacket(out _));
        // The end of the first packet and a whole second packet arrive in one push, and two calls
        // return both.
        processor.PushData([.. packet[30..], .. packet]);
        Assert.Equal(packet, processor.GetNextPiclPacket(out _));
        Assert.Equal(packet, processor.GetNextPiclPacket(out _));
        Assert.Equal(PiclDataProcessor.PICLType.Full, processor.HeaderType);

        // A compressed frame decodes to the packet without its first 20 bytes and leaves
        // HeaderType at None, while the 10 bytes after it stay buffered for the next packet.
        processor.PushData([.. PrinterLink.Compress(packet), .. packet[..10]]);
        Assert.Equal(packet[20..], processor.GetNextPiclPacket(out _));
        Assert.Equal(PiclDataProcessor.PICLType.None, processor.HeaderType);
        processor.PushData(packet[10..]);
        Assert.Equal(packet, processor.GetNextPiclPacket(out _));

        processor.PushData(new byte[24]);
        // Bytes that form no valid packet header make the next read throw.
        Assert.ThrowsAny<Exception>(() => processor.GetNextPiclPacket(out _));
    }
}
