/*
 * Base for devices that carry only a name fixed at construction.
 */
namespace GARVARO.Ble
{
	public abstract class BleDevice
	{
		protected BleDevice(string name) => Name = name;

		public string Name { get; }
	}
}
