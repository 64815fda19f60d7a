/*
 * Shows a ten-minute countdown while data is captured, then stops job logging, collects the
 * captured files and opens a done page or a "no data" message. A one-second timer started in the
 * constructor counts down and raises change notifications for the bound label. Ticks are skipped
 * while the page is hidden. The stop command, the end of the countdown and the back button all
 * dispose the timer and turn logging off.
 */
using System.Windows.Input;
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.ExtensionMethods;

namespace CheetahPrintUtility;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DataCaptureProgressPage : BaseContentPage
{
    public ViewModels.PrinterStatusViewModel PrinterStatusViewModel { get; }
    /// <summary>
    /// Only the stop sequence and the back button dispose this timer.
    /// </summary>
    Timer _timer;
    /// <summary>
    /// Set while another page is in front: the countdown waits, so it neither stops the capture nor
    /// pops that page.
    /// </summary>
    bool _isHidden;
    /// <summary>
    /// The first tick fires at once, so the label starts at 09:59. The stop sequence runs on the
    /// tick after 00:00, after about 600 seconds on screen.
    /// </summary>
    TimeSpan _timeRemaining { get; set; } = TimeSpan.FromMinutes(10);

    public string TimeRemainingString
    {
        get
        {
            // Shows minutes and seconds only, for example 09:59.
            return $"{_timeRemaining.ToString("mm\\:ss")}";
        }
    }

    ICommand _stopCommand;
    public ICommand StopCommand
    {
        // Created on first read; exceptions from the stop sequence are logged, not rethrown.
        get => _stopCommand ?? (_stopCommand = new MvvmHelpers.Commands.AsyncCommand(OnStopTapped,null,(Exception ex)=>PrintEngine.Logging.ProxyLogger.Instance.Error( this.GetType(),ex, "Error when tapping stop.")));
    }

    public DataCaptureProgressPage(string title, ViewModels.ViewModel viewModel) : base(viewModel)
    {
	    InitializeComponent();
        PrinterStatusViewModel = viewModel as ViewModels.PrinterStatusViewModel;
        // The page binds to itself, so the XAML reads TimeRemainingString and StopCommand from
        // here.
        BindingContext = this;
        Title = title;
        // Create a new Timer object
        _timer = new Timer(OnTimerTick, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        DeviceDisplay.KeepScreenOn = true;
        _isHidden = false;
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        DeviceDisplay.KeepScreenOn = false;
        _isHidden = true;
    }

    /// <summary>
    /// Timer callbacks run on a thread-pool thread, not the UI thread.
    /// </summary>
    private async void OnTimerTick(object? state)
    {
        if (_isHidden)
        {
            return;
        }
        if (_timeRemaining.TotalSeconds > 0)
        {
            _timeRemaining = _timeRemaining.Subtract(TimeSpan.FromSeconds(1));
            OnPropertyChanged(nameof(TimeRemainingString));
        }
        else
        {
            // Reached on the tick after the count reaches zero.
            await OnStopTapped();
        }
    }

    private async Task OnStopTapped()
    {
        // Disposed first so that later ticks do not start the stop sequence again.
        _timer.Dispose();
        await Common.CustomNavigation.ShowLoadingSpinner("Uploading".Localize());
        await PrinterStatusViewModel.SetEnableJobLoggingAsync(false);
        var filesCaptured = await PrinterStatusViewModel.GetDataCaptureFiles();
        await Common.CustomNavigation.HideLoadingSpinner();
        // This page is popped before the done page is pushed, so the done page takes its place.
        await Common.CustomNavigation.PopAsync();
        if (filesCaptured)
        {
            var dataCaptureDonePage = new DataCaptureDonePage("Data_Capture".Localize(), PrinterStatusViewModel);
            await Common.CustomNavigation.PushAsync(dataCaptureDonePage);
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(async () => 
            {
                await Common.CustomNavigation.OpenPopupMessage("Data_Capture".Localize(), "No_Data_Captured".Localize());
            });
        }
    }

    protected override bool OnBackButtonPressed()
    {
        _timer.Dispose();
        // Not awaited, so the page goes back without waiting for logging to be turned off.
        PrinterStatusViewModel.SetEnableJobLoggingAsync(false);
        return base.OnBackButtonPressed();
    }
}
