using MvvmHelpers;

namespace CheetahPrintUtility.ViewModels;

/// <summary>
/// The base of the app's view models: Title, IsBusy and property change notices.
/// </summary>
public class ViewModel : BaseViewModel
{
}
