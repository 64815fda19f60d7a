/*
 * Provides the base page, which sets a view model as the binding context and manages two optional
 * toolbar items. Change callbacks on the bindable properties add or remove those items. When a
 * ShowLock page appears, it subscribes to the shared printer view model's PropertyChanged, and
 * every SettingsLocked change is re-applied on the UI thread. Disappearing always unsubscribes, so
 * a page that has left no longer reacts to the printer.
 */
using System.ComponentModel;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.ViewModels;

namespace CheetahPrintUtility.BaseClasses;

/// <summary>
/// The app's page. It binds to the view model named after it, or to itself when there is none.
/// ShowPrinterDiscovery puts the printer list in the toolbar; ShowLock marks a page that changes
/// the printer's settings, which stay disabled while the printer locks them, with an Unlock
/// toolbar item that asks for the printer's password.
/// </summary>
public class BaseContentPage : ContentPage
{
    /// <summary>
    /// Setting this adds or removes the printer discovery item at once, whether or not the page is
    /// showing.
    /// </summary>
    public static readonly BindableProperty ShowPrinterDiscoveryProperty = BindableProperty.Create(nameof(ShowPrinterDiscovery), typeof(bool), typeof(BaseContentPage), false,
        propertyChanged: (page, oldValue, newValue) => ((BaseContentPage)page).ShowToolbarItem(((BaseContentPage)page)._printersItem, (bool)newValue));

    /// <summary>
    /// Setting this re-applies the lock at once. That also works before Content exists, because
    /// ShowLockState checks it for null.
    /// </summary>
    public static readonly BindableProperty ShowLockProperty = BindableProperty.Create(nameof(ShowLock), typeof(bool), typeof(BaseContentPage), false,
        propertyChanged: (page, oldValue, newValue) => ((BaseContentPage)page).ShowLockState());

    private readonly ToolbarItem _printersItem;
    private readonly ToolbarItem _unlockItem;

    public BaseContentPage()
    {
        _printersItem = new ToolbarItem { Text = "Printer_Discovery".Translate(), AutomationId = "PrintersToolbarItem", Command = new Command(OpenPrinterDiscovery) };
        _unlockItem = new ToolbarItem { Text = "Unlock".Translate(), AutomationId = "UnlockToolbarItem", Command = new Command(Unlock) };
        // Falls back to the page itself when there is no locator or it yields no view model for
        // this page type.
        BindingContext = App.VmLocator?.ViewModelFor(GetType()) ?? this;
    }

    public BaseContentPage(ViewModel viewModel) : this()
    {
        // This runs after the parameterless constructor, so the given view model replaces whatever
        // the locator picked.
        BindingContext = viewModel;
    }

    public bool ShowPrinterDiscovery
    {
        get => (bool)GetValue(ShowPrinterDiscoveryProperty);
        set => SetValue(ShowPrinterDiscoveryProperty, value);
    }

    public bool ShowLock
    {
        get => (bool)GetValue(ShowLockProperty);
        set => SetValue(ShowLockProperty, value);
    }

    public AppTheme RequestedTheme => Application.Current?.RequestedTheme ?? AppTheme.Unspecified;
    public AppTheme UserAppTheme => Application.Current?.UserAppTheme ?? AppTheme.Unspecified;
    public bool IsDarkModeSupported => true;

    protected virtual void OnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
    }

    public void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

    public void SetBinding(BindableProperty targetProperty, string path) => SetBinding(targetProperty, new Binding(path));

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Only ShowLock pages subscribe. Calling ShowLockState here starts the page in the
        // printer's current state instead of waiting for the next change.
        if (ShowLock && App.VmLocator.PrinterStatusViewModel is PrinterStatusViewModel printer)
        {
            printer.PropertyChanged += OnPrinterChanged;
            ShowLockState();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        if (App.VmLocator.PrinterStatusViewModel is PrinterStatusViewModel printer)
        {
            printer.PropertyChanged -= OnPrinterChanged;
        }
    }

    private void OnPrinterChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PrinterStatusViewModel.SettingsLocked))
        {
            // Dispatched because the toolbar and Content.IsEnabled must change on the page's UI
            // thread.
            Dispatcher.Dispatch(ShowLockState);
        }
    }

    private void ShowLockState()
    {
        // The page counts as locked only if it opted in and the printer reports SettingsLocked. A
        // missing locator or view model counts as unlocked.
        bool locked = ShowLock && App.VmLocator?.PrinterStatusViewModel?.SettingsLocked == true;
        ShowToolbarItem(_unlockItem, locked);
        if (Content != null)
        {
            Content.IsEnabled = !locked;
        }
    }

    private void ShowToolbarItem(ToolbarItem item, bool show)
    {
        // The Contains check keeps repeated true settings from adding the item twice. Removing an
        // item that is not there does nothing.
        if (show && !ToolbarItems.Contains(item))
        {
            ToolbarItems.Add(item);
        }
        else if (!show)
        {
            ToolbarItems.Remove(item);
        }
    }

    private async void OpenPrinterDiscovery() => await Common.CustomNavigation.PushAsync(new PrinterDiscoveryPage());

    private async void Unlock()
    {
        var password = await Common.CustomNavigation.PromptAsync("Unlock".Translate(), "Settings_Locked".Translate());
        // A cancelled prompt or an empty password sends nothing to the printer.
        if (!string.IsNullOrEmpty(password))
        {
            await App.VmLocator.PrinterStatusViewModel.UnlockSettingsAsync(password);
        }
    }
}
