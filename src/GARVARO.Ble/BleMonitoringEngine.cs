using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using GARVARO.MonitoringEngine;
using PrintEngine.Common.Framework;

namespace GARVARO.Ble {
	/// <summary>
	/// Owns at most one printer connection at a time. It reconnects after unexpected drops and
	/// reports state through handlers whose notifications are coalesced until the state is read.
	/// </summary>
	public static class BleMonitoringEngine {
		private static object _bleMonitoringEngineLock = new object ();
		private static int _reconnectDelay = 0;
		private static BleDeviceConnectionBase _currentMonitoringEngineConnection;
		private static CancellationTokenSource _stopMonitoringEvent;
		private static TaskCompletionSource<BleConnectResult> _monitoringStartedEvent;
		private static TaskCompletionSource<BleDisconnectResult> _monitoringStoppedEvent;
		private static volatile bool _stopMonitoringExecuted;
		private static MonitoringEngineState _monitoringEngineState = MonitoringEngineState.Initial;
		private static BlePiclState _blePiclState;
		private static bool _sentMonitoringEngineStateChanged;
		private static bool _sentBlePiclStateChanged;
		private static readonly Dictionary<string, string> _invalidSessionMap = new Dictionary<string, string> ();

		public static Action<PrinterServices.PrinterInformation> MonitoringEngineStateChangedHandler { get; set; }
		public static Action<PrinterServices.PrinterInformation> MonitoringEngineBlePiclStateChangedHandler { get; set; }
		public static PiclBmpService CurrentPiclBmpService { get; set; }

		public static Task<BleConnectResult> StartMonitoring (PrinterServices.PrinterInformation printerInfo, PiclBmpService piclBmpService) {
			// Taken under the lock: a connect that fails at once may clear the start event before
			// this method returns.
			Task<BleConnectResult> monitoringStarted = null;

			if (printerInfo is PrinterServices.BleGenericPrinterInformation bleInfo) {
				string deviceName = bleInfo.InitialPrinterName;
				string sessionOwnershipGuid = bleInfo.SessionOwnershipGuid.ToString ();

				// set our platform-specific apollo file transfer delegates
				CurrentPiclBmpService = piclBmpService;

				lock (_bleMonitoringEngineLock) {
					// A device whose session lost ownership is refused for that same session guid;
					// a new session guid may connect again.
					if (_invalidSessionMap.ContainsKey (deviceName)) {
						if (_invalidSessionMap[deviceName] == sessionOwnershipGuid) {
							return Task.FromResult (new BleConnectResult (
								false,
								BleConnectError.RemoteOwnershipWasPreviouslyTakenAway,
								false
							));
						}
					}

					if (_currentMonitoringEngineConnection == null) {
						SetupNewConnection (printerInfo, true);
						monitoringStarted = _monitoringStartedEvent.Task;

					} else {
						// Starting again on the printer already being monitored shares the pending
						// or completed start result.
						if (_currentMonitoringEngineConnection.PrinterInformation.InitialPrinterName == deviceName) {
							return _monitoringStartedEvent.Task;
						}

						string currentDebugName = _currentMonitoringEngineConnection.PrinterInformation.DebugName;
						return Task.FromResult (new BleConnectResult (
							false,
							BleConnectError.ConnectedToDifferentPrinter,
							false
						));
					}
				}


				// The monitoring loop is started outside the lock; it reads the connection that
				// SetupNewConnection just stored.
				var mainMonitoringTask = new Task (MainMonitoringEngineTask, CancellationToken.None);
				mainMonitoringTask.Start ();
			}



			// This is also reached when printerInfo is not BLE information; the task returned then
			// belongs to whatever connection was set up last, or tells that there is none.
			lock (_bleMonitoringEngineLock) {
				return monitoringStarted ?? _monitoringStartedEvent?.Task ?? Task.FromResult (new BleConnectResult (false, BleConnectError.NullBluetoothDevice, null));
			}
		}

