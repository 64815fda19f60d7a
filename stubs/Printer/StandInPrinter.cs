// Stand-in printer (a device): keeps its properties and files and answers PICL as the app's
// code expects, printing what it receives. It is not a real printer: it prints nothing.
using System.Text;
using System.Text.Json;
using GARVARO.MonitoringEngine;
using K4os.Compression.LZ4;
using GARVARO.MonitoringEngine.Protocol.PICL;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace StandIn.Printer;

public class StandInPrinter
{
    public const string WiredAdapter = "5D0C1C2A-7E5B-4C1F-9A51-0E7C4B1D2A10";
    public const string WirelessAdapter = "A4B2E6F1-3C8D-4E2A-B7F0-1D9C5A3E6B21";
    public const string ArchivedAnalytics = "/Store/Analytics/Archived";
    public const string CertificateFolder = "/Store/Certificates";

    /// <summary>
    /// A network in the printer's reach: its group id, name, security and bands, and the
    /// password (or, for an enterprise network, the user's password) it takes.
    /// </summary>
    public record WirelessNetwork(string Group, string Ssid, string Authentication, string Encryption, bool Enterprise, bool Band2_4, bool Band5, string Password);

    public List<WirelessNetwork> Networks { get; } = new()
    {
        new("F1E2D3C4-0001-4A5B-9C8D-7E6F5A4B3C21", "Lab-WiFi", "WPA2-PSK", "AES", false, true, true, "labpass123"),
        new("F1E2D3C4-0002-4A5B-9C8D-7E6F5A4B3C21", "Guest", "Open", "None", false, true, false, null),
        new("F1E2D3C4-0003-4A5B-9C8D-7E6F5A4B3C21", "Corp-Secure", "WPA2-Enterprise", "AES", true, false, true, "corppass"),
    };
    private const long UserFilesCapacity = 64 * 1024 * 1024;

    private readonly object _lock = new();
    private readonly OrderedDictionary<string, (PICLProperty Property, string Value)> _properties = new();
    private readonly SortedDictionary<string, byte[]> _files = new(StringComparer.Ordinal);
    private readonly List<PrinterLink> _links = new();
    private readonly List<string> _history = new();
    private StringBuilder _jobLog;
    private string _lastLabelLibrary;
    private int _archives;

    static StandInPrinter()
    {
        // The session assigns the descriptors the protocol leaves to run time; the printer uses
        // the same ones.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GARVARO.MonitoringEngine.Protocol.BMP.ServiceSession).TypeHandle);
        _descriptorNames = typeof(ConstPICLProperties).GetFields()
            .Where(field => field.FieldType == typeof(PICLProperty)).Select(field => (PICLProperty)field.GetValue(null))
            .Where(property => property.PropertyId != null).GroupBy(property => property.PropertyId).ToDictionary(group => group.Key, group => group.First().Name);
    }

    public StandInPrinter(string name = "LP-400 Lab")
    {
        Name = name;
        LoadDefaults();
    }

    public string Name { get; }

    /// <summary>
    /// The model, from the name the printer was made with.
    /// </summary>
    public string Model => PE.PrinterServices.PrinterData.PrinterDataList.FirstOrDefault(data => Name.Contains(data.DriverName))?.DriverName;

    /// <summary>
    /// The largest update package the printer has room to install.
    /// </summary>
    public long UpgradeMemory { get; set; } = 32 * 1024 * 1024;
    public string AdminPassword { get; set; } = "1234";
    public string RecoveryPasscode { get; set; } = "RECOVER-42";

    /// <summary>
    /// Where the printer prints what it receives; the console unless set.
    /// </summary>
    public TextWriter Log { get; set; } = Console.Out;

    public List<byte[]> PrintJobs { get; } = new();

    public IReadOnlyList<string> History
    {
        get { lock (_history) return _history.ToList(); }
    }

    public void Write(string line)
    {
        lock (_history) _history.Add(line);
        _jobLog?.AppendLine($"{DateTime.Now:HH:mm:ss} {line}");
        Log?.WriteLine($"printer {Name}: {line}");
    }

    /// <summary>
    /// Keeps a job log as an archived analytics file, LZ4-compressed as the printer stores them.
    /// </summary>
    public string Archive(string text)
    {
        var path = $"{ArchivedAnalytics}/Analytics_{++_archives:0000}.lz4";
        PutFile(path, LZ4Pickler.Pickle(Encoding.UTF8.GetBytes(text)));
        return path;
    }

