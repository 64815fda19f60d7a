/*
 * Chooses when monitoring may be stopped: always, or depending on whether it is currently active.
 */
namespace GARVARO.Ble;

public enum StopMonitoringStrategy
{
    Always = 0,
    DontStopIfBeingMonitored = 1,
    DontStopIfNotBeingMonitored = 2
}
