namespace CloudFileProvider.UI.Mobile.Views;
using CloudFileProvider.UI.Mobile.ViewModels;
using CommunityToolkit.Maui.Views;
/// <summary>
/// Spinner View.
/// </summary>
public partial class SpinnerView : Popup
{
    /// <summary>
    /// Spinner View.
    /// </summary>
    /// <param name="vm"><see cref="SpinnerViewModel"/>.</param>
    public SpinnerView(SpinnerViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        // Hands the popup's own close to the view model, so SpinnerService can dismiss the popup
        // without holding a reference to the view.
        vm.CloseFunc = CloseFunc;
    }

    private async Task CloseFunc()
    {
        await CloseAsync();
    }
}