    #region State

    private static PICLProperty Network(string name, string group, string propertyId)
        => new(name, PICLComponentIds.NetworkConfigManager, group, propertyId, false);

    private static string KeyOf(PICLProperty property) => new PropertyGetResponse(property, null).GUID;

    private void Add(PICLProperty property, string value) => _properties[KeyOf(property)] = (property, value);

    private void LoadDefaults()
    {
        Add(ConstPICLProperties.PrinterNetworkIdentifier, Name);
        Add(ConstPICLProperties.PrinterLocation, "Lab bench 2");
        Add(ConstPICLProperties.PrinterSerialNumber, "LP4-000042");
        Add(ConstPICLProperties.FirmwareVersion, "1.4.2");
        Add(ConstPICLProperties.FileRevisionLabelLibrary, "2024.10");
        Add(ConstPICLProperties.BleMacAddress, "00:1B:2C:3D:4E:5F");
        Add(ConstPICLProperties.BluetoothVersion, "2.1.0");
        Add(ConstPICLProperties.IsBluetoothEnabled, "true");
        Add(ConstPICLProperties.BluetoothButtonEnabled, "true");
        Add(ConstPICLProperties.SubstratePartNumber, "LL-1000-422");
        Add(ConstPICLProperties.SubstrateWidth, "1000");
        Add(ConstPICLProperties.SubstrateHeight, "500");
        Add(ConstPICLProperties.SubstrateRemainingPercent, "75");
        Add(ConstPICLProperties.SubstrateIsInvalid, "false");
        foreach (var message in new[] { ConstPICLProperties.DisplayedErrorSeverity, ConstPICLProperties.DisplayedErrorTitle,
            ConstPICLProperties.DisplayedErrorShortTitle, ConstPICLProperties.DisplayedErrorBody, ConstPICLProperties.DisplayedErrorRemedy })
        {
            Add(message, "");
        }
        Add(ConstPICLProperties.OkButtonActive, "false");
        Add(ConstPICLProperties.OkButtonAcknowledged, "false");
        Add(ConstPICLProperties.TearOffAdjust, "0");
        Add(ConstPICLProperties.TearOffAdjustMax, "120");
        Add(ConstPICLProperties.TearOffAdjustMin, "-120");
        Add(ConstPICLProperties.UserXOffset, "0");
        Add(ConstPICLProperties.UserYOffset, "0");
        Add(ConstPICLProperties.MeasurementUnit, "0");
        Add(ConstPICLProperties.UserDensityAdjustment, "0");
        Add(ConstPICLProperties.RotatePage, "false");
        Add(ConstPICLProperties.ZplLandscapeMode, "false");
        Add(ConstPICLProperties.PrintingIsStopped, "false");
        Add(ConstPICLProperties.EnableJobLogging, "false");
        Add(ConstPICLProperties.WirelessAdapterFound, "true");
        Add(ConstPICLProperties.PortNumber, "9100");
        Add(ConstPICLProperties.SystemTime, DateTime.Now.ToString("dd:MM:yyyy:HH:mm:ss"));
        Add(ConstPICLProperties.TimeZone, "0");
        Add(ConstPICLProperties.AdminPasswordEnabled, "false");
        Add(ConstPICLProperties.UserEditableSettingsLock, "false");
        Add(ConstPICLProperties.UsbMassStorageEnabled, "false");
        Add(ConstPICLProperties.UserFilesFreeSpaceInBytes, UserFilesCapacity.ToString());
        Add(ConstPICLProperties.UserFilesUsedSpaceInBytes, "0");
        Add(ConstPICLProperties.UpgradeInProgress, "false");
        Add(ConstPICLProperties.UpgradeProcessCheck, "0");
        Add(ConstPICLProperties.NoUpgradePackageFound, "false");
        Add(ConstPICLProperties.NotEnoughMemoryForUpgrade, "false");
        Add(ConstPICLProperties.UpgradeNotCompatible, "false");
        Add(ConstPICLProperties.ZplEmulatedDpi, "203");
        Add(ConstPICLProperties.ZplControlPrefix, "~");
        Add(ConstPICLProperties.ZplDelimiterCharacter, ",");
        Add(ConstPICLProperties.ZplFormatPrefix, "^");
        Add(ConstPICLProperties.LifetimeFeetPrinted, "1234");
        Add(ConstPICLProperties.LifetimeLabelsPrinted, "5678");

        Add(Network("Ethernet", PICLGroupIds.AllAdaptersGroup, WiredAdapter), "Ethernet");
        Add(Network("Wireless", PICLGroupIds.AllAdaptersGroup, WirelessAdapter), "Wireless");
        AddAdapter(WiredAdapter, "00:1B:2C:3D:4E:60", "10.0.0.20", wireless: false);
        AddAdapter(WirelessAdapter, "00:1B:2C:3D:4E:61", "10.0.1.20", wireless: true);
        Add(Network("Wireless Firmware Version", WirelessAdapter, ConstPICLPropertyIds.WirelessFirmwareVersion), "7.3.1");
        Add(Network("Enable Wireless Network", WirelessAdapter, ConstPICLPropertyIds.EnableWirelessNetwork), "true");
        Add(Network("Enable Wireless Network Complete", WirelessAdapter, ConstPICLPropertyIds.EnableWirelessNetworkComplete), "true");
        Add(Network("SSID", WirelessAdapter, ConstPICLPropertyIds.Ssid), "Lab-WiFi");
        Add(Network("Authentication", WirelessAdapter, ConstPICLPropertyIds.Authentication), "WPA2-PSK");
        Add(Network("Key In Plain Text", WirelessAdapter, ConstPICLPropertyIds.KeyInPlainText), "labpass123");
        Add(Network("Encryption", WirelessAdapter, ConstPICLPropertyIds.Encryption), "AES");
        Add(Network("Is Enterprise Network", WirelessAdapter, ConstPICLPropertyIds.IsEnterpriseNetwork), "false");
        Add(Network("Wireless Connection Status", WirelessAdapter, ConstPICLPropertyIds.WirelessConnectionStatus), "Connected");
        Add(Network("Enable 2.4GHz Network", WirelessAdapter, ConstPICLPropertyIds.Enable2_4GHzNetwork), "true");
        Add(Network("Enable 5GHz Network", WirelessAdapter, ConstPICLPropertyIds.Enable5GHzNetwork), "true");
        Add(Network("Scan Complete", WirelessAdapter, ConstPICLPropertyIds.ScanComplete), "false");

        Add(ConstPICLProperties.CertificateStore, CertificateFolder);
        _files[CertificateFolder + "/corp-ca.pem"] = Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\nCA\n-----END CERTIFICATE-----\n");
        _files[CertificateFolder + "/printer.pem"] = Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\nCLIENT\n-----END CERTIFICATE-----\n");
        _files[CertificateFolder + "/printer.key"] = Encoding.ASCII.GetBytes("-----BEGIN PRIVATE KEY-----\nKEY\n-----END PRIVATE KEY-----\n");
        Archive("job 1: 12 labels printed\n");
        Archive("job 2: 3 labels printed\n");
    }

