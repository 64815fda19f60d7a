/*
 * Starts the app with one view model locator shared by every page, and opens a single window that
 * hosts the shell menu.
 */
using CheetahPrintUtility.ViewModels;

namespace CheetahPrintUtility;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    public static ViewModelLocator VmLocator { get; set; } = new ViewModelLocator();

    protected override Window CreateWindow(IActivationState activationState) => new Window(new AppShell());
}
