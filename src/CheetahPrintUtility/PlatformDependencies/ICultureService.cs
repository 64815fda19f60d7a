/*
 * Declares culture handling: read, set, native culture, a metric-system check, and a change event.
 */
namespace CheetahPrintUtility.PlatformDependencies
{
    public interface ICultureService
    {
        event EventHandler CultureChangedEvent;
        string GetCulture();
        void SetCulture(string cultureCode);
        string GetNativeCulture();
        bool IsCurrentCultureSupportMetricsSystem();
    }
}