    private void AddAdapter(string group, string mac, string ip, bool wireless)
    {
        Add(Network("Mac Address", group, ConstPICLPropertyIds.MacAddress), mac);
        Add(Network("Ip Address", group, ConstPICLPropertyIds.IpAddress), ip);
        Add(Network("Is Dhcp Enabled", group, ConstPICLPropertyIds.IsDhcpEnabled), "true");
        Add(Network("Is Wireless", group, ConstPICLPropertyIds.IsWireless), wireless ? "true" : "false");
        Add(Network("Gateway", group, ConstPICLPropertyIds.Gateway), "10.0.0.1");
        Add(Network("Subnet Mask", group, ConstPICLPropertyIds.SubnetMask), "255.255.255.0");
        Add(Network("Is Connected", group, ConstPICLPropertyIds.IsConnected), "true");
    }

    /// <summary>
    /// The property's current value, or null when the printer has no such property.
    /// </summary>
    public string Get(PICLProperty property)
    {
        lock (_lock)
        {
            return _properties.TryGetValue(KeyOf(property), out var entry) ? entry.Value : null;
        }
    }

    /// <summary>
    /// Changes properties as the printer itself would, and tells the apps that subscribed, all in
    /// one notice.
    /// </summary>
    public void Set(PICLProperty property, string value) => Set((property, value));

    public void Set(params (PICLProperty Property, string Value)[] values)
    {
        lock (_lock)
        {
            Notify(values.SelectMany(item => Change(item.Property, item.Value)).ToList());
        }
    }

