/*
 * Creates a BLE device connection for one printer from its information and a PiclBmpService.
 */
using GARVARO.MonitoringEngine;
using GARVARO.PrinterServices;

namespace GARVARO.Ble;

public interface IBleConnectionFactory
{
    BleDeviceConnectionBase CreateConnection(PrinterInformation printerInformation, PiclBmpService piclBmpService);
}
