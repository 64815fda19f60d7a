/*
 * Declares a source for the platform's Bluetooth permission object.
 */
using Microsoft.Maui.ApplicationModel;
namespace CheetahPrintUtility.PlatformDependencies;
public interface IPermissionService
{
    Permissions.BasePermission GetBluetoothPermission();
}