    /// <summary>
    /// Shows a message on the printer (severity Error, Warning, Info or Question), with an OK
    /// button when it waits for the user.
    /// </summary>
    public void ShowMessage(string severity, string title, string body, string remedy, bool okButton)
    {
        Write($"shows {severity} message: {title}");
        Set((ConstPICLProperties.DisplayedErrorSeverity, severity), (ConstPICLProperties.DisplayedErrorTitle, title),
            (ConstPICLProperties.DisplayedErrorShortTitle, title), (ConstPICLProperties.DisplayedErrorBody, body),
            (ConstPICLProperties.DisplayedErrorRemedy, remedy), (ConstPICLProperties.OkButtonActive, okButton ? "true" : "false"));
    }

    private List<PropertyGetResponse> Change(PICLProperty property, string value)
    {
        var key = KeyOf(property);
        if (_properties.TryGetValue(key, out var entry))
        {
            if (entry.Value == value)
            {
                return new();
            }
            property = entry.Property;
        }
        _properties[key] = (property, value);
        return new() { new PropertyGetResponse(property, value) };
    }

    public byte[] GetFile(string path)
    {
        lock (_lock)
        {
            return _files.TryGetValue(path, out var content) ? content : null;
        }
    }

    public void PutFile(string path, byte[] content)
    {
        lock (_lock)
        {
            _files[path] = content;
        }
    }

    public IReadOnlyList<string> FilePaths
    {
        get { lock (_lock) return _files.Keys.ToList(); }
    }

    private static readonly Dictionary<string, string> _descriptorNames;

    private string NameOf(string key)
    {
        return _properties.TryGetValue(key, out var entry) && entry.Property.Name != null ? entry.Property.Name
            : _descriptorNames.GetValueOrDefault(key.Substring(key.LastIndexOf('/') + 1), key);
    }

    #endregion

    #region Links

    public void Attach(PrinterLink link)
    {
        lock (_lock) _links.Add(link);
    }

    public void Detach(PrinterLink link)
    {
        lock (_lock) _links.Remove(link);
        link.Close();
    }

    /// <summary>
    /// The session that owns the printer over Bluetooth; only it may connect.
    /// </summary>
    public Guid? Owner { get; private set; }

    public int BluetoothConnections
    {
        get { lock (_lock) return _links.OfType<BleLink>().Count(); }
    }

    /// <summary>
    /// A session id written to its characteristic: the empty guid clears ownership, another
    /// guid claims it. Returns the status: 0 granted, 1 refused because another session owns the
    /// printer.
    /// </summary>
    public int WriteSessionId(PrinterLink link, byte[] value)
    {
        var session = new Guid(value.AsSpan(0, 16));
        lock (_lock)
        {
            if (session == Guid.Empty)
            {
                Owner = null;
                Write("<- session id cleared: no owner");
                return 0;
            }
            if (Owner != null && Owner != session)
            {
                Write($"<- session {session} refused: owned by {Owner}");
                return 1;
            }
            Owner = link.SessionId = session;
            Write($"<- session {session} owns the printer");
            return 0;
        }
    }

    /// <summary>
    /// Another phone takes the printer over: the session passes to it and the Bluetooth
    /// connections of other sessions drop.
    /// </summary>
    public void SeizeOwnership(Guid session)
    {
        lock (_lock)
        {
            Owner = session;
            Write($"ownership seized by {session}");
        }
        DropBluetoothConnections(link => link.SessionId != session);
    }

    /// <summary>
    /// The Bluetooth connections drop, as when the printer goes out of range for a moment.
    /// </summary>
    public void DropBluetoothConnections(Func<PrinterLink, bool> which = null)
    {
        List<BleLink> dropped;
        lock (_lock)
        {
            dropped = _links.OfType<BleLink>().Where(link => which?.Invoke(link) ?? true).ToList();
        }
        foreach (var link in dropped)
        {
            Detach(link);
            link.Dropped?.Invoke();
        }
    }

    private static void Reply(PrinterLink link, JSONPICLObject message)
        => link.Send(message.ToPacket(PacketIdentiferGUID.JSONIdentifierGUID));

