using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PE.PrinterServices;
using PrintEngine.Common.Framework;

namespace GARVARO.Ble {
	/// <summary>
	/// Static front for a single discovery session; only one implementation may be live at a time,
	/// and Start throws if one already exists.
	/// </summary>
	public static class BleDiscoveryService {
		private static object _bleDiscoveryServiceLock = new object ();
		private static BleDiscoveryServiceImplementation _bleDiscoveryServiceImplementation;
		private static TaskCompletionSource<bool> _bleDiscoveryServiceStopped;

		public static Task<bool> Start (Action<Guid> bleDeviceDiscovered) {
			lock (_bleDiscoveryServiceLock) {
				if (_bleDiscoveryServiceImplementation != null) {
					throw new InvalidOperationException ("unexpected");
				}

				// Created before the implementation starts so that OnStopped always has a
				// completion source to set.
				_bleDiscoveryServiceStopped = new TaskCompletionSource<bool> ();

				_bleDiscoveryServiceImplementation = new BleDiscoveryServiceImplementation (bleDeviceDiscovered);
				_bleDiscoveryServiceImplementation.Start ();

				return _bleDiscoveryServiceImplementation.Started;
			}
		}

		/// <summary>
		/// Runs from the scan loop when it exits; clearing the implementation here allows a later
		/// Start to succeed.
		/// </summary>
		private static void OnStopped () {
			lock (_bleDiscoveryServiceLock) {
				_bleDiscoveryServiceImplementation = null;
				_bleDiscoveryServiceStopped.SetResult (true);
			}
		}

		public static List<BleGenericPrinterInformation> QueryDiscoveredDevices (Guid sessionGuid) {
			lock (_bleDiscoveryServiceLock) {
				if (_bleDiscoveryServiceImplementation == null) {
					return null;
				}
				// Each Start creates a new session guid, so a caller still holding the guid from
				// an earlier session gets null rather than the current list.
				if (_bleDiscoveryServiceImplementation.SessionGuid != sessionGuid) {
					// Application is using an old guid, apps should ignore.
					return null;
				}
				return _bleDiscoveryServiceImplementation.DiscoveredBleDevices;
			}
		}

		public static BleGenericPrinterInformation GetDiscoveredDevice (string initialPrinterName) {
			lock (_bleDiscoveryServiceLock) {
				if (_bleDiscoveryServiceImplementation == null) {
					// this scenario can happen if the service is stopped because then nothing would be 'discovered'
					return null;
				}
				return _bleDiscoveryServiceImplementation.DiscoveredBleDevices.FirstOrDefault (p => p.InitialPrinterName == initialPrinterName);
			}
		}

		public static Task<bool> Stop () {
			lock (_bleDiscoveryServiceLock) {
				if (_bleDiscoveryServiceImplementation == null) {
					// Someone calls stop before start. It is a developer error.
					return Task.FromResult (true);
				}
				_bleDiscoveryServiceImplementation.Stop ();
				return _bleDiscoveryServiceStopped.Task;
			}
		}

		/// <summary>
		/// Runs the scan loop on a long-running task and keeps the list of discovered printers
		/// whose names contain a known BLE driver name.
		/// </summary>
		private class BleDiscoveryServiceImplementation : IDiscoveredBleDevices {
			private Guid _sessionGuid = Guid.NewGuid ();
			private TaskCompletionSource<bool> _bleDiscoveryServiceStarted = new TaskCompletionSource<bool> ();
			private TaskCompletionSource<bool> _bleDiscoveryServiceStop = new TaskCompletionSource<bool> ();
			private object _bleDiscoveryServiceImplementationLock = new object ();
			private Task _bleServiceDiscoveryTask;
			private Action<Guid> _bleDeviceDiscovered;
			private IBleDiscoveryProvider _bleDiscoveryServiceInterface;
			private List<BleGenericPrinterInformation> _discoveredBleDevices = new List<BleGenericPrinterInformation> ();
			private bool _notificationWasSent;
			private List<string> _blePrinterDriverNames;

			internal BleDiscoveryServiceImplementation (Action<Guid> bleDeviceDiscovered) {
				_bleDiscoveryServiceInterface = DI.Container.GetInstance (typeof (IBleDiscoveryProvider)) as IBleDiscoveryProvider;

				_bleDeviceDiscovered = bleDeviceDiscovered;
				_blePrinterDriverNames = (PrinterData.PrinterDataList
					.Where (p => p.IsBle)
					.Select (d => d.DriverName)).ToList ();
			}

			public Task<bool> Started => _bleDiscoveryServiceStarted.Task;
			public Task<bool> Stopped => BleDiscoveryService._bleDiscoveryServiceStopped.Task;

			/// <summary>
			/// Drops any printer not touched in the last 6 seconds, and notifies the application
			/// only if at least one printer was removed.
			/// </summary>
			private void RemovePrintersThatWereNotSeen () {
				lock (_bleDiscoveryServiceImplementationLock) {
					// Iterates over a copy because entries are removed from the live list inside
					// the loop.
					List<BleGenericPrinterInformation> list = new List<BleGenericPrinterInformation> (_discoveredBleDevices);
					bool areRemoved = false;
					foreach (var bleDevice in list) {
						const int lostWaitTimeSeconds = 6;
						DateTime timeAgo = DateTime.UtcNow.Subtract (new TimeSpan (0, 0, lostWaitTimeSeconds));
						if (bleDevice.WasNotSeenSince (timeAgo)) {
							_discoveredBleDevices.Remove (bleDevice);
							areRemoved = true;
						}
					}
					if (areRemoved) {
						NotifyApplication ();
					}
				}
			}

