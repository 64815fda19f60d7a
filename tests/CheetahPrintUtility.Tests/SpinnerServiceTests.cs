/*
 * Checks SpinnerService on top of a PopupService that has SpinnerView registered as a transient
 * popup with its view model. The first ShowSpinner opens one popup, and later shows reuse it and
 * only change its text. Each show needs a matching HideSpinner before the popup closes, and a show
 * after that opens a new popup. TestApp.Start runs first so that a UI dispatcher exists for
 * reading the label.
 */
using CloudFileProvider.UI.Mobile.Services;
using CloudFileProvider.UI.Mobile.ViewModels;
using CloudFileProvider.UI.Mobile.Views;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace CheetahPrintUtility.Tests;

public class SpinnerServiceTests
{
    private readonly PopupService _popupService;
    private readonly SpinnerService _spinner;

    public SpinnerServiceTests()
    {
        TestApp.Start();
        var services = new ServiceCollection();
        PopupService.AddTransientPopup<SpinnerView, SpinnerViewModel>(services);
        _popupService = new PopupService(services.BuildServiceProvider());
        _spinner = new SpinnerService(_popupService);
    }

    // The text the popup's label shows, through SpinnerView's XAML binding, read on the UI thread.
    private static string TextOf(Popup popup) => TestApp.Host.Dispatcher.Run(() =>
        Task.FromResult(((Label)((Grid)((Border)popup.Content).Content).Children[1]).Text));

    [Fact]
    public async Task ShowsOnePopup_CountsRepeatedShows_AndClosesAfterAsManyHides()
    {
        await _spinner.ShowSpinner("Uploading");
        var popup = Assert.Single(_popupService.OpenPopups);
        Assert.IsType<SpinnerView>(popup);
        Assert.Equal("Uploading", TextOf(popup));

        await _spinner.ShowSpinner("Connecting");
        Assert.Same(popup, Assert.Single(_popupService.OpenPopups));
        Assert.Equal("Connecting", TextOf(popup));

        _spinner.UpdateText("50%");
        Assert.Equal("50%", TextOf(popup));

        // Two shows need two hides, so the popup is still open after the first one.
        await _spinner.HideSpinner();
        Assert.True(popup.IsOpen);
        await _spinner.HideSpinner();
        Assert.False(popup.IsOpen);
        Assert.Empty(_popupService.OpenPopups);

        await _spinner.ShowSpinner("Again");
        Assert.NotSame(popup, Assert.Single(_popupService.OpenPopups));
    }

    [Fact]
    public async Task UpdateAndHide_WithNothingOpen_DoNothing()
    {
        // With no popup open, both the update and the hide are ignored rather than failing.
        _spinner.UpdateText("ignored");
        await _spinner.HideSpinner();
        Assert.Empty(_popupService.OpenPopups);
    }
}
