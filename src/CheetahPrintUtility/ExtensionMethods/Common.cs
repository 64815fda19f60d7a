using CheetahPrintUtility.ViewModels;
using CloudFileProvider.UI.Mobile.Services;
using CommunityToolkit.Maui.Core;

namespace CheetahPrintUtility.ExtensionMethods;

public static class Common
{
    public static CustomNavigation CustomNavigation { get; } = new CustomNavigation();

    /// <summary>
    /// The app's service of that type; null when none is registered.
    /// </summary>
    public static T GetInstance<T>() where T : class => IPlatformApplication.Current?.Services.GetService<T>();
}

/// <summary>
/// Navigation, the loading spinner and messages, from any thread.
/// </summary>
public class CustomNavigation
{
    private static INavigation Navigation => Shell.Current.Navigation;

    public Task ShowLoadingSpinner(string text) => Common.GetInstance<SpinnerService>().ShowSpinner(text);

    public Task HideLoadingSpinner() => Common.GetInstance<SpinnerService>().HideSpinner();

    public Task PushAsync(Page page) => MainThread.InvokeOnMainThreadAsync(() => Navigation.PushAsync(page));

    public Task PopAsync() => MainThread.InvokeOnMainThreadAsync(() => Navigation.PopAsync());

    /// <summary>
    /// Shows the message and returns once it is closed.
    /// </summary>
    public async Task OpenPopupMessage(string title, string message) => await OpenPopup(title, message, false);

    /// <summary>
    /// Asks for a secret text; null when cancelled.
    /// </summary>
    public Task<string> PromptAsync(string title, string message) => OpenPopup(title, message, true);

    private async Task<string> OpenPopup(string title, string message, bool hasEntry)
    {
        MessagePopupViewModel popup = null;
        await Common.GetInstance<IPopupService>().ShowPopupAsync<MessagePopupViewModel>(viewModel =>
        {
            (viewModel.Title, viewModel.Message, viewModel.HasEntry) = (title, message, hasEntry);
            popup = viewModel;
        });
        return await popup.Result.Task;
    }
}
