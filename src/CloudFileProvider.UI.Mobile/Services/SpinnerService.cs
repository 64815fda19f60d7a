using CloudFileProvider.UI.Mobile.ViewModels;
using CommunityToolkit.Maui.Core;

namespace CloudFileProvider.UI.Mobile.Services;
/// <summary>
/// Spinner Service.
/// </summary>
public class SpinnerService
{
    private readonly IPopupService _popupService;

    private readonly object _popupLock;
    private SpinnerViewModel _popup;

    /// <summary>
    /// Spinner Service.
    /// </summary>
    /// <param name="popupService"><see cref="IPopupService"/>.</param>
    public SpinnerService(IPopupService popupService)
    {
        _popupService = popupService;
        _popupLock = new object();
    }

    /// <summary>
    /// Show Spinner.
    /// </summary>
    /// <param name="text">Spinner text.</param>
    /// <returns>Task.</returns>
    public async Task ShowSpinner(string text)
    {
        lock (_popupLock)
        {
            if (_popup != null)
            {
                // A second show reuses the open popup: the count goes up and the newest text
                // replaces the old text.
                ++_popup.Count;
                _popup.Text = text;
                return;
            }
        }
        // The popup is stored from the setup callback, so calls made while the popup is still
        // opening see it and count instead of opening another.
        await _popupService.ShowPopupAsync<SpinnerViewModel>(vm =>
        {
            vm.Text = text;
            lock (_popupLock)
            {
                _popup = vm;
            }
        });
    }

    /// <summary>
    /// Hide Spinner.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task HideSpinner()
    {
        SpinnerViewModel popup;
        lock (_popupLock)
        {
            if (_popup == null)
            {
                return;
            }
            else if (_popup.Count > 1)
            {
                // The popup stays up until every show has a matching hide; three shows need three
                // hides.
                --_popup.Count;
                return;
            }

            // Clearing the field before the close lets the next ShowSpinner, even one made while
            // this popup is closing, open a fresh popup with a count of 1.
            popup = _popup;
            _popup = null;
        }
        await popup.Close();
    }

    /// <summary>
    /// Update spinner text.
    /// </summary>
    /// <param name="text">Spinner text.</param>
    public void UpdateText(string text)
    {
        // Text changes are ignored when no spinner is showing.
        lock (_popupLock)
        {
            if (_popup != null)
            {
                _popup.Text = text;
            }
        }
    }
}
