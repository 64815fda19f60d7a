/*
 * Names the ways a connection attempt to a BLE printer can end. They cover device lookup,
 * ownership, GATT service discovery, MTU negotiation, descriptor writes and timeouts, and
 * Connected is among them.
 */
namespace GARVARO.Ble;

public enum BleConnectError
{
    NullBluetoothDevice = 1,
    ConnectedToDifferentPrinter = 2,
    CouldNotFindDevice = 3,
    UserDisconnect = 4,
    AlreadyDisconnected = 5,
    DisconnectBeforeConnect = 6,
    Unknown = 7,
    DontHaveOwnership = 8,
    Connected = 9,
    BluetoothGattNull = 10,
    CouldNotDiscoverServices = 11,
    CouldNotStartDiscoveringServices = 12,
    CouldNotSetMTU = 13,
    CouldNotRequestMTU = 14,
    ConnectionTimeout = 15,
    RemoteOwnershipWasPreviouslyTakenAway = 16,
    CouldNotWriteDescriptor = 17,
    WriteDescriptorTimeout = 18,
    CouldNotEnableNotification = 19,
    MTUIsTooSmall = 20
}
