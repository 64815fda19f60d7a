using CheetahPrintUtility.ExtensionMethods;

namespace CheetahPrintUtility.ViewModels;

/// <summary>
/// Finds the view models the pages bind to.
/// </summary>
public class ViewModelLocator
{
    public PrinterStatusViewModel PrinterStatusViewModel => Common.GetInstance<PrinterStatusViewModel>();

    /// <summary>
    /// The registered view model named after the page (StatusPage binds to StatusPageViewModel);
    /// null when the page has none.
    /// </summary>
    public object ViewModelFor(Type pageType)
    {
        var viewModelType = typeof(ViewModel).Assembly.GetType($"{typeof(ViewModel).Namespace}.{pageType.Name}ViewModel");
        return viewModelType == null ? null : IPlatformApplication.Current?.Services.GetService(viewModelType);
    }
}