    /// <summary>
    /// Sends the changed values to every link that subscribed to them.
    /// </summary>
    private void Notify(List<PropertyGetResponse> changed)
    {
        if (changed.Count == 0)
        {
            return;
        }
        foreach (var link in _links)
        {
            var subscribed = changed.Where(value => link.Subscriptions.Contains(value.GUID)
                || link.Subscriptions.Contains($"{value.ComponentId}/{value.GroupId}/")).ToList();
            if (subscribed.Count > 0)
            {
                Reply(link, new JSONPICLObject { PropertyChangeNotices = subscribed });
            }
        }
    }

    private List<PropertyGetResponse> Matching(PICLProperty requested)
    {
        return _properties.Values.Select(entry => new PropertyGetResponse(entry.Property, entry.Value))
            .Where(value => value.EqualTo(requested)).ToList();
    }

    #endregion

    #region Messages

    public void Receive(PrinterLink link, JSONPICLObject message)
    {
        lock (_lock)
        {
            if (message.BootRequest != null)
            {
                var boot = message.BootRequest;
                Write($"<- boot{(boot.DriverName == null ? "" : $" from {boot.DriverName}")}{(boot.PasswordInterface == null ? "" : $" over {boot.PasswordInterface}")}");
                var properties = new JSONPICLObject
                {
                    BootProperties = _properties.Values.Select(entry => new PropertyGetResponse(entry.Property, entry.Value)).ToList()
                }.ToPacket(PacketIdentiferGUID.JSONIdentifierGUID);
                link.Send(link.CompressBootProperties ? PrinterLink.Compress(properties) : properties);
            }
            if (message.PropertyGetRequests != null)
            {
                Reply(link, new JSONPICLObject
                {
                    RequestId = message.RequestId,
                    PropertyGetResponses = message.PropertyGetRequests.SelectMany(Matching).ToList()
                });
            }
            if (message.PropertySubscribeRequests != null)
            {
                Write($"<- subscribe to {message.PropertySubscribeRequests.Count} properties");
                foreach (var property in message.PropertySubscribeRequests)
                {
                    link.Subscriptions.Add(KeyOf(property));
                }
                Reply(link, new JSONPICLObject { PropertyChangeNotices = message.PropertySubscribeRequests.SelectMany(Matching).ToList() });
            }
            if (message.PropertySetRequests != null)
            {
                ApplySets(link, message.PropertySetRequests);
            }
            if (message.DirectoryBrowseRequest != null)
            {
                var location = message.DirectoryBrowseRequest.Location.TrimEnd('/') + "/";
                Write($"<- browse {location}");
                Reply(link, new JSONPICLObject
                {
                    DirectoryBrowseResponse = new DirectoryBrowseResponse
                    {
                        Location = message.DirectoryBrowseRequest.Location,
                        DirectoryFiles = _files.Keys.Where(path => path.StartsWith(location, StringComparison.Ordinal))
                            .Select(path => location + path.Substring(location.Length).Split('/')[0]).Distinct().ToList()
                    }
                });
            }
            if (message.Upload != null)
            {
                SendFile(link, message.Upload);
            }
            if (message.Delete != null)
            {
                Write(_files.Remove(message.Delete.FileName) ? $"<- deleted {message.Delete.FileName}" : $"<- delete of missing {message.Delete.FileName}");
            }
        }
    }

    private void SendFile(PrinterLink link, FileUpload upload)
    {
        if (!_files.TryGetValue(upload.FileName, out var content))
        {
            Write($"<- upload of missing {upload.FileName}");
            Reply(link, new JSONPICLObject { Upload = new FileUpload { FileName = upload.FileName } });
            return;
        }
        Write($"<- upload {upload.FileName}: sending {content.Length} bytes");
        var header = new JSONPICLObject { Upload = new FileUpload { FileName = upload.FileName, Lock = upload.Lock, Size = content.Length } };
        link.Send(header.ToPacket(PacketIdentiferGUID.JSONFileTransferGUID));
        link.Send(content);
    }

    /// <summary>
    /// Applies the values, runs what they set off, and answers with the values set and the
    /// ones they changed.
    /// </summary>
    private void ApplySets(PrinterLink link, List<PropertySetRequest> requests)
    {
        var changed = new List<PropertyGetResponse>();
        foreach (var request in requests)
        {
            var property = new PICLProperty(null, request.ComponentId, request.GroupId, request.PropertyId, false);
            var key = KeyOf(property);
            Write($"<- set {NameOf(key)} = {request.Value}");
            changed.AddRange(Change(property, request.Value));
        }
        var effects = requests.SelectMany(React).ToList();
        Reply(link, new JSONPICLObject
        {
            PropertyGetResponses = requests.Select(request => new PropertyGetResponse
            {
                ComponentId = request.ComponentId, GroupId = request.GroupId, PropertyId = request.PropertyId, Value = request.Value
            }).Concat(effects).ToList()
        });
        Notify(changed.Concat(effects).ToList());
    }

