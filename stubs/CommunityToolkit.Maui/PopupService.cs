// Stand-in for the CommunityToolkit.Maui package's popup service (see Popup.cs).
using System.ComponentModel;
using CommunityToolkit.Maui.Views;

namespace CommunityToolkit.Maui.Core;

public interface IPopupService
{
    Task ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting) where TViewModel : INotifyPropertyChanged;
}

/// <summary>
/// Creates the popup registered for a view model and keeps the open popups, newest last.
/// </summary>
public class PopupService : IPopupService
{
    private static readonly Dictionary<Type, Type> _viewForViewModel = new();
    private readonly IServiceProvider _services;
    private readonly List<Popup> _openPopups = new();

    public PopupService(IServiceProvider services)
    {
        _services = services;
    }

    /// <summary>
    /// Registers TPopup as the view shown for TViewModel.
    /// </summary>
    public static IServiceCollection AddTransientPopup<TPopup, TViewModel>(IServiceCollection services)
        where TPopup : Popup where TViewModel : class, INotifyPropertyChanged
    {
        _viewForViewModel[typeof(TViewModel)] = typeof(TPopup);
        return services.AddTransient<TViewModel>();
    }

    /// <summary>
    /// Raised when a popup opens, for the host that shows it.
    /// </summary>
    public event Action<Popup> Opened;

    public IReadOnlyList<Popup> OpenPopups
    {
        get
        {
            lock (_openPopups)
            {
                return _openPopups.ToList();
            }
        }
    }

    public Task ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting) where TViewModel : INotifyPropertyChanged
    {
        var viewModel = _services.GetRequiredService<TViewModel>();
        onPresenting(viewModel);
        var popup = (Popup)ActivatorUtilities.CreateInstance(_services, _viewForViewModel[typeof(TViewModel)], viewModel);
        popup.BindingContext = viewModel;
        popup.Closed += (sender, args) =>
        {
            lock (_openPopups)
            {
                _openPopups.Remove(popup);
            }
        };
        lock (_openPopups)
        {
            popup.IsOpen = true;
            _openPopups.Add(popup);
        }
        Opened?.Invoke(popup);
        return Task.CompletedTask;
    }
}
