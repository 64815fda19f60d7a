/*
 * Holds a connection attempt's outcome, turning a nullable ownership flag into a three-way
 * Ownership value.
 */
namespace GARVARO.Ble
{
	public class BleConnectResult
	{
		public BleConnectResult(bool connected, BleConnectError bleConnectError, bool? haveOwnership)
		{
			Connected = connected;

			// Null maps to DontKnow, true to OwnedByMe, false to OwnedBySomeoneElse.
			if (haveOwnership == null)
			{
				Ownership = Ownership.DontKnow;
			}
			else if (haveOwnership == true)
			{
				Ownership = Ownership.OwnedByMe;
			}
			else
			{
				Ownership = Ownership.OwnedBySomeoneElse;
			}

			BleConnectError = bleConnectError;
		}

		public bool Connected { get; }

		public Ownership Ownership { get; }

		public BleConnectError BleConnectError { get; private set; }
	}
}