		// As we are receiving callbacks from native code, we're not 100% sure that a connection will still exist. 
		private static T TryToRunAsyncPrinterOperation<T> (PrinterServices.PrinterInformation printerInfo, Func<T> runAsyncPrinterOperation) {
			lock (_bleMonitoringEngineLock) {
				if (_currentMonitoringEngineConnection == null) {
					// there isn't a connection; our callback is late - ignore it
					return (T)Activator.CreateInstance (typeof (T), new object[] { ApolloOperationRequestResult.NotConnected });
				}
				if (printerInfo.InitialPrinterName != _currentMonitoringEngineConnection.PrinterInformation.InitialPrinterName) {
					// there is a connection; but it's to a different printer; ignore callback.
					return (T)Activator.CreateInstance (typeof (T), new object[] { ApolloOperationRequestResult.WrongPrinter });
				}
				return runAsyncPrinterOperation.Invoke ();
			}
		}

		public static ClearApolloSessionIdentifierOperation ClearSessionIdentifierOnPrinter (PrinterServices.PrinterInformation printerInfo) {
			return TryToRunAsyncPrinterOperation (printerInfo, () => {
				return _currentMonitoringEngineConnection.ClearSessionIdentifier ();
			});
		}

		public static PrivatePiclRequestOperation UploadAnalyticsFile (string filePath, PrinterServices.PrinterInformation printerInfo, string analyticsFileName, bool lockLz4) {
			return TryToRunAsyncPrinterOperation (printerInfo, () => {
				return _currentMonitoringEngineConnection.UploadAnalyticsFile (filePath, analyticsFileName, lockLz4);
			});
		}

		public static DownloadPiclRequestOperation DownloadFile (PrinterServices.PrinterInformation printerInfo, string fileName, string location, long fileSize, string hash, string localFileName, Action<int> progressAction) {

			return TryToRunAsyncPrinterOperation (printerInfo, () => {
				return _currentMonitoringEngineConnection.DownloadFile (fileName, location, fileSize, hash, localFileName, progressAction);
			});
		}

		public static Task<BleDisconnectResult> StopMonitoring (
			string deviceName = null,
			byte[] sessionOwnershipGuidAsBytes = null,
			StopMonitoringStrategy stopMonitoringStrategy = StopMonitoringStrategy.Always,
			bool verifySessionOwnershipGuid = true
		) {
			lock (_bleMonitoringEngineLock) {
				if (_currentMonitoringEngineConnection == null) {
					return Task.FromResult (new BleDisconnectResult (true, DisconnectReason.NoConnection));
				}

				string currentDeviceName = _currentMonitoringEngineConnection.PrinterInformation.InitialPrinterName;
				byte[] currentSessionAsBytes = _currentMonitoringEngineConnection.PrinterInformation.SessionOwnershipGuidAsBytes ();
				// The device only counts as monitored when the name matches and, unless
				// verification is turned off, the session guid bytes match as well.
				bool isCurrentConnectionBeingMonitored = (deviceName != null) && (deviceName == currentDeviceName);
				bool doesGuidMatch = (sessionOwnershipGuidAsBytes != null) && ((new Guid (sessionOwnershipGuidAsBytes)) == new Guid (currentSessionAsBytes));
				bool isBeingMonitoredOk = isCurrentConnectionBeingMonitored && (verifySessionOwnershipGuid ? doesGuidMatch : true);

				bool dontStopIfBeingMonitored = (stopMonitoringStrategy == StopMonitoringStrategy.DontStopIfBeingMonitored);
				bool dontStopIfNotBeingMonitored = (stopMonitoringStrategy == StopMonitoringStrategy.DontStopIfNotBeingMonitored);
				// DontStopIfBeingMonitored keeps a matching connection;
				// DontStopIfNotBeingMonitored leaves a connection to some other printer alone.
				// Either way a success result is returned.
				if (isBeingMonitoredOk && dontStopIfBeingMonitored) {
					// The requested printer is being monitored; keep the connection.
					return Task.FromResult (new BleDisconnectResult (true, DisconnectReason.IgnoredSinceOk));
				} else if (!isBeingMonitoredOk && dontStopIfNotBeingMonitored) {
					// Trying to stop the connection to X; but they're connected to Y 
					return Task.FromResult (new BleDisconnectResult (true, DisconnectReason.IgnoredSinceOk));
				}

				// ok, it's connected; or at least in the process of getting connected.

				if (!_stopMonitoringExecuted) {
					// Cancellation happens only once per connection; the flag is also read by
					// Disconnect to suppress automatic reconnects.
					_stopMonitoringEvent.Cancel ();
				}
				_stopMonitoringExecuted = true;
				return _monitoringStoppedEvent.Task;
			}
		}

