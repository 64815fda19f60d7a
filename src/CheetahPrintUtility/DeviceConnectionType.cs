/*
 * Lists the two transports a device connection can use.
 */
namespace CheetahPrintUtility
{
    public enum DeviceConnectionType
    {
        Bluetooth,
        Wifi
    }
}
