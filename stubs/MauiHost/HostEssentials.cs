// Stand-ins for what the phone's platform provides and plain net10.0 leaves unimplemented:
// preferences, the display, the file picker, the launcher, the app's folders and info, and the
// analytics service. Each does its work on this machine and tells the host what it did.
using System.Collections.Concurrent;
using System.Reflection;
using CheetahPrintUtility.Contracts;
using CheetahPrintUtility.PlatformDependencies;
using PrintEngine.Logging;
using CheetahPrintUtility.BaseClasses;

namespace StandIn.MauiHost;

public sealed class HostPreferences : IPreferences
{
    private readonly ConcurrentDictionary<string, object> _values = new();

    public bool ContainsKey(string key, string sharedName = null) => _values.ContainsKey(key);
    public void Remove(string key, string sharedName = null) => _values.TryRemove(key, out _);
    public void Clear(string sharedName = null) => _values.Clear();
    public void Set<T>(string key, T value, string sharedName = null) => _values[key] = value;
    public T Get<T>(string key, T defaultValue, string sharedName = null) => _values.TryGetValue(key, out var value) ? (T)value : defaultValue;
}

public sealed class HostDeviceDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
}

/// <summary>
/// Asks the host's user for a path; an empty answer cancels.
/// </summary>
public sealed class HostFilePicker(Host host) : IFilePicker
{
    public async Task<FileResult> PickAsync(PickOptions options = null)
    {
        var path = await host.AskAsync("file picker: type the path of a file, or an empty line to cancel");
        return string.IsNullOrWhiteSpace(path) ? null : new FileResult(Path.GetFullPath(path.Trim()));
    }

    public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
    {
        var file = await PickAsync(options);
        return file == null ? Array.Empty<FileResult>() : new[] { file };
    }
}

public sealed class HostLauncher(Host host) : ILauncher
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Task.FromResult(host.Tell($"launcher: open {uri}"));
    public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(host.Tell($"launcher: open {request.File.FullPath}"));
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

public sealed class HostFileSystem(string dataFolder) : IFileSystem
{
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;
    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(dataFolder, "data")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>
/// The app's name and version, from its assembly.
/// </summary>
public sealed class HostAppInfo(Assembly app) : IAppInfo
{
    public string PackageName => app.GetName().Name;
    public string Name => app.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? PackageName;
    public string VersionString => Version.ToString(3);
    public Version Version => app.GetName().Version;
    public string BuildString => Version.Revision.ToString();
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>
/// Prints the events the app logs instead of sending them anywhere.
/// </summary>
public sealed class HostAnalytics(Host host) : IAnalyticsService
{
    public string UserId { get; set; }
    public bool IsTrackingEnabled { get; set; } = true;
    public void LogEvent(string action, string label = null, long? value = null) => host.Tell($"analytics: {action}{(label == null ? "" : $" ({label})")}");
    public void StartSuperEvent(string superEventName) => host.Tell($"analytics: super event {superEventName}");
    public void ClearSuperEventDetails() { }
}

/// <summary>
/// The phone's mail app: prints the mail it would send, with the app's log when asked.
/// </summary>
public sealed class HostMail(Host host) : IExternalApplicationUtil
{
    public bool CanSendEmail() => true;

    public Task<StartEmailResult> StartEmail(string emailBody, string subject, bool sendLog)
    {
        var log = sendLog ? (ProxyLogger.Instance.Logger as LoggerBase)?.GetLogContents() : null;
        host.Tell($"mail: {subject}\n{emailBody}{(log == null ? "" : $"\n(attached: app log, {log.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length} lines)")}");
        return Task.FromResult(StartEmailResult.Sent);
    }
}