		public static MonitoringEngineState GetMonitoringEngineState () {
			lock (_bleMonitoringEngineLock) {
				// Reading the state re-arms the state-change notification; the picl state getter
				// below works the same way.
				_sentMonitoringEngineStateChanged = false;
				return _monitoringEngineState;
			}
		}

		public static BlePiclState GetBlePiclState () {
			lock (_bleMonitoringEngineLock) {
				_sentBlePiclStateChanged = false;
				return _blePiclState;
			}
		}

		// _monitoringEngineLock is allowed to be locked when calling this method.
		private static void SetupNewConnection (PrinterServices.PrinterInformation printerInfo, bool firstTime) {
			// A reconnect reports ReconnectingAfterSessionOwnershipWasSeized instead of
			// Monitoring.
			FireMonitoringEngineStateChanged (printerInfo, firstTime ? MonitoringEngineState.Monitoring :
				MonitoringEngineState.ReconnectingAfterSessionOwnershipWasSeized);

			_stopMonitoringExecuted = false;
			_monitoringStartedEvent = new TaskCompletionSource<BleConnectResult> (TaskCreationOptions.RunContinuationsAsynchronously);
			_monitoringStoppedEvent = new TaskCompletionSource<BleDisconnectResult> (TaskCreationOptions.RunContinuationsAsynchronously);
			_stopMonitoringEvent?.Dispose ();
			_stopMonitoringEvent = new CancellationTokenSource ();
			// A reconnect waits 1000 ms first so the old connection has time to disappear; the
			// first connection does not wait.
			_reconnectDelay = firstTime ? 0 : 1000;

			IBleConnectionFactory factory = (IBleConnectionFactory)DI.Container.GetInstance (typeof (IBleConnectionFactory));
			_currentMonitoringEngineConnection = factory.CreateConnection (printerInfo, CurrentPiclBmpService);
		}

		private static void MainMonitoringEngineTask () {
			try {
				MainMonitoringEngineImplementation ();
			} finally {
			}
		}