    private bool Is(PropertySetRequest request, PICLProperty property)
        => new PropertyGetResponse { ComponentId = request.ComponentId, GroupId = request.GroupId, PropertyId = request.PropertyId }.EqualTo(property);

    /// <summary>
    /// What the printer does when a value is set: dismissing the message, checking a password,
    /// measuring its user files, setting its clock.
    /// </summary>
    private List<PropertyGetResponse> React(PropertySetRequest request)
    {
        var changed = new List<PropertyGetResponse>();
        if (Is(request, ConstPICLProperties.OkButtonAcknowledged) && request.Value == "true")
        {
            foreach (var message in new[] { ConstPICLProperties.DisplayedErrorSeverity, ConstPICLProperties.DisplayedErrorTitle,
                ConstPICLProperties.DisplayedErrorShortTitle, ConstPICLProperties.DisplayedErrorBody, ConstPICLProperties.DisplayedErrorRemedy })
            {
                changed.AddRange(Change(message, ""));
            }
            changed.AddRange(Change(ConstPICLProperties.OkButtonActive, "false"));
            changed.AddRange(Change(ConstPICLProperties.OkButtonAcknowledged, "false"));
        }
        else if (Is(request, ConstPICLProperties.PasswordInputToValidate))
        {
            changed.AddRange(Change(ConstPICLProperties.PasswordIsValid, request.Value == AdminPassword ? "true" : "false"));
            if (request.Value == AdminPassword)
            {
                changed.AddRange(Change(ConstPICLProperties.UserEditableSettingsLock, "false"));
            }
        }
        else if (Is(request, ConstPICLProperties.PasscodeInputToValidate))
        {
            changed.AddRange(Change(ConstPICLProperties.RecoveryPasscodeIsValid, request.Value == RecoveryPasscode ? "true" : "false"));
        }
        else if (Is(request, ConstPICLProperties.RefreshUserFilesSpace))
        {
            long used = _files.Where(file => !file.Key.StartsWith("/Store/Analytics/")).Sum(file => (long)file.Value.Length);
            changed.AddRange(Change(ConstPICLProperties.UserFilesUsedSpaceInBytes, used.ToString()));
            changed.AddRange(Change(ConstPICLProperties.UserFilesFreeSpaceInBytes, (UserFilesCapacity - used).ToString()));
        }
        else if (Is(request, ConstPICLProperties.SetTime))
        {
            changed.AddRange(Change(ConstPICLProperties.SystemTime, request.Value));
        }
        else if (Is(request, ConstPICLProperties.EnableJobLogging))
        {
            LogJobs(request.Value == "true");
        }
        else if (Is(request, ConstPICLProperties.TriggerFirmwareUpgrade) && request.Value == "true")
        {
            var header = JsonSerializer.Deserialize<JsonElement>(Get(ConstPICLProperties.UpgradeHeaderJson) ?? "{}");
            changed.AddRange(Upgrade(header.TryGetProperty("FileName", out var file) && header.TryGetProperty("Location", out var location)
                ? $"{location.GetString().TrimEnd('/')}/{file.GetString()}" : null, true));
        }
        else if (Is(request, ConstPICLProperties.FileUpdateNewYBdata) && request.Value == "true")
        {
            changed.AddRange(Upgrade(_lastLabelLibrary, false));
        }
        else if (request.GroupId == WirelessAdapter)
        {
            changed.AddRange(Wireless(request));
        }
        return changed;
    }

