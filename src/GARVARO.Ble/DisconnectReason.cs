/*
 * Names why a BLE printer connection ended, from user or system action to lost ownership,
 * heartbeat failure or failed PICL subscriptions.
 */
namespace GARVARO.Ble;

public enum DisconnectReason
{
    UserDisconnect = 1,
    SystemDisconnect = 2,
    InvalidBleDevice = 3,
    NoOwnership = 4,
    OwnershipTakenAway = 5,
    ConnectionError = 6,
    NoConnection = 7,
    InvalidOperation = 8,
    IgnoredSinceOk = 9,
    HeartbeatFailure = 10,
    Unknown = 11,
    CouldNotSubscribeToPiclProperties = 12
}