		// May be called on multiple threads; because connection may finish at any time.
		// _monitoringEngineLock is allowed to be locked when calling this method.
		private static void MainMonitoringEngineImplementation () {
			// Captured once; Disconnect may replace the connection with a new one built from the
			// same printer information.
			BleGenericPrinterInformation printerInfo = _currentMonitoringEngineConnection.PrinterInformation;
			string currentDebugName = printerInfo.DebugName;

			while (true) {

				// allow some time for old connection to vanish.
				try {
					if (_reconnectDelay > 0) {
						_stopMonitoringEvent.Token.WaitHandle.WaitOne (_reconnectDelay);
					}
				} catch (OperationCanceledException) {
				}

				FireMonitoringEngineStateChanged (printerInfo, MonitoringEngineState.Connecting);

				Task<BleConnectResult> connectTask = _currentMonitoringEngineConnection.Connect ();

				// Wait until the attempt to connect is complete; or 'stop monitoring' is called; which ever comes first.
				Task[] tasks = { connectTask };
				int index = -1;
				try {
					// Index stays -1 when stop is requested before the connect attempt finishes.
					index = Task.WaitAny (tasks, _stopMonitoringEvent.Token);
				} catch (OperationCanceledException) {
					index = -1;
				} catch (System.ObjectDisposedException) {
				}

				// If 'index' is less than zero: 
				//   StopMonitoring was called before the attempt to connect completed.
				// Otherwise:
				//   The attempt to connect completed; it may or may not have succeeded.

				BleConnectResult bleConnectResult;
				// Handle results 
				if (index >= 0) {
					bleConnectResult = connectTask.Result;
				} else {
					bleConnectResult = new BleConnectResult (
						false,
						BleConnectError.UserDisconnect,
						null
					);
				}
				// TrySetResult is used because the same start event may already be completed.
				_monitoringStartedEvent.TrySetResult (bleConnectResult);

				// From now on, we are operating with a valid connection; or one that could have been valid at some moment.
				// We will die when the connection dies; and automatically attempt to reconnect if it wasn't a normal stop.
				if (bleConnectResult.Connected) {
					FireMonitoringEngineStateChanged (printerInfo, MonitoringEngineState.Connected);

					// While we are connected, we want to watch for the 'connection lost event'
					// it can come from a variety of sources
					// Wait for either the connection to drop,
					// or the user to request the connection to stop.
					Task[] connectionEvents = { _currentMonitoringEngineConnection.Disconnected, _currentMonitoringEngineConnection.BlePiclStateChangedEvent };
					bool automaticReconnect = false;
					try {
						while (true) {
							// Index 1 is a picl state change; any other index means the connection
							// dropped, which leads to an automatic reconnect.
							int result = Task.WaitAny (connectionEvents, _stopMonitoringEvent.Token);
							if (result != 1) {
								break;
							}

							// Ble Picl state changed; manage it.
							lock (_bleMonitoringEngineLock) {
								_blePiclState = _currentMonitoringEngineConnection.GetBlePiclStateAndRearm ();
								// The state-changed task is replaced after each change, so the new
								// one must be swapped in or the wait would fire again immediately.
								connectionEvents[1] = _currentMonitoringEngineConnection.BlePiclStateChangedEvent;
								FireBlePiclStateChanged (_currentMonitoringEngineConnection.PrinterInformation);
							}
						}
						automaticReconnect = true;
					} catch (OperationCanceledException) {
						// this occurs when _stopMonitoringEvent is triggered by the user requesting a disconnect.
					} catch (System.ObjectDisposedException) {
						// this occurs when Wait occurs on a Disposed TCS.  Should not occur, but if it does, this is the correct course of action.
					} catch (Exception) {
						// unlikely to occur.
					}

					FireMonitoringEngineStateChanged (printerInfo, MonitoringEngineState.Disconnecting);

					automaticReconnect = Disconnect (bleConnectResult, automaticReconnect);
					if (automaticReconnect) {
						continue;
					}
				} else {

					FireMonitoringEngineStateChanged (printerInfo, MonitoringEngineState.Disconnecting);

					// It didn't connect at all! Handle it
					bool automaticReconnect = bleConnectResult.Ownership == Ownership.OwnedBySomeoneElse;

					bool retry = Disconnect (bleConnectResult, !automaticReconnect);
					if (retry) {
						continue;
					}
				}

				// if we got this far, our job is done.
				break;
			}

			// Monitoring Engine is in a state where it is confirmed that there isn't a session owner
		}

