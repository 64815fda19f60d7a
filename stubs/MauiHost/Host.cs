// Stand-in for the phone (the host program that runs the app): it installs the platform's
// stand-ins, registers the Bluetooth stand-in, starts the app through MauiProgram.CreateMauiApp()
// and shows the current page as text (TextScreen).
using System.Reflection;
using CheetahPrintUtility;
using CheetahPrintUtility.Contracts;
using CheetahPrintUtility.PlatformDependencies;
using CheetahPrintUtility.ExtensionMethods;
using CloudFileProvider.UI.Mobile.Views;
using CommunityToolkit.Maui.Core;
using GARVARO.Ble;
using Microsoft.Maui.Dispatching;
using StandIn.Printer;

namespace StandIn.MauiHost;

public sealed class Host
{
    private readonly List<string> _told = new();
    private TaskCompletionSource<string> _question;
    private Page _shownPage;

    private Host()
    {
        Screen = new TextScreen(this);
    }

    public HostDispatcher Dispatcher { get; } = new();
    public StandInBluetooth Bluetooth { get; } = new();
    public TextScreen Screen { get; }
    public TextWriter Output { get; set; } = Console.Out;

    /// <summary>
    /// What the platform stand-ins reported (analytics events, opened links, mail), oldest first.
    /// </summary>
    public IReadOnlyList<string> Told
    {
        get { lock (_told) return _told.ToList(); }
    }

    /// <summary>
    /// Installs the platform and starts the app; once per process.
    /// </summary>
    public static Host Start(string dataFolder)
    {
        var host = new Host();
        AppDomain.CurrentDomain.UnhandledException += (sender, e) => Console.Error.WriteLine($"host: the app crashed: {e.ExceptionObject}");
        DispatcherProvider.SetCurrent(host.Dispatcher);
        Install(typeof(Preferences), "SetDefault", new HostPreferences());
        Install(typeof(DeviceDisplay), "SetCurrent", new HostDeviceDisplay());
        Install(typeof(FilePicker), "SetDefault", new HostFilePicker(host));
        Install(typeof(Launcher), "SetDefault", new HostLauncher(host));
        Install(typeof(FileSystem), "SetCurrent", new HostFileSystem(dataFolder));
        Install(typeof(AppInfo), "SetCurrent", new HostAppInfo(typeof(App).Assembly));
        MauiProgram.RegisterPlatformServices = services =>
        {
            services.AddSingleton<IBleDiscoveryProvider>(host.Bluetooth);
            services.AddSingleton<IBleConnectionFactory>(host.Bluetooth);
            services.AddSingleton<IAnalyticsService>(new HostAnalytics(host));
            services.AddSingleton<IExternalApplicationUtil>(new HostMail(host));
        };
        host.Dispatcher.Run(() =>
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            var app = mauiApp.Services.GetRequiredService<IApplication>();
            IPlatformApplication.Current = new PlatformApplication(mauiApp.Services, app);
            app.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
            ((PopupService)mauiApp.Services.GetRequiredService<IPopupService>()).Opened += popup => host.Tell("popup: " + host.Screen.Describe(popup));
            return Task.FromResult(true);
        });
        host.Settle();
        return host;
    }

    /// <summary>
    /// Essentials keeps its implementation setters internal, so the host calls them by
    /// reflection, as a platform's startup would.
    /// </summary>
    private static void Install(Type essential, string setter, object implementation)
    {
        essential.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });
    }

    /// <summary>
    /// Prints a line from the platform and keeps it in Told.
    /// </summary>
    public bool Tell(string line)
    {
        lock (_told) _told.Add(line);
        Output?.WriteLine(line);
        return true;
    }

    /// <summary>
    /// Asks the user; the next line they enter is the answer.
    /// </summary>
    public Task<string> AskAsync(string question)
    {
        _question = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        Tell(question);
        return _question.Task;
    }

    /// <summary>
    /// Answers the open question, if any.
    /// </summary>
    public bool Answer(string line)
    {
        var question = Interlocked.Exchange(ref _question, null);
        return question?.TrySetResult(line) == true;
    }

    /// <summary>
    /// The page on top: a modal page, else the shell's current page (created as a platform would
    /// when its menu item is shown).
    /// </summary>
    public Page CurrentPage()
    {
        var shell = Shell.Current;
        if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
        {
            content.GetOrCreateContent();
        }
        return shell.Navigation.ModalStack.LastOrDefault() ?? shell.CurrentPage;
    }

    /// <summary>
    /// Waits until the UI thread has been idle for a moment (at most the timeout), telling pages
    /// that appear and disappear on the way, as the platform would.
    /// </summary>
    public void Settle(int timeoutMilliseconds = 15000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
        int quiet = 0;
        while (quiet < 6 && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(50);
            quiet = Dispatcher.IsBusy || SpinnerIsOpen() ? 0 : quiet + 1;
            if (quiet == 6 && Dispatcher.Run(() => Task.FromResult(ShowPage())))
            {
                quiet = 0;
            }
        }
    }

    /// <summary>
    /// The app shows the spinner while it waits on the printer, so the screen is not settled.
    /// </summary>
    private static bool SpinnerIsOpen()
        => (Common.GetInstance<IPopupService>() as PopupService)?.OpenPopups.Any(popup => popup is SpinnerView) == true;

    private bool ShowPage()
    {
        var page = CurrentPage();
        if (page == _shownPage)
        {
            return false;
        }
        _shownPage?.SendDisappearing();
        _shownPage = page;
        page?.SendAppearing();
        return true;
    }

    private sealed class PlatformApplication(IServiceProvider services, IApplication application) : IPlatformApplication
    {
        public IServiceProvider Services => services;
        public IApplication Application => application;
    }
}
