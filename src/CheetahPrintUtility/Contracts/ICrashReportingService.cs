/*
 * Declares crash reporting: a permission switch and an initialization call.
 */
namespace CheetahPrintUtility.Contracts
{
    public interface ICrashReportingService
    {
        bool IsCrashReportingAllowed { get; set; }
        void Initialize();
    }
}