		// Returns **true** if we are in a state where we can retry the connection session
		// Returns **false** if we are in a state where we do not retry.
		// _monitoringEngineLock is allowed to be locked when calling this method.
		private static bool Disconnect (BleConnectResult bleConnectResult, bool attemptToReconnect) {
			BleGenericPrinterInformation printerInfo = _currentMonitoringEngineConnection.PrinterInformation;
			string currentDeviceName = printerInfo.InitialPrinterName;
			string currentDebugName = printerInfo.DebugName;

			// Disconnect should not take more than 2 seconds. It may already be in the process of disconnecting.
			Task<BleDisconnectResult> disconnectTask = _currentMonitoringEngineConnection.Disconnect ();
			// Waits in 2-second slices with no upper limit, so a disconnect that never completes
			// blocks here indefinitely.
			while (!disconnectTask.Wait (2000)) {
			}
			BleDisconnectResult disconnectResult = disconnectTask.Result;

			lock (_bleMonitoringEngineLock) {
				// Save the disconnected monitoring results
				TaskCompletionSource<BleDisconnectResult> monitoringStoppedEventLocal = _monitoringStoppedEvent;

				// Release the old connection
				_currentMonitoringEngineConnection = null;
				_monitoringStartedEvent = null;
				_monitoringStoppedEvent = null;
				_sentMonitoringEngineStateChanged = false;
				_sentBlePiclStateChanged = false;
				_blePiclState = null;
				FireBlePiclStateChanged (printerInfo);

				if (_stopMonitoringEvent != null) {
					try {
						// Cancels any waiter still tied to the old connection; SetupNewConnection
						// creates a fresh token source for a retry.
						_stopMonitoringEvent.Cancel ();
					} catch {
					}
				}

				// we may not end up retrying; but the local version is very important because we
				// need it for the notification.
				if (_stopMonitoringExecuted) {
					// User requested a stop; so we don't want to automatically retry.
					attemptToReconnect = false;
				}

				if (!attemptToReconnect) {
					if ((bleConnectResult != null) && (bleConnectResult.Ownership == Ownership.OwnedBySomeoneElse)) {
						FireMonitoringEngineStateChanged (printerInfo, MonitoringEngineState.MonitoringStoppedOwnedBySomeoneElse);
					} else {
						FireMonitoringEngineStateChanged (printerInfo, MonitoringEngineState.MonitoringStopped);
					}
					monitoringStoppedEventLocal.TrySetResult (disconnectResult);
					return false;
				}

				if (disconnectResult.DisconnectReason == DisconnectReason.OwnershipTakenAway) {
					// Someone else has ownership; don't retry; and notify
					FireMonitoringEngineStateChanged (printerInfo, MonitoringEngineState.MonitoringStoppedLostOwnership);
					monitoringStoppedEventLocal.TrySetResult (disconnectResult);
					// Records this session guid so that StartMonitoring refuses this device until
					// a different session is used.
					_invalidSessionMap[currentDeviceName] = printerInfo.SessionOwnershipGuid.ToString ();
					return false;
				}

				if ((bleConnectResult != null) && (bleConnectResult.Ownership == Ownership.OwnedBySomeoneElse)) {
					// Could not connect because someone else has ownership; on the initial connection; and this is an intentional stop
					FireMonitoringEngineStateChanged (printerInfo, MonitoringEngineState.MonitoringStoppedOwnedBySomeoneElse);
					monitoringStoppedEventLocal.TrySetResult (disconnectResult);
					return false;
				}

				// The user did not request a stop, and the pervious session was not owned by someone else.
				// We ought to retry this connection.

				SetupNewConnection (printerInfo, false);

				return true;
			}
		}

		// _monitoringEngineLock is allowed to be locked when calling this method.
		private static void FireMonitoringEngineStateChanged (PrinterServices.PrinterInformation printerInformation, MonitoringEngineState monitoringEngineState) {
			// Make sure it isn't locked
			Action<PrinterServices.PrinterInformation> notificationDelegate;
			lock (_bleMonitoringEngineLock) {
				// The state is always updated, even when the notification is skipped because one
				// is already pending.
				_monitoringEngineState = monitoringEngineState;
				if (_sentMonitoringEngineStateChanged) {
					return;
				}
				_sentMonitoringEngineStateChanged = true;
				notificationDelegate = MonitoringEngineStateChangedHandler;
			}

			if (notificationDelegate == null) {
				return;
			}

			// no need to lock on the delegate.
			try {
				notificationDelegate.Invoke (printerInformation);
			} catch {
				// developer error; ignore it
			}
		}

		// _monitoringEngineLock is allowed to be locked when calling this method.
		private static void FireBlePiclStateChanged (PrinterServices.PrinterInformation printerInformation) {
			// Make sure it isn't locked
			Action<PrinterServices.PrinterInformation> notificationDelegate;
			lock (_bleMonitoringEngineLock) {
				if (_sentBlePiclStateChanged) {
					return;
				}
				_sentBlePiclStateChanged = true;
				notificationDelegate = MonitoringEngineBlePiclStateChangedHandler;
			}

			if (notificationDelegate == null) {
				return;
			}

			// no need to lock on the delegate.
			try {
				notificationDelegate.Invoke (printerInformation);
			} catch {
				// developer error; ignore it
			}
		}
	}
}
