/*
 * Runs one printer session over the PICL protocol. Start opens a TCP connection, sends a boot
 * packet, subscribes to every subscribed property descriptor and starts a receive loop. Every
 * packet from the printer goes through DispatchPacket, which caches property values under a lock
 * and completes whichever request, directory browse or upload is waiting on it. Writes are
 * serialized by one semaphore, so commands, print data and file downloads never interleave on the
 * stream. A transport that carries packets itself (Bluetooth) uses only the packet builders and
 * DispatchPacket. The adapter and SSID property descriptors are static and are reassigned as the
 * printer reports its adapters, so those assignments are shared by every session in the process.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Reflection;
using GARVARO.MonitoringEngine.Protocol.PICL;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace GARVARO.MonitoringEngine.Protocol.BMP
{
    /// <summary>
    /// A session starts ReadyToConnect, moves to Connecting in Start, to FullyConnected once boot
    /// properties are parsed, and to Disconnected on Close. A session that was never started stays
    /// ReadyToConnect.
    /// </summary>
    public enum SessionState
    {
        ReadyToConnect,
        Connecting,
        FullyConnected,
        Disconnected
    }

    /// <summary>
    /// UpdateSessionState fires on each state change. UpdateBidiProperties receives every batch of
    /// property values as it arrives. Both may be null.
    /// </summary>
    public class ServiceSessionHandlers
    {
        public Action<SessionState> UpdateSessionState { get; set; }
        public Action<List<PropertyGetResponse>> UpdateBidiProperties { get; set; }
    }

    /// <summary>
    /// Where a printer is reached: for Wi-Fi its IP address and PICL port; for Bluetooth its
    /// advertised name.
    /// </summary>
    public class ConnectionContext
    {
        /// <summary>
        /// The port defaults to the protocol's communication port, so a Bluetooth context needs
        /// only its name.
        /// </summary>
        public ConnectionContext(string address, int port = CommunicationPort)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; }
        public int Port { get; }
    }

    /// <summary>
    /// The PICL session with one printer. Over Wi-Fi it owns the TCP connection (Start); for
    /// another transport (Bluetooth) it only builds the packets and reads the answers that the
    /// transport hands to DispatchPacket.
    /// </summary>
    public class ServiceSession
    {
        /// <summary>
        /// The default directory for GetAnalyticsDirectoryBrowsePacket.
        /// </summary>
        private const string AnalyticsDirectory = "/Store/Analytics";
        /// <summary>
        /// Limits the TCP connect in Start.
        /// </summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Limits the wait for the boot reply, property get answers and directory listings.
        /// </summary>
        private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(10);

        private readonly ServiceSessionHandlers _handlers;
        private readonly string _driverName;
        private readonly string _passwordInterface;
        /// <summary>
        /// Guards _properties, Ssids and the adapter reassignment in Receive, because the receive
        /// loop and readers run on different threads.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// The latest value of each property, keyed by the response's GUID. A newer value for the
        /// same property replaces the older one.
        /// </summary>
        private readonly Dictionary<string, PropertyGetResponse> _properties = new Dictionary<string, PropertyGetResponse>();
        /// <summary>
        /// Get requests awaiting their answer, keyed by request id. Receive completes an entry
        /// whose id matches, and RequestAsync removes it when done.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<PropertyGetResponse[]>> _pendingGets = new();
        /// <summary>
        /// Completed once: true when Start succeeds, false when it fails. Continuations run
        /// asynchronously so awaiters don't run inline on Start's thread.
        /// </summary>
        private readonly TaskCompletionSource<bool> _connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// One writer at a time. Both the async path (SendAsync, DownloadFile) and the synchronous
        /// path (SendPrintData) take it.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private TcpClient _client;
        private NetworkStream _stream;
        /// <summary>
        /// Bluetooth's completion source, completed by the next directory listing or by
        /// SetResultCompletionSource.
        /// </summary>
        private TaskCompletionSource _completionSource;
        private TaskCompletionSource<Tuple<bool, List<string>>> _pendingBrowse;
        /// <summary>
        /// Set only while UploadAnalyticsFile waits. ReceiveUploadAsync writes the received bytes
        /// here.
        /// </summary>
        private string _pendingUploadPath;
        private TaskCompletionSource _pendingUpload;
        private DetachableCallback<List<PropertyGetResponse>> _onPrivatePiclRequest;

        /// <summary>
        /// Runs once per process. It creates the system descriptors, then points both adapter slots
        /// and the wireless settings at the default groups until a printer lists its adapters.
        /// </summary>
        static ServiceSession()
        {
            // Unlike the other system descriptors, this lock flag is subscribed, so it is included
            // in the boot subscription.
            ConstPICLProperties.UserEditableSettingsLock = new PICLProperty("User Editable Settings Lock", PICLComponentIds.SystemManager,
                PICLGroupIds.General, ConstPICLPropertyIds.UserEditableSettingsLock, true);
            ConstPICLProperties.PasswordInputToValidate = SystemProperty("Password Input To Validate", ConstPICLPropertyIds.PasswordInputToValidate);
            ConstPICLProperties.PasswordIsValid = SystemProperty("Password Is Valid", ConstPICLPropertyIds.PasswordIsValid);
            ConstPICLProperties.PasscodeInputToValidate = SystemProperty("Passcode Input To Validate", ConstPICLPropertyIds.PasscodeInputToValidate);
            ConstPICLProperties.RecoveryPasscodeIsValid = SystemProperty("Recovery Passcode Is Valid", ConstPICLPropertyIds.RecoveryPasscodeIsValid);
            AssignAdapterProperties(PICLGroupIds.Adapter1, PICLGroupIds.Adapter2, PICLGroupIds.Adapter2);
        }

        public ServiceSession(ConnectionContext connectionContext, ServiceSessionHandlers handlers, string driverName, string passwordInterface)
        {
            ConnectionContext = connectionContext;
            _handlers = handlers;
            _driverName = driverName;
            _passwordInterface = passwordInterface;
        }

        public Guid SessionId { get; } = Guid.NewGuid();
        public ConnectionContext ConnectionContext { get; }
        public SessionState SessionState { get; private set; } = SessionState.ReadyToConnect;
        /// <summary>
        /// True from the start of Start until Close.
        /// </summary>
        public bool IsConnectionActive => SessionState == SessionState.Connecting || SessionState == SessionState.FullyConnected;

        /// <summary>
        /// The names of the networks the printer saw in its last scan.
        /// </summary>
        public List<string> Ssids { get; private set; }

        /// <summary>
        /// The paths of the last directory listing the printer sent.
        /// </summary>
        public List<string> AnalyticsArchivedFiles { get; set; }

        /// <summary>
        /// Set by DownloadFile: "Successful", or the message of the exception that stopped the
        /// transfer.
        /// </summary>
        public string ResultString { get; private set; }

        /// <summary>
        /// These read the property cache, so each is null until the printer has sent that value.
        /// </summary>
        public string PrinterSerialNumber => ValueOf(ConstPICLProperties.PrinterSerialNumber);
        public string BleMacAddress => ValueOf(ConstPICLProperties.BleMacAddress);
        public string BluetoothVersionNumber => ValueOf(ConstPICLProperties.BluetoothVersion);
        public string FirmwareVersionNumber => ValueOf(ConstPICLProperties.FirmwareVersion);
        public string YBFileVersionNumber => ValueOf(ConstPICLProperties.FileRevisionLabelLibrary);
        /// <summary>
        /// Moved onto the wireless adapter's group, because the firmware version lives on whichever
        /// adapter is wireless.
        /// </summary>
        public string WiFiVersionNumber => ValueOf(WirelessAdapterProperty(ConstPICLProperties.Adapter1WirelessFirmwareVersion));
        /// <summary>
        /// A missing or non-numeric value gives 0.
        /// </summary>
        public int TearOffAdjustMax => int.TryParse(ValueOf(ConstPICLProperties.TearOffAdjustMax), out var max) ? max : 0;
        public int TearOffAdjustMin => int.TryParse(ValueOf(ConstPICLProperties.TearOffAdjustMin), out var min) ? min : 0;

        public bool IsSameConnectionContext(ConnectionContext other)
        {
            // A null context never matches. Otherwise both address and port must be equal.
            return other != null && other.Address == ConnectionContext.Address && other.Port == ConnectionContext.Port;
        }

        #region Connection (Wi-Fi)

        /// <summary>
        /// Connects, boots the session, subscribes and starts reading what the printer sends.
        /// Throws when the printer can't be reached or doesn't answer the boot request.
        /// </summary>
        public async Task<bool> Start()
        {
            // Connecting is raised before any network work, so handlers see the attempt even if it
            // fails at once.
            SetState(SessionState.Connecting);
            try
            {
                _client = new TcpClient();
                // After 5 seconds the token cancels the connect. The resulting exception reaches
                // the catch below, which closes the session and rethrows it.
                using (var timeout = new CancellationTokenSource(ConnectTimeout))
                {
                    await _client.ConnectAsync(ConnectionContext.Address, ConnectionContext.Port, timeout.Token).ConfigureAwait(false);
                }
                _stream = _client.GetStream();
                // The boot reply must be read here, before the receive loop starts, or the loop
                // would take it. A reply slower than 10 seconds throws TimeoutException.
                await SendAsync(GetBootPacket()).ConfigureAwait(false);
                var bootResponse = await ReadPacketAsync().WaitAsync(ReplyTimeout).ConfigureAwait(false)
                    ?? throw new IOException("The printer closed the connection during boot");
                // The subscription is sent only after the boot properties are parsed, because
                // parsing can reassign the adapter descriptors that get subscribed.
                await SendAsync(ParseBootPropertiesAndBuildSubscribeRequests(bootResponse, true)).ConfigureAwait(false);
                // Not awaited. The loop runs until the connection closes, then calls Close itself.
                _ = Task.Run(ReceiveLoopAsync);
                _connected.TrySetResult(true);
                return true;
            }
            catch (Exception)
            {
                // Close disposes the half-open client, and the false result wakes
                // WaitForConnection callers before the exception is rethrown.
                Close();
                _connected.TrySetResult(false);
                throw;
            }
        }

        public Task<bool> WaitForConnection() => _connected.Task;

        /// <summary>
        /// Both disconnect forms just call Close, which sets Disconnected and releases pending
        /// uploads and browses.
        /// </summary>
        public Task DisconnectAsync(string reason)
        {
            Close();
            return Task.CompletedTask;
        }

        public void SynchronousDisconnectWithoutUsingAwait(string reason) => Close();

        private void Close()
        {
            // Disposing the client also breaks a read pending in the receive loop. The loop then
            // calls Close again, which SetState ignores because the state is already Disconnected.
            _client?.Dispose();
            if (SessionState != SessionState.ReadyToConnect)
            {
                SetState(SessionState.Disconnected);
            }
            // Releases a waiting upload or browse at once instead of letting it reach its timeout.
            // A browse gets (false, null).
            _pendingUpload?.TrySetResult();
            _pendingBrowse?.TrySetResult(Tuple.Create(false, (List<string>)null));
        }

        private void SetState(SessionState state)
        {
            // Repeating the current state fires no handler, so repeated Close calls notify only
            // once.
            if (SessionState == state)
            {
                return;
            }
            SessionState = state;
            _handlers.UpdateSessionState?.Invoke(state);
        }

        private async Task SendAsync(byte[] packet)
        {
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await _stream.WriteAsync(packet).ConfigureAwait(false);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// The next whole packet, header included; null once the printer closed the connection.
        /// </summary>
        private async Task<byte[]> ReadPacketAsync()
        {
            var header = new byte[JSONPICLObject.HeaderLength];
            // With throwOnEndOfStream false, a connection closed before a full header yields fewer
            // bytes, which is reported as null.
            if (await _stream.ReadAtLeastAsync(header, header.Length, false).ConfigureAwait(false) < header.Length)
            {
                return null;
            }
            // The payload length is the Int32 at byte 16 of the header, read in the machine's byte
            // order. For example, a length of 100 gives a packet of HeaderLength + 100 bytes.
            var packet = new byte[header.Length + BitConverter.ToInt32(header, 16)];
            header.CopyTo(packet, 0);
            // A connection closed mid-payload throws EndOfStreamException, an IOException, which
            // ends the receive loop.
            await _stream.ReadExactlyAsync(packet, header.Length, packet.Length - header.Length).ConfigureAwait(false);
            return packet;
        }

        private async Task ReceiveLoopAsync()
        {
            try
            {
                byte[] packet;
                while ((packet = await ReadPacketAsync().ConfigureAwait(false)) != null)
                {
                    // After an upload header, the file's raw bytes follow outside the packet
                    // framing, so they must be read before the next packet.
                    DispatchPacket(packet, out int? size);
                    if (size != null)
                    {
                        await ReceiveUploadAsync(size.Value).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
            }
            Close();
        }

        private async Task ReceiveUploadAsync(int size)
        {
            var data = new byte[size];
            // Reads exactly the announced size. The bytes are discarded when no upload path is
            // pending, but they are still consumed so the framing stays aligned.
            await _stream.ReadExactlyAsync(data).ConfigureAwait(false);
            if (_pendingUploadPath != null)
            {
                await File.WriteAllBytesAsync(_pendingUploadPath, data).ConfigureAwait(false);
            }
            _pendingUpload?.TrySetResult();
        }

        private async Task<PropertyGetResponse[]> RequestAsync(params PICLProperty[] properties)
        {
            var request = new JSONPICLObject { RequestId = Guid.NewGuid(), PropertyGetRequests = properties.ToList() };
            var reply = new TaskCompletionSource<PropertyGetResponse[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered before sending, so an answer that arrives before the await still finds
            // its waiter.
            _pendingGets[request.RequestId.Value] = reply;
            try
            {
                await SendAsync(request.ToPacket(PacketIdentiferGUID.JSONIdentifierGUID)).ConfigureAwait(false);
                // Completed by Receive with the batch carrying this request id.
                return await reply.Task.WaitAsync(ReplyTimeout).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is ObjectDisposedException || ex is NullReferenceException)
            {
                return new PropertyGetResponse[0];
            }
            finally
            {
                // Removed in every case, so a late answer to a timed-out request completes
                // nothing.
                _pendingGets.TryRemove(request.RequestId.Value, out _);
            }
        }

        public async Task StartPrivatePiclRequest(IEnumerable<PropertySetRequest> requests)
        {
            // Each packet is sent in order and separately, so the send lock is released between
            // them.
            foreach (var packet in GeneratePrivatePropertyRequest(requests))
            {
                await SendAsync(packet).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// False when there is no connection to send on.
        /// </summary>
        public bool SendPrintData(byte[] data, bool waitForResponse, bool isStore)
        {
            // This blocks the calling thread on the send lock while another write is in progress.
            if (_stream == null)
            {
                return false;
            }
            // The print data header goes under the file-transfer identifier, with the data's size,
            // and the raw bytes follow it directly.
            var header = new JSONPICLObject { PrintData = new PrintData { Size = data.Length, IsStore = isStore } }
                .ToPacket(PacketIdentiferGUID.JSONFileTransferGUID);
            _sendLock.Wait();
            try
            {
                _stream.Write(header);
                _stream.Write(data);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                return false;
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Sends the local file to the printer's location after the download command. Progress
        /// reports the bytes sent so far.
        /// </summary>
        public async Task<bool> DownloadFile(string fileName, string location, long fileSize, string hash, string localFileName, Action<int> progressAction)
        {
            // The lock is held for the whole transfer, so no other packet can land between the
            // download command and the file bytes.
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await using var file = File.OpenRead(localFileName);
                await _stream.WriteAsync(GetDownloadFileCommand(fileName, location, fileSize, hash)).ConfigureAwait(false);
                var buffer = new byte[1024];
                int read, sent = 0;
                // Sends in 1024-byte chunks, and progress reports the running total. A 2500-byte
                // file reports 1024, 2048, then 2500.
                while ((read = await file.ReadAsync(buffer).ConfigureAwait(false)) > 0)
                {
                    await _stream.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
                    sent += read;
                    progressAction?.Invoke(sent);
                }
                ResultString = "Successful";
                return true;
            }
            catch (Exception ex)
            {
                ResultString = ex.Message;
                return false;
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Writes the printer's file to filePath; returns without a file when the printer has none
        /// or doesn't answer in time. A locked .lz4 upload then deletes the archived copy on the
        /// printer, as the Bluetooth connection does.
        /// </summary>
        public async Task UploadAnalyticsFile(string filePath, string analyticsFileName, bool lockLz4)
        {
            // GetUploadAnalyticsFileCommand does not change filePath.
            var command = GetUploadAnalyticsFileCommand(ref filePath, analyticsFileName, lockLz4);
            _pendingUploadPath = filePath;
            // Completed by ReceiveUploadAsync after the file bytes, by DispatchPacket when the
            // printer answers without a size, or by Close.
            _pendingUpload = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                await SendAsync(command).ConfigureAwait(false);
                // Waits up to 30 seconds. A timeout is swallowed below, so the method returns
                // without a file.
                await _pendingUpload.Task.WaitAsync(TimeSpan.FromSeconds(30)).ConfigureAwait(false);
                // The archived copy is deleted only for a locked .lz4 upload that actually
                // produced a local file. The printer path is the archive directory plus the local
                // file's name.
                if (lockLz4 && filePath.EndsWith(".lz4") && File.Exists(filePath))
                {
                    await DeleteAnalyticsFile("/Store/Analytics/Archived/" + Path.GetFileName(filePath)).ConfigureAwait(false);
                }
            }
            catch (TimeoutException)
            {
            }
            finally
            {
                // Cleared so upload bytes that arrive late are read but not written.
                _pendingUploadPath = null;
            }
        }

        public Task DeleteAnalyticsFile(string fileName) => SendAsync(GetDeleteAnalyticsFileCommand(fileName));

        public async Task<Tuple<bool, List<string>>> StartDirectoryBrowseRequestTask(byte[] directoryCommand)
        {
            // One browse at a time: a new call replaces the source, and the earlier caller then
            // waits until its timeout.
            _pendingBrowse = new TaskCompletionSource<Tuple<bool, List<string>>>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                await SendAsync(directoryCommand).ConfigureAwait(false);
                // Yields (true, files) when DispatchPacket sees the listing.
                return await _pendingBrowse.Task.WaitAsync(ReplyTimeout).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is ObjectDisposedException)
            {
                return Tuple.Create(false, (List<string>)null);
            }
        }

        /// <summary>
        /// Each of these sends one get packet and returns the batch that answers it, or an empty
        /// array on timeout or a closed connection.
        /// </summary>
        public Task<PropertyGetResponse[]> GetSystemTime() => RequestAsync(ConstPICLProperties.SystemTime, ConstPICLProperties.TimeZone);
        public Task<PropertyGetResponse[]> GetSsids() => RequestAsync(ConstPICLProperties.AllSsids);
        public Task<PropertyGetResponse[]> GetScanComplete() => RequestAsync(ConstPICLProperties.ScanComplete);
        public Task<PropertyGetResponse[]> GetWirelessConnectionStatus() => RequestAsync(ConstPICLProperties.WirelessConnectionStatus);
        public Task<PropertyGetResponse[]> GetIsValid(bool isPassword) => RequestAsync(IsValidProperty(isPassword));
        public Task<PropertyGetResponse[]> GetUserFilesSpace() => RequestAsync(ConstPICLProperties.UserFilesFreeSpaceInBytes, ConstPICLProperties.UserFilesUsedSpaceInBytes);
        public Task<PropertyGetResponse[]> GetSsidParameters(string ssidGroup, bool adapter1) => RequestAsync(SsidParameters(ssidGroup));
        public Task<PropertyGetResponse[]> GetSsidBandParameters(string ssidGroup, bool adapter1) => RequestAsync(SsidBandParameters(ssidGroup));
        public Task<PropertyGetResponse[]> GetWifiParameters(bool adapter1) => RequestAsync(WifiParameters(adapter1));

        /// <summary>
        /// The upgrade error flags come before the check value, so an error wins.
        /// </summary>
        public Task<PropertyGetResponse[]> GetUpgradeProcessCheck() => RequestAsync(
            ConstPICLProperties.NoUpgradePackageFound, ConstPICLProperties.NotEnoughMemoryForUpgrade,
            ConstPICLProperties.UpgradeNotCompatible, ConstPICLProperties.UpgradeProcessCheck);

        #endregion

        #region Completion sources and callbacks (Bluetooth)

        /// <summary>
        /// Completed by the next directory listing, or by SetResultCompletionSource.
        /// </summary>
        public void SetCompletionSource(TaskCompletionSource taskCompletionSource) => _completionSource = taskCompletionSource;

        /// <summary>
        /// Does nothing when no completion source has been set.
        /// </summary>
        public void SetResultCompletionSource() => _completionSource?.TrySetResult();

        /// <summary>
        /// Receives every batch of property values that arrives from now on.
        /// </summary>
        public void SetOnPrivatePiclRequestAction(DetachableCallback<List<PropertyGetResponse>> callback) => _onPrivatePiclRequest = callback;

        #endregion

        #region Packets

        /// <summary>
        /// Control messages use the JSON identifier. Packets followed by raw file bytes use the
        /// file-transfer identifier instead.
        /// </summary>
        private static byte[] Packet(JSONPICLObject message) => message.ToPacket(PacketIdentiferGUID.JSONIdentifierGUID);

        /// <summary>
        /// Each call takes a new request id. The answer can be matched to it, and a Bluetooth
        /// transport sends the list as is.
        /// </summary>
        private static List<byte[]> GetRequestPackets(params PICLProperty[] properties)
        {
            return new List<byte[]> { Packet(new JSONPICLObject { RequestId = Guid.NewGuid(), PropertyGetRequests = properties.ToList() }) };
        }

        /// <summary>
        /// Carries the driver name, the password interface and this session's id.
        /// </summary>
        public byte[] GetBootPacket() => Packet(new JSONPICLObject
        {
            BootRequest = new BootRequest { DriverName = _driverName, PasswordInterface = _passwordInterface, SessionId = SessionId }
        });

        public byte[] GetStoreCommand() => Packet(new JSONPICLObject { PrintData = new PrintData { IsStore = true } });

        /// <summary>
        /// filePath is unchanged here.
        /// </summary>
        public byte[] GetUploadAnalyticsFileCommand(ref string filePath, string analyticsFileName, bool lockLz4)
            => Packet(new JSONPICLObject { Upload = new FileUpload { FileName = analyticsFileName, Lock = lockLz4 } });

        /// <summary>
        /// Uses the file-transfer identifier, because DownloadFile follows this packet with the
        /// file's raw bytes.
        /// </summary>
        public byte[] GetDownloadFileCommand(string fileName, string location, long fileSize, string hash)
            => new JSONPICLObject { Download = new FileDownload { FileName = fileName, Location = location, Size = fileSize, Hash = hash } }
                .ToPacket(PacketIdentiferGUID.JSONFileTransferGUID);

        public byte[] GetDeleteAnalyticsFileCommand(string analyticsFileName)
            => Packet(new JSONPICLObject { Delete = new FileDelete { FileName = analyticsFileName } });

        public byte[] GetAnalyticsDirectoryBrowsePacket() => GetDirectoryBrowseCommand(AnalyticsDirectory);

        public byte[] GetDirectoryBrowseCommand(string location)
            => Packet(new JSONPICLObject { DirectoryBrowseRequest = new DirectoryBrowseRequest { Location = location } });

        /// <summary>
        /// All set requests go into a single packet.
        /// </summary>
        public List<byte[]> GeneratePrivatePropertyRequest(IEnumerable<PropertySetRequest> requests)
        {
            return new List<byte[]> { Packet(new JSONPICLObject { PropertySetRequests = requests.ToList() }) };
        }

        /// <summary>
        /// The out property is the first descriptor requested, which a Bluetooth caller can use to
        /// recognize the answer.
        /// </summary>
        public List<byte[]> GetSystemTimePropertyRequests(out PICLProperty property)
            => GetRequestPackets(property = ConstPICLProperties.SystemTime, ConstPICLProperties.TimeZone);

        public List<byte[]> GetSsidsPropertyRequests(out PICLProperty property) => GetRequestPackets(property = ConstPICLProperties.AllSsids);

        public List<byte[]> GetScanCompletePropertyRequests(out PICLProperty property) => GetRequestPackets(property = ConstPICLProperties.ScanComplete);

        public List<byte[]> GetWirelessConnectionStatusPropertyRequests(out PICLProperty property)
            => GetRequestPackets(property = ConstPICLProperties.WirelessConnectionStatus);

        public List<byte[]> GetIsValidPropertyRequests(bool isPassword, out PICLProperty property) => GetRequestPackets(property = IsValidProperty(isPassword));

        public List<byte[]> GetUserFilesSpacePropertyRequests(out PICLProperty property)
            => GetRequestPackets(property = ConstPICLProperties.UserFilesFreeSpaceInBytes, ConstPICLProperties.UserFilesUsedSpaceInBytes);

        /// <summary>
        /// SsidParameters also reassigns the static Ssid descriptors to this group, as a side
        /// effect.
        /// </summary>
        public List<byte[]> GetSsidParametersPropertyRequests(string ssidGroup, bool adapter1, out PICLProperty property)
        {
            var properties = SsidParameters(ssidGroup);
            property = properties[0];
            return GetRequestPackets(properties);
        }

        public List<byte[]> GetSsidBandParametersPropertyRequests(string ssidGroup, bool adapter1, out PICLProperty property)
        {
            var properties = SsidBandParameters(ssidGroup);
            property = properties[0];
            return GetRequestPackets(properties);
        }

        public List<byte[]> GetWifiParametersPropertyRequests(bool adapter1, out PICLProperty property)
        {
            var properties = WifiParameters(adapter1);
            property = properties[0];
            return GetRequestPackets(properties);
        }

        /// <summary>
        /// Reads the boot properties the printer answered the boot packet with, and builds the
        /// packet that subscribes to every subscribed property. stripHeader tells whether the
        /// packet still has its header.
        /// </summary>
        public byte[] ParseBootPropertiesAndBuildSubscribeRequests(byte[] incomingPacket, bool stripHeader)
        {
            // Returns null when the packet does not decode or carries no boot properties, and the
            // state then stays Connecting.
            var boot = JSONPICLObject.DeserializeFromJson(incomingPacket, stripHeader);
            if (boot?.BootProperties == null)
            {
                return null;
            }
            // Caching first matters: Receive may reassign the adapter descriptors from the
            // printer's adapter list, and the reflection below reads the fields after that.
            Receive(boot.BootProperties, null);
            SetState(SessionState.FullyConnected);
            // Collects every static PICLProperty field on ConstPICLProperties that is marked
            // subscribed and has a component. A property reachable through two descriptors is
            // subscribed only once.
            var subscribed = typeof(ConstPICLProperties).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.FieldType == typeof(PICLProperty))
                .Select(field => (PICLProperty)field.GetValue(null))
                .Where(property => property.IsSubscribed && property.ComponentId != null)
                .DistinctBy(property => (property.ComponentId, property.GroupId, property.PropertyId))
                .ToList();
            return Packet(new JSONPICLObject { PropertySubscribeRequests = subscribed });
        }

        /// <summary>
        /// Handles one packet from the printer, with or without its header. size is the length of
        /// the file that follows an upload header.
        /// </summary>
        public void DispatchPacket(byte[] bytes, out int? size)
        {
            size = null;
            // Whether a header is present is read from the bytes, so framed Wi-Fi packets and bare
            // Bluetooth payloads both decode.
            var message = JSONPICLObject.DeserializeFromJson(bytes, JSONPICLObject.HasPacketHeader(bytes));
            if (message == null)
            {
                return;
            }
            // Only the first non-null batch is handled: get responses, then change notices, then
            // boot properties.
            var values = message.PropertyGetResponses ?? message.PropertyChangeNotices ?? message.BootProperties;
            if (values != null)
            {
                Receive(values, message.RequestId);
            }
            if (message.DirectoryBrowseResponse != null)
            {
                // The listing is stored, then completes both the Wi-Fi browse waiter and the
                // Bluetooth completion source.
                AnalyticsArchivedFiles = message.DirectoryBrowseResponse.DirectoryFiles;
                _pendingBrowse?.TrySetResult(Tuple.Create(true, AnalyticsArchivedFiles));
                _completionSource?.TrySetResult();
            }
            if (message.Upload != null)
            {
                // A size tells the caller to read that many raw bytes next. No size means the
                // printer has no file, so the upload finishes empty.
                size = (int?)message.Upload.Size;
                if (size == null)
                {
                    _pendingUpload?.TrySetResult();
                }
            }
        }

        private void Receive(List<PropertyGetResponse> values, Guid? requestId)
        {
            lock (_lock)
            {
                foreach (var value in values)
                {
                    // Values are cached first, so the IsWireless lookup below can use a value that
                    // arrived in this same batch.
                    _properties[value.GUID] = value;
                }
                // Each AllAdapters answer names one adapter group in its PropertyId.
                var adapters = values.Where(value => value.EqualTo(ConstPICLProperties.AllAdapters)).Select(value => value.PropertyId).ToList();
                if (adapters.Count > 0)
                {
                    var wireless = adapters.FirstOrDefault(adapter =>
                        ValueOf(new PICLProperty(null, PICLComponentIds.NetworkConfigManager, adapter, ConstPICLPropertyIds.IsWireless, false)) == "true");
                    // Example: adapters [A, B] with B wireless assigns A, B and wireless B. With a
                    // single adapter, the second slot keeps its current group. When no adapter is
                    // cached as wireless, the wireless settings go to the Adapter2 group as it
                    // stood before this call.
                    AssignAdapterProperties(adapters[0], adapters.Count > 1 ? adapters[1] : PICLGroupIds.Adapter2, wireless ?? PICLGroupIds.Adapter2);
                }
                var ssids = values.Where(value => value.EqualTo(ConstPICLProperties.AllSsids)).ToList();
                if (ssids.Count > 0)
                {
                    // Replaced only when this batch holds AllSsids answers, in the order they
                    // arrived.
                    Ssids = ssids.Select(ssid => ssid.Value).ToList();
                }
            }
            // Handlers run outside the lock, after the cache is updated, so they can read the new
            // values.
            _handlers.UpdateBidiProperties?.Invoke(values);
            _onPrivatePiclRequest?.Execute(values);
            if (requestId != null && _pendingGets.TryGetValue(requestId.Value, out var reply))
            {
                // Completes the get whose id this batch carries, if one is still waiting.
                reply.TrySetResult(values.ToArray());
            }
        }

        private string ValueOf(PICLProperty property)
        {
            lock (_lock)
            {
                // Builds an empty response for the descriptor only to get the key it would be
                // cached under.
                return _properties.TryGetValue(new PropertyGetResponse(property, null).GUID, out var value) ? value.Value : null;
            }
        }

        #endregion

        #region Properties

        private static PICLProperty SystemProperty(string name, string propertyId)
            => new PICLProperty(name, PICLComponentIds.SystemManager, PICLGroupIds.General, propertyId, false);

        private static PICLProperty NetworkProperty(string name, string groupId, string propertyId, bool isSubscribed = false)
            => new PICLProperty(name, PICLComponentIds.NetworkConfigManager, groupId, propertyId, isSubscribed);

        /// <summary>
        /// Points the adapter descriptors at the printer's adapters, as the AllAdapters answer
        /// lists them, and the wireless settings at its wireless adapter.
        /// </summary>
        private static void AssignAdapterProperties(string adapter1, string adapter2, string wireless)
        {
            // These are static, so the adapter groups set here apply to every session in the
            // process until the next adapter list arrives.
            PICLGroupIds.Adapter1 = adapter1;
            PICLGroupIds.Adapter2 = adapter2;
            ConstPICLProperties.Adapter1MacAddress = NetworkProperty("Adapter1 Mac Address", adapter1, ConstPICLPropertyIds.MacAddress, true);
            ConstPICLProperties.Adapter1IpAddress = NetworkProperty("Adapter1 Ip Address", adapter1, ConstPICLPropertyIds.IpAddress, true);
            ConstPICLProperties.Adapter1IsDhcpEnabled = NetworkProperty("Adapter1 Is Dhcp Enabled", adapter1, ConstPICLPropertyIds.IsDhcpEnabled);
            ConstPICLProperties.Adapter1IsWireless = NetworkProperty("Adapter1 Is Wireless", adapter1, ConstPICLPropertyIds.IsWireless);
            ConstPICLProperties.Adapter1Gateway = NetworkProperty("Adapter1 Gateway", adapter1, ConstPICLPropertyIds.Gateway);
            ConstPICLProperties.Adapter1SubnetMask = NetworkProperty("Adapter1 Subnet Mask", adapter1, ConstPICLPropertyIds.SubnetMask);
            ConstPICLProperties.Adapter1Ssid = NetworkProperty("Adapter1 Ssid", adapter1, ConstPICLPropertyIds.Ssid, true);
            ConstPICLProperties.Adapter1EnableWirelessNetwork = NetworkProperty("Adapter1 Enable Wireless Network", adapter1, ConstPICLPropertyIds.EnableWirelessNetwork, true);
            ConstPICLProperties.Adapter1WirelessFirmwareVersion = NetworkProperty("Adapter1 Wireless Firmware Version", adapter1, ConstPICLPropertyIds.WirelessFirmwareVersion, true);
            ConstPICLProperties.Adapter1IsConnected = NetworkProperty("Adapter1 Is Connected", adapter1, ConstPICLPropertyIds.IsConnected, true);
            ConstPICLProperties.Adapter1SubmitConfig = NetworkProperty("Adapter1 Submit Config", adapter1, ConstPICLPropertyIds.SubmitConfig);
            ConstPICLProperties.Adapter2MacAddress = NetworkProperty("Adapter2 Mac Address", adapter2, ConstPICLPropertyIds.MacAddress, true);
            ConstPICLProperties.Adapter2IpAddress = NetworkProperty("Adapter2 Ip Address", adapter2, ConstPICLPropertyIds.IpAddress, true);
            ConstPICLProperties.Adapter2IsDhcpEnabled = NetworkProperty("Adapter2 Is Dhcp Enabled", adapter2, ConstPICLPropertyIds.IsDhcpEnabled);
            ConstPICLProperties.Adapter2IsWireless = NetworkProperty("Adapter2 Is Wireless", adapter2, ConstPICLPropertyIds.IsWireless);
            ConstPICLProperties.Adapter2Gateway = NetworkProperty("Adapter2 Gateway", adapter2, ConstPICLPropertyIds.Gateway);
            ConstPICLProperties.Adapter2SubnetMask = NetworkProperty("Adapter2 Subnet Mask", adapter2, ConstPICLPropertyIds.SubnetMask);
            ConstPICLProperties.Adapter2Ssid = NetworkProperty("Adapter2 Ssid", adapter2, ConstPICLPropertyIds.Ssid, true);
            ConstPICLProperties.Adapter2EnableWirelessNetwork = NetworkProperty("Adapter2 Enable Wireless Network", adapter2, ConstPICLPropertyIds.EnableWirelessNetwork, true);
            ConstPICLProperties.Adapter2WirelessFirmwareVersion = NetworkProperty("Adapter2 Wireless Firmware Version", adapter2, ConstPICLPropertyIds.WirelessFirmwareVersion, true);
            ConstPICLProperties.Adapter2IsConnected = NetworkProperty("Adapter2 Is Connected", adapter2, ConstPICLPropertyIds.IsConnected, true);
            ConstPICLProperties.Adapter2SubmitConfig = NetworkProperty("Adapter2 Submit Config", adapter2, ConstPICLPropertyIds.SubmitConfig);
            ConstPICLProperties.Authentication = NetworkProperty("Authentication", wireless, ConstPICLPropertyIds.Authentication);
            ConstPICLProperties.Encryption = NetworkProperty("Encryption", wireless, ConstPICLPropertyIds.Encryption);
            ConstPICLProperties.IsEnterpriseNetwork = NetworkProperty("Is Enterprise Network", wireless, ConstPICLPropertyIds.IsEnterpriseNetwork);
            ConstPICLProperties.ServerCertificateFileName = NetworkProperty("Server Certificate File Name", wireless, ConstPICLPropertyIds.ServerCertificateFileName);
            ConstPICLProperties.ClientCertificateFileName = NetworkProperty("Client Certificate File Name", wireless, ConstPICLPropertyIds.ClientCertificateFileName);
            ConstPICLProperties.ClientKeyFileName = NetworkProperty("Client Key File Name", wireless, ConstPICLPropertyIds.ClientKeyFileName);
            ConstPICLProperties.ExtensibleAuthenticationProtocol = NetworkProperty("Extensible Authentication Protocol", wireless, ConstPICLPropertyIds.ExtensibleAuthenticationProtocol);
            ConstPICLProperties.KeyInPlainText = NetworkProperty("Key In Plain Text", wireless, ConstPICLPropertyIds.KeyInPlainText);
            ConstPICLProperties.EAPUserName = NetworkProperty("EAP User Name", wireless, ConstPICLPropertyIds.EAPUserName);
            ConstPICLProperties.SubmitScan = NetworkProperty("Submit Scan", wireless, ConstPICLPropertyIds.SubmitScan);
            ConstPICLProperties.ScanComplete = NetworkProperty("Scan Complete", wireless, ConstPICLPropertyIds.ScanComplete);
            ConstPICLProperties.EnableWirelssNetworkComplete = NetworkProperty("Enable Wireless Network Complete", wireless, ConstPICLPropertyIds.EnableWirelessNetworkComplete, true);
            ConstPICLProperties.SubmitWirelssConfig = NetworkProperty("Submit Wireless Config", wireless, ConstPICLPropertyIds.SubmitWirelessConfig);
            ConstPICLProperties.WirelessConnectionStatus = NetworkProperty("Wireless Connection Status", wireless, ConstPICLPropertyIds.WirelessConnectionStatus, true);
            ConstPICLProperties.DisconnectWirelessNetwork = NetworkProperty("Disconnect Wireless Network", wireless, ConstPICLPropertyIds.DisconnectWirelessNetwork);
            ConstPICLProperties.Enable2_4GHzNetwork = NetworkProperty("Enable 2.4GHz Network", wireless, ConstPICLPropertyIds.Enable2_4GHzNetwork);
            ConstPICLProperties.Enable5GHzNetwork = NetworkProperty("Enable 5GHz Network", wireless, ConstPICLPropertyIds.Enable5GHzNetwork);
        }

        /// <summary>
        /// The descriptor's property on the chosen adapter.
        /// </summary>
        private static PICLProperty OnAdapter(PICLProperty property, bool adapter1)
            => NetworkProperty(property.Name, adapter1 ? PICLGroupIds.Adapter1 : PICLGroupIds.Adapter2, property.PropertyId, property.IsSubscribed);

        /// <summary>
        /// The wireless group is read from Authentication's descriptor, since
        /// AssignAdapterProperties places it on the wireless adapter. The rebuilt descriptor is not
        /// subscribed.
        /// </summary>
        private static PICLProperty WirelessAdapterProperty(PICLProperty property)
            => NetworkProperty(property.Name, ConstPICLProperties.Authentication.GroupId, property.PropertyId);

        private static PICLProperty IsValidProperty(bool isPassword)
            => isPassword ? ConstPICLProperties.PasswordIsValid : ConstPICLProperties.RecoveryPasscodeIsValid;

        /// <summary>
        /// The network's name and security, which also assign the Ssid descriptors to it.
        /// </summary>
        private static PICLProperty[] SsidParameters(string ssidGroup)
        {
            // The SSID name descriptor is built fresh each call, while the three security
            // descriptors are stored as statics.
            ConstPICLProperties.SsidAuthentication = NetworkProperty("SSID Authentication", ssidGroup, ConstPICLPropertyIds.Authentication);
            ConstPICLProperties.SsidEncryption = NetworkProperty("SSID Encryption", ssidGroup, ConstPICLPropertyIds.Encryption);
            ConstPICLProperties.SsidIsEnterpriseNetwork = NetworkProperty("SSID Is Enterprise Network", ssidGroup, ConstPICLPropertyIds.IsEnterpriseNetwork);
            return new[]
            {
                NetworkProperty("SSID", ssidGroup, ConstPICLPropertyIds.Ssid), ConstPICLProperties.SsidAuthentication,
                ConstPICLProperties.SsidEncryption, ConstPICLProperties.SsidIsEnterpriseNetwork
            };
        }

        private static PICLProperty[] SsidBandParameters(string ssidGroup)
        {
            // These overwrite the static band descriptors as well.
            ConstPICLProperties.SsidIs2_4GhzNetwork = NetworkProperty("SSID Is 2.4GHz Network", ssidGroup, ConstPICLPropertyIds.Is2_4GHzNetwork);
            ConstPICLProperties.SsidIs5GhzNetwork = NetworkProperty("SSID Is 5GHz Network", ssidGroup, ConstPICLPropertyIds.Is5GHzNetwork);
            return new[] { ConstPICLProperties.SsidIs2_4GhzNetwork, ConstPICLProperties.SsidIs5GhzNetwork };
        }

        /// <summary>
        /// The adapter's current network and the settings it was joined with.
        /// </summary>
        private static PICLProperty[] WifiParameters(bool adapter1)
        {
            // Every descriptor, the wireless-only ones included, is moved onto the chosen
            // adapter's group. Callers find the answers by PropertyId, so the order here doesn't
            // matter.
            return new[]
            {
                ConstPICLProperties.Adapter1Ssid, ConstPICLProperties.Authentication, ConstPICLProperties.Encryption,
                ConstPICLProperties.IsEnterpriseNetwork, ConstPICLProperties.ExtensibleAuthenticationProtocol, ConstPICLProperties.EAPUserName,
                ConstPICLProperties.ServerCertificateFileName, ConstPICLProperties.ClientCertificateFileName, ConstPICLProperties.ClientKeyFileName,
                ConstPICLProperties.Enable2_4GHzNetwork, ConstPICLProperties.Enable5GHzNetwork, ConstPICLProperties.Adapter1EnableWirelessNetwork,
                ConstPICLProperties.Adapter1IsConnected
            }.Select(property => OnAdapter(property, adapter1)).ToArray();
        }

        #endregion

        #region Requests

        private static IEnumerable<PropertySetRequest> Set(params (PICLProperty Property, object Value)[] values)
        {
            // Booleans become lowercase "true"/"false" instead of the "True" that ToString gives.
            // Other values use ToString, and null stays null. Example: (PortNumber, 9100) sends
            // "9100".
            return values.Select(value => new PropertySetRequest(value.Property, value.Value is bool flag ? (flag ? "true" : "false") : value.Value?.ToString())).ToList();
        }

        /// <summary>
        /// Each setting goes to the chosen adapter, and the submit flag comes last, after the
        /// values.
        /// </summary>
        public IEnumerable<PropertySetRequest> GetUpdateNetworkSettingsRequest(bool adapter1, bool isDhcpEnabled, string ipAddress, string gateway, string subnetMask) => Set(
            (OnAdapter(ConstPICLProperties.Adapter1IsDhcpEnabled, adapter1), isDhcpEnabled), (OnAdapter(ConstPICLProperties.Adapter1IpAddress, adapter1), ipAddress),
            (OnAdapter(ConstPICLProperties.Adapter1Gateway, adapter1), gateway), (OnAdapter(ConstPICLProperties.Adapter1SubnetMask, adapter1), subnetMask),
            (OnAdapter(ConstPICLProperties.Adapter1SubmitConfig, adapter1), true));

        public IEnumerable<PropertySetRequest> GetUpdateOtherSettingsRequest(int portNumber) => Set((ConstPICLProperties.PortNumber, portNumber));

        public IEnumerable<PropertySetRequest> GetUpdatePasswordRequest(bool adminPasswordEnabled, string password)
            => Set((ConstPICLProperties.AdminPasswordEnabled, adminPasswordEnabled), (ConstPICLProperties.ClearTextAdminPassword, password));

        public IEnumerable<PropertySetRequest> GetUpdateUsbHostPortEnabledRequest(bool usbHostPortEnabled) => Set((ConstPICLProperties.UsbMassStorageEnabled, usbHostPortEnabled));

        public IEnumerable<PropertySetRequest> GetUpdateYBFileRequest() => Set((ConstPICLProperties.FileUpdateNewYBdata, true));

        public IEnumerable<PropertySetRequest> GetSetEnableJobLoggingRequest(bool enable) => Set((ConstPICLProperties.EnableJobLogging, enable));

        public IEnumerable<PropertySetRequest> GetUpdatePrintingIsStoppedRequest(bool printIsStopped) => Set((ConstPICLProperties.PrintingIsStopped, printIsStopped));

        /// <summary>
        /// The Bluetooth password is the owner key the printer pairs with.
        /// </summary>
        public IEnumerable<PropertySetRequest> GetUpdateBluetoothSettingsRequest(bool bluetoothEnabled, bool bluetoothButtonEnabled, string password) => Set(
            (ConstPICLProperties.IsBluetoothEnabled, bluetoothEnabled), (ConstPICLProperties.BluetoothButtonEnabled, bluetoothButtonEnabled),
            (ConstPICLProperties.BluetoothSetOwner, password));

        public IEnumerable<PropertySetRequest> GetDisableBluetoothPasswordRequest() => Set((ConstPICLProperties.BluetoothTriggerForgetOwner, true));

        public IEnumerable<PropertySetRequest> GetSetUpgradeHeaderJsonSettingsRequest(string header) => Set((ConstPICLProperties.UpgradeHeaderJson, header));

        public IEnumerable<PropertySetRequest> GetSetTriggerFirmwareUpgradeSettingsRequest() => Set((ConstPICLProperties.TriggerFirmwareUpgrade, true));

        public IEnumerable<PropertySetRequest> GetSetBandSettingsRequest(bool enable2_4ghz, bool enable5ghz, bool adapter1) => Set(
            (OnAdapter(ConstPICLProperties.Enable2_4GHzNetwork, adapter1), enable2_4ghz), (OnAdapter(ConstPICLProperties.Enable5GHzNetwork, adapter1), enable5ghz));

        /// <summary>
        /// The Wi-Fi key is sent as plain text in the KeyInPlainText property of the chosen
        /// adapter.
        /// </summary>
        public IEnumerable<PropertySetRequest> GetSetWifiPasswordSettingsRequest(string password, bool adapter1) => Set((OnAdapter(ConstPICLProperties.KeyInPlainText, adapter1), password));

        public IEnumerable<PropertySetRequest> GetDisconnectWirelessNetworkSettingsRequest(bool adapter1) => Set((OnAdapter(ConstPICLProperties.DisconnectWirelessNetwork, adapter1), true));

        public IEnumerable<PropertySetRequest> GetZplSettingsRequest(int dpi, string zplControlPrefix, string zplDelimiterCharacter, string zplFormatPrefix) => Set(
            (ConstPICLProperties.ZplEmulatedDpi, dpi), (ConstPICLProperties.ZplControlPrefix, zplControlPrefix),
            (ConstPICLProperties.ZplDelimiterCharacter, zplDelimiterCharacter), (ConstPICLProperties.ZplFormatPrefix, zplFormatPrefix));

        /// <summary>
        /// The enable flag is addressed to the chosen adapter rather than always to the first one.
        /// </summary>
        public IEnumerable<PropertySetRequest> GetEnableWirelessNetworkRequest(bool adapter1, bool isEnabled) => Set((OnAdapter(ConstPICLProperties.Adapter1EnableWirelessNetwork, adapter1), isEnabled));

        /// <summary>
        /// Resets the scan-complete flag to false on the chosen adapter.
        /// </summary>
        public IEnumerable<PropertySetRequest> GetClearScanRequest(bool adapter1) => Set((OnAdapter(ConstPICLProperties.ScanComplete, adapter1), false));

        /// <summary>
        /// Starts a scan on the chosen adapter.
        /// </summary>
        public IEnumerable<PropertySetRequest> GetSsidScanRequest(bool adapter1) => Set((OnAdapter(ConstPICLProperties.SubmitScan, adapter1), true));

        /// <summary>
        /// Every connection setting goes to the chosen adapter. Unused ones go as null, and the
        /// submit flag comes last.
        /// </summary>
        public IEnumerable<PropertySetRequest> GetUpdateWifiConnectionRequest(bool adapter1, string selectedNetwork, string authentication, string encryption, bool isEnterpriseNetwork,
            string extensibleAuthenticationProtocol, string serverCertificateFileName, string clientCertificateFileName, string clientKeyFileName, string user, string password) => Set(
            (OnAdapter(ConstPICLProperties.Adapter1Ssid, adapter1), selectedNetwork), (OnAdapter(ConstPICLProperties.Authentication, adapter1), authentication),
            (OnAdapter(ConstPICLProperties.Encryption, adapter1), encryption), (OnAdapter(ConstPICLProperties.IsEnterpriseNetwork, adapter1), isEnterpriseNetwork),
            (OnAdapter(ConstPICLProperties.ExtensibleAuthenticationProtocol, adapter1), extensibleAuthenticationProtocol),
            (OnAdapter(ConstPICLProperties.ServerCertificateFileName, adapter1), serverCertificateFileName),
            (OnAdapter(ConstPICLProperties.ClientCertificateFileName, adapter1), clientCertificateFileName),
            (OnAdapter(ConstPICLProperties.ClientKeyFileName, adapter1), clientKeyFileName), (OnAdapter(ConstPICLProperties.EAPUserName, adapter1), user),
            (OnAdapter(ConstPICLProperties.KeyInPlainText, adapter1), password), (OnAdapter(ConstPICLProperties.SubmitWirelssConfig, adapter1), true));

        /// <summary>
        /// The time goes in the order the SetTime descriptor's name gives: dd:mm:yyyy:HH:MM:SS.
        /// </summary>
        public IEnumerable<PropertySetRequest> GetUpdateDateTimeRequest(DateTime dateTime, int timeZone)
            => Set((ConstPICLProperties.SetTime, dateTime.ToString("dd:MM:yyyy:HH:mm:ss")), (ConstPICLProperties.TimeZone, timeZone));

        public IEnumerable<PropertySetRequest> GetPrintDiagnosticsLabelRequest() => Set((ConstPICLProperties.ZplPrintConfigurationLabel, true));

        public IEnumerable<PropertySetRequest> GetUpdatePrinterSettingsRequest(string printerName, string printerLocation, int tearOffAdjust, int userXOffset, int userYOffset,
            int measurementUnit, int userDensityAdjustment, bool rotatePage, bool zplLandscapeMode) => Set(
            (ConstPICLProperties.PrinterNetworkIdentifier, printerName), (ConstPICLProperties.PrinterLocation, printerLocation),
            (ConstPICLProperties.TearOffAdjust, tearOffAdjust), (ConstPICLProperties.UserXOffset, userXOffset), (ConstPICLProperties.UserYOffset, userYOffset),
            (ConstPICLProperties.MeasurementUnit, measurementUnit), (ConstPICLProperties.UserDensityAdjustment, userDensityAdjustment),
            (ConstPICLProperties.RotatePage, rotatePage), (ConstPICLProperties.ZplLandscapeMode, zplLandscapeMode));

        public IEnumerable<PropertySetRequest> GetIdentifyPrinterRequest() => Set((ConstPICLProperties.IdentifyPrinter, true));

        public IEnumerable<PropertySetRequest> GetSalesDemoLabelRequest(string text) => Set((ConstPICLProperties.SalesDemoLabel, text));

        public IEnumerable<PropertySetRequest> GetSetPrinterLanguageRequest(string language) => Set((ConstPICLProperties.ChangePrinterLanguage, language));

        public IEnumerable<PropertySetRequest> GetTriggerSystemRebootRequest() => Set((ConstPICLProperties.TriggerSystemReboot, true));

        public IEnumerable<PropertySetRequest> DismissMessage() => Set((ConstPICLProperties.OkButtonAcknowledged, true));

        public IEnumerable<PropertySetRequest> GetConfigFileUpdateAvailableRequest() => Set((ConstPICLProperties.ConfigFileUpdateAvailable, true));

        /// <summary>
        /// isPassword picks the password input; otherwise the recovery passcode input is used.
        /// </summary>
        public IEnumerable<PropertySetRequest> GetValidatePasswordCommand(string password, bool isPassword)
            => Set((isPassword ? ConstPICLProperties.PasswordInputToValidate : ConstPICLProperties.PasscodeInputToValidate, password));

        public IEnumerable<PropertySetRequest> GetRefreshUserFilesSpaceCommand() => Set((ConstPICLProperties.RefreshUserFilesSpace, true));

        /// <summary>
        /// Adds the interface the session was started for, such as "Interface Bluetooth".
        /// </summary>
        public IEnumerable<PropertySetRequest> GetInitInterfaceCommand() => Set((ConstPICLProperties.AddInterface, InterfacePrefix + _passwordInterface));

        #endregion
    }
}