    /// <summary>
    /// Installs the package: a missing one, one too large for the printer's memory, or one for
    /// another model or kind sets the matching error flag; otherwise the printer reports the
    /// package's version as its firmware (or label library) version.
    /// </summary>
    private List<PropertyGetResponse> Upgrade(string path, bool firmware)
    {
        var changed = new[] { ConstPICLProperties.NoUpgradePackageFound, ConstPICLProperties.NotEnoughMemoryForUpgrade, ConstPICLProperties.UpgradeNotCompatible }
            .SelectMany(flag => Change(flag, "false")).Concat(Change(ConstPICLProperties.UpgradeProcessCheck, "0")).ToList();
        if (path == null || !_files.TryGetValue(path, out var content))
        {
            Write($"no update package at {path}");
            return changed.Concat(Change(ConstPICLProperties.NoUpgradePackageFound, "true")).ToList();
        }
        var package = UpgradePackage.Read(content);
        if (content.Length > UpgradeMemory)
        {
            Write($"not enough memory for {path}");
            return changed.Concat(Change(ConstPICLProperties.NotEnoughMemoryForUpgrade, "true")).ToList();
        }
        if (package.Model != Model || package.IsFirmware != firmware)
        {
            Write($"{path} does not fit this printer");
            return changed.Concat(Change(ConstPICLProperties.UpgradeNotCompatible, "true")).ToList();
        }
        Write($"installed {path}: {(firmware ? "firmware" : "label library")} {package.Version}");
        return changed.Concat(Change(firmware ? ConstPICLProperties.FirmwareVersion : ConstPICLProperties.FileRevisionLabelLibrary, package.Version))
            .Concat(Change(ConstPICLProperties.UpgradeProcessCheck, firmware ? "2" : "3")).ToList();
    }

    private PICLProperty OnWireless(string name, string propertyId) => Network(name, WirelessAdapter, propertyId);

    private string Wireless(string propertyId) => Get(OnWireless(null, propertyId));

    /// <summary>
    /// The wireless adapter's commands: a scan finds the networks in reach; a submitted
    /// configuration joins its network when the settings fit it; a disconnect or switching the
    /// radio off leaves it, switching it on joins again.
    /// </summary>
    private List<PropertyGetResponse> Wireless(PropertySetRequest request)
    {
        var changed = new List<PropertyGetResponse>();
        if (request.PropertyId == ConstPICLPropertyIds.SubmitScan && request.Value == "true")
        {
            foreach (var network in Networks)
            {
                changed.AddRange(Change(Network("SSID", PICLGroupIds.AllSsidGroup, network.Group), network.Ssid));
                changed.AddRange(Change(Network("SSID", network.Group, ConstPICLPropertyIds.Ssid), network.Ssid));
                changed.AddRange(Change(Network("Authentication", network.Group, ConstPICLPropertyIds.Authentication), network.Authentication));
                changed.AddRange(Change(Network("Encryption", network.Group, ConstPICLPropertyIds.Encryption), network.Encryption));
                changed.AddRange(Change(Network("Is Enterprise Network", network.Group, ConstPICLPropertyIds.IsEnterpriseNetwork), network.Enterprise ? "true" : "false"));
                changed.AddRange(Change(Network("Is 2.4GHz Network", network.Group, ConstPICLPropertyIds.Is2_4GHzNetwork), network.Band2_4 ? "true" : "false"));
                changed.AddRange(Change(Network("Is 5GHz Network", network.Group, ConstPICLPropertyIds.Is5GHzNetwork), network.Band5 ? "true" : "false"));
            }
            Write($"scanned: {string.Join(", ", Networks.Select(network => network.Ssid))}");
            changed.AddRange(Change(OnWireless("Scan Complete", ConstPICLPropertyIds.ScanComplete), "true"));
        }
        else if ((request.PropertyId == ConstPICLPropertyIds.SubmitWirelessConfig && request.Value == "true")
            || (request.PropertyId == ConstPICLPropertyIds.EnableWirelessNetwork && request.Value == "true"))
        {
            changed.AddRange(Join());
        }
        else if ((request.PropertyId == ConstPICLPropertyIds.DisconnectWirelessNetwork && request.Value == "true")
            || (request.PropertyId == ConstPICLPropertyIds.EnableWirelessNetwork && request.Value == "false"))
        {
            changed.AddRange(Leave(request.PropertyId == ConstPICLPropertyIds.DisconnectWirelessNetwork ? "Disconnected" : "Disabled"));
        }
        return changed;
    }

