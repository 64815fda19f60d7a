/*
 * Toggles printing between stopped and resumed through the printer status view model, showing a
 * loading spinner while the change runs and logging an analytics event for the resulting state.
 * The page is its own binding context, so the XAML reaches the command and the view model through
 * its properties.
 */
using System.Windows.Input;
using Common = CheetahPrintUtility.ExtensionMethods.Common;
using MvvmHelpers.Commands;
using PrintEngine.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CheetahPrintUtility.ViewModels;
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.Contracts;

namespace CheetahPrintUtility;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StopResumePrinterPage : BaseContentPage
{
    private ICommand _stopResumeCommand;

    public PrinterStatusViewModel PrinterStatusViewModel { get; }

    /// <summary>
    /// Built on first read and then reused; exceptions from the tap handler are logged here rather
    /// than propagated.
    /// </summary>
    public ICommand StopResumeCommand =>
        _stopResumeCommand ??= new AsyncCommand(OnStopResumeTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex,
                "Error when tapping Stop/Resuem.", "StopResumeCommand"));

    public StopResumePrinterPage(string title, ViewModel viewModel) : base(viewModel)
    {
        // The as cast yields null when another view model type is passed.
        PrinterStatusViewModel = viewModel as PrinterStatusViewModel;
        InitializeComponent();
        BindingContext = this;
        Title = title;
    }

    private async Task OnStopResumeTapped()
    {
        // The spinner shows the button text as it was before the change.
        await Common.CustomNavigation.ShowLoadingSpinner(PrinterStatusViewModel.ButtonText);
        try
        {
            await PrinterStatusViewModel.ApplyPrintingIsStoppedChangesAsync();

            // Read after the awaited change, so the event names the new state.
            if(PrinterStatusViewModel.PrintingIsStopped)
                Common.GetInstance<IAnalyticsService>()?.LogEvent("Printer Paused");
            else
                Common.GetInstance<IAnalyticsService>()?.LogEvent("Printer Resumed");
        }
        finally
        {
            // Also when an earlier step throws; the exception goes only to the command's logger.
            await Common.CustomNavigation.HideLoadingSpinner();
        }
    }
}
