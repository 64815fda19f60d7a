/*
 * Builds the service container. Singletons cover the print service, popups, spinner, printer
 * status and file logger, view models for three pages are transient, and the platform adds its own
 * services last. After the build, the file logger becomes the proxy logger's target. Three
 * services are then registered in the separate DI container through factories that ask the built
 * provider.
 */
using CheetahPrintUtility.Logging;
using CheetahPrintUtility.ViewModels;
using CheetahPrintUtility.Views;
using CloudFileProvider.UI.Mobile.Services;
using CloudFileProvider.UI.Mobile.ViewModels;
using CloudFileProvider.UI.Mobile.Views;
using CommunityToolkit.Maui.Core;
using GARVARO.Ble;
using GARVARO.MonitoringEngine;
using PrintEngine.Common.Framework;
using PrintEngine.Logging;

namespace CheetahPrintUtility;

public static class MauiProgram
{
    /// <summary>
    /// The platform's own services (Bluetooth, analytics, mail), registered by the platform.
    /// </summary>
    public static Action<IServiceCollection> RegisterPlatformServices { get; set; }

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        var services = builder.Services;
        services.AddSingleton<PiclBmpService>();
        services.AddSingleton<IPopupService, PopupService>();
        PopupService.AddTransientPopup<SpinnerView, SpinnerViewModel>(services);
        PopupService.AddTransientPopup<MessagePopup, MessagePopupViewModel>(services);
        services.AddSingleton<SpinnerService>();
        services.AddSingleton<PrinterStatusViewModel>();
        services.AddTransient<StatusPageViewModel>();
        services.AddTransient<FirmwareUpdatePageViewModel>();
        services.AddTransient<WifiEntryPageViewModel>();
        services.AddSingleton<FileLogger>();
        RegisterPlatformServices?.Invoke(services);

        var app = builder.Build();
        ProxyLogger.Instance.Logger = app.Services.GetRequiredService<FileLogger>();
        DI.Container.Register(() => app.Services.GetRequiredService<PiclBmpService>());
        DI.Container.Register(() => app.Services.GetService<IBleConnectionFactory>());
        DI.Container.Register(() => app.Services.GetService<IBleDiscoveryProvider>());
        return app;
    }
}