    private List<PropertyGetResponse> Join()
    {
        var ssid = Wireless(ConstPICLPropertyIds.Ssid);
        var network = Networks.FirstOrDefault(item => item.Ssid == ssid);
        string status;
        if (network == null)
        {
            status = "Network not found";
        }
        else if (Wireless(ConstPICLPropertyIds.Authentication) != network.Authentication)
        {
            status = "Security does not match";
        }
        else if (network.Enterprise && Wireless(ConstPICLPropertyIds.ExtensibleAuthenticationProtocol) == "TLS")
        {
            status = new[] { ConstPICLPropertyIds.ServerCertificateFileName, ConstPICLPropertyIds.ClientCertificateFileName, ConstPICLPropertyIds.ClientKeyFileName }
                .All(id => _files.ContainsKey($"{CertificateFolder}/{Wireless(id)}")) ? "Connected" : "Certificate not found";
        }
        else
        {
            status = network.Password == null || Wireless(ConstPICLPropertyIds.KeyInPlainText) == network.Password ? "Connected" : "Wrong password";
        }
        Write($"joining {ssid}: {status}");
        return Change(OnWireless("Is Connected", ConstPICLPropertyIds.IsConnected), status == "Connected" ? "true" : "false")
            .Concat(Change(OnWireless("Wireless Connection Status", ConstPICLPropertyIds.WirelessConnectionStatus), status)).ToList();
    }

    private List<PropertyGetResponse> Leave(string status)
    {
        Write($"wireless {status.ToLowerInvariant()}");
        return Change(OnWireless("Is Connected", ConstPICLPropertyIds.IsConnected), "false")
            .Concat(Change(OnWireless("Wireless Connection Status", ConstPICLPropertyIds.WirelessConnectionStatus), status)).ToList();
    }

    /// <summary>
    /// Job logging records what the printer receives; switched off, the record is archived unless
    /// nothing came.
    /// </summary>
    private void LogJobs(bool on)
    {
        if (on)
        {
            _jobLog ??= new StringBuilder();
            return;
        }
        var record = _jobLog?.ToString().Split('\n').Where(line => line.Length > 0 && !line.Contains("Enable Job Logging")).ToList();
        _jobLog = null;
        if (record?.Count > 0)
        {
            Write($"archived the job log as {Archive(string.Join("\n", record) + "\n")}");
        }
    }

    /// <summary>
    /// A file or print data that followed a file-transfer packet.
    /// </summary>
    public void ReceiveTransfer(PrinterLink link, JSONPICLObject header, byte[] data)
    {
        lock (_lock)
        {
            if (header.Download != null)
            {
                var path = header.Download.Location.TrimEnd('/') + "/" + header.Download.FileName;
                _files[path] = data;
                _lastLabelLibrary = path.StartsWith("/Store/YB/") ? path : _lastLabelLibrary;
                Write($"<- stored {path} ({data.Length} bytes)");
            }
            else if (header.PrintData.IsStore)
            {
                StoreDocument(data);
            }
            else
            {
                Print(data);
            }
        }
    }

    /// <summary>
    /// Prints a job, whichever way it came.
    /// </summary>
    public void Print(byte[] data)
    {
        lock (_lock)
        {
            PrintJobs.Add(data);
            Write($"<- print data ({data.Length} bytes): {Preview(data)}");
        }
    }

    public void DeleteFile(string path)
    {
        lock (_lock) _files.Remove(path);
    }

    /// <summary>
    /// Reads the store header (store command, document name, a zero byte, JSON and data lengths,
    /// the JSON) and keeps the data under the document's name.
    /// </summary>
    private void StoreDocument(byte[] data)
    {
        int offset = JSONPICLObject.HeaderLength + BitConverter.ToInt32(data, 16);
        int nameEnd = Array.IndexOf(data, (byte)0, offset);
        var documentName = Encoding.ASCII.GetString(data, offset, nameEnd - offset);
        int jsonLength = BitConverter.ToInt32(data, nameEnd + 1);
        int dataLength = BitConverter.ToInt32(data, nameEnd + 5);
        var json = Encoding.ASCII.GetString(data, nameEnd + 9, jsonLength);
        var document = data.AsSpan(nameEnd + 9 + jsonLength, dataLength).ToArray();
        _files["/Store/Documents/" + documentName] = document;
        PrintJobs.Add(document);
        Write($"<- stored document {documentName} {json} ({document.Length} bytes): {Preview(document)}");
    }

    private static string Preview(byte[] data)
    {
        var text = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 60)).ReplaceLineEndings(" ");
        return data.Length > 60 ? text + "..." : text;
    }

    #endregion
}
