/*
 * Immutable disconnect outcome: a success flag and a reason, both fixed by the constructor.
 */
namespace GARVARO.Ble {
	public class BleDisconnectResult {
		public DisconnectReason DisconnectReason { get; }
		public bool Success { get; }

		public BleDisconnectResult (bool success, DisconnectReason disconnectReason) {
			DisconnectReason = disconnectReason;
			Success = success;
		}
	}
}
