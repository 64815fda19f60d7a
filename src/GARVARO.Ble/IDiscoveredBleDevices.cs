/*
 * Callback that receives each batch of found BLE devices along with printer information about
 * them.
 */
using GARVARO.PrinterServices;

namespace GARVARO.Ble;

public interface IDiscoveredBleDevices
{
    void HandleDiscoveredBleDevices(BleDevice[] bleDevices, BleGenericPrinterInformation[] informationAboutBleDevices);
}