			// The BLE device was discovered; but not necessarily an actual printer. 
			// This method will add the drivers that are actual BLE printers
			// into the list of discoered devices.
			public void HandleDiscoveredBleDevices (BleDevice[] bleDevices, BleGenericPrinterInformation[] informationAboutBleDevices) {
				lock (_bleDiscoveryServiceImplementationLock) {
					// Once the scan loop has ended, the callback is null and late scan results are
					// ignored.
					if (_bleDeviceDiscovered == null) {
						return;
					}
					bool areAdded = false;

					// Both arrays are indexed together, so the information array must be at least
					// as long as the device array.
					for (int index = 0; index < bleDevices.Length; index++) {
						BleDevice device = bleDevices[index];
						BleGenericPrinterInformation info = informationAboutBleDevices[index];

						string printerName = info.InitialPrinterName;
						if (string.IsNullOrWhiteSpace (printerName)) {
							// maybe a printer; but not associated with a printer driver so it doesn't matter
							continue;
						}

						bool containsPrinterDriver = false;
						foreach (string driverName in _blePrinterDriverNames) {
							// This is a substring match, so a name such as "XY-100 abc" matches
							// the driver name "XY-100".
							if (printerName.Contains (driverName)) {
								containsPrinterDriver = true;
								break;
							}
						}
						if (!containsPrinterDriver) {
							continue;
						}

						// Printers are keyed by InitialPrinterName; a repeat sighting refreshes
						// connections, ownership and its last-seen time instead of adding a
						// duplicate.
						int existingIndex = _discoveredBleDevices.FindIndex (item => item.InitialPrinterName == printerName);
						if (existingIndex >= 0) {
							// already in list
							_discoveredBleDevices[existingIndex].ActiveConnections = info.ActiveConnections;
							_discoveredBleDevices[existingIndex].Owned = info.Owned;
							_discoveredBleDevices[existingIndex].Touch ();
							// A refresh also counts as a change, so the application is told about
							// ownership or connection updates.
							areAdded = true;
							continue;

						}
						// not in list
						areAdded = true;
						info.Touch ();
						_discoveredBleDevices.Add (info);
						continue;

					}

					if (!areAdded) {
						return;
					}
					NotifyApplication ();
				}
			}

			/// <summary>
			/// Sends at most one notification until the application reads DiscoveredBleDevices,
			/// which re-arms the flag. Callers hold the implementation lock, so the application is
			/// told on another thread: it may then read the list from any thread without waiting
			/// for this lock while holding the service's.
			/// </summary>
			private void NotifyApplication () {
				if (_notificationWasSent) {
					return;
				}
				_notificationWasSent = true;
				var bleDeviceDiscovered = _bleDeviceDiscovered;
				Task.Run (() => bleDeviceDiscovered.Invoke (_sessionGuid));
			}

			public void Start () {
				lock (_bleDiscoveryServiceImplementationLock) {
					if (_bleServiceDiscoveryTask != null) {
						return;
					}
					_bleServiceDiscoveryTask = new Task (MainTask, CancellationToken.None, TaskCreationOptions.LongRunning);
					_bleServiceDiscoveryTask.Start ();
				}
			}

			public void Stop () {
				_bleDiscoveryServiceStop.TrySetResult (true);
			}

			public Guid SessionGuid {
				get {
					return _sessionGuid;
				}
			}

			public List<BleGenericPrinterInformation> DiscoveredBleDevices {
				get {
					// Reading the list re-arms notifications and returns a copy, so callers never
					// see the list change under them.
					lock (_bleDiscoveryServiceImplementationLock) {
						_notificationWasSent = false;
						return new List<BleGenericPrinterInformation> (_discoveredBleDevices);
					}
				}
			}

			/// <summary>
			/// This is async void, so any exception escaping here is not observed by any caller.
			/// </summary>
			private async void MainTask () {
				_bleDiscoveryServiceStarted.SetResult (true);

				//~~
				// We use a callback to get the print driver corresponding to a BLE printer. 
				// We also need to clean up if the printer is lost; but we can't until all
				// the callbacks are delivered for that iteration.
				//
				// So we start the platform-specific scanning. When the callback is complete: 
				//   We'll remove lost printers
				//~~
				while (true) {
					// The scan blocks for up to 30000 ms or until stop is signalled; a false
					// result ends the loop.
					bool foundSomething = _bleDiscoveryServiceInterface.ScanForBleDevices (this, _bleDiscoveryServiceStop, 30000);
					if (!foundSomething) {
						break;
					}

					RemovePrintersThatWereNotSeen ();

					Task [] tasks = { _bleDiscoveryServiceStop.Task };
					int index = -1;
					// Pauses for 250 ms between scans, but ends the loop at once if stop has been
					// signalled.
					index = Task.WaitAny (tasks, 250);
					if (index >= 0) {
						await tasks[index];
						break;
					}
				}

				lock (_bleDiscoveryServiceImplementationLock) {
					// Cleared under the lock so that a scan callback racing with shutdown sees
					// null and returns.
					_bleDeviceDiscovered = null;
				}

				BleDiscoveryService.OnStopped ();
			}
		}
	}
}
