/*
 * Lets callers start a timed BLE scan without knowing the platform scanner. Found printers arrive
 * by callback, and the end of the scan arrives through a task source the caller owns.
 */
using GARVARO.MonitoringEngine;

namespace GARVARO.Ble;

public interface IBleDiscoveryProvider
{
    /// <summary>
    /// This will start a scan for all Apollo printers in the area.
    /// The IDiscoveredBleDevices will be called as Apolloprinters are found.
    /// When scan is done and can be run again, the taskcompletionsource shall become completed. 
    /// </summary>
    bool ScanForBleDevices(IDiscoveredBleDevices bleDeviceDiscoveredInterface, TaskCompletionSource<bool> stopped, int timeToScan);
}
