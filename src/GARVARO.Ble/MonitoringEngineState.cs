/*
 * States of the BLE monitoring engine as it connects, monitors, disconnects and stops, including
 * stops caused by another owner of the session.
 */
namespace GARVARO.Ble;

public enum MonitoringEngineState
{
    Initial = 1,
    PreparedToConnect = 2,
    PreparedToConnectAgain = 3,
    Looking = 4,
    Connecting = 5,
    Connected = 6,
    Disconnecting = 7,
    MonitoringStoppedOwnedBySomeoneElse = 8,
    MonitoringStoppedLostOwnership = 9,
    MonitoringStopped = 10,
    Monitoring = 11,
    ReconnectingAfterSessionOwnershipWasSeized = 12
}
