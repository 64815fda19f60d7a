/*
 * Keeps one BLE connection to a printer alive on a long-running background task. Connect starts
 * that task: the platform subclass opens the link, a session ownership GUID is written, the PICL
 * service is started and properties are subscribed, and then a loop waits for a user disconnect, a
 * system disconnect or a queued operation. Callers hold at most one ApolloOperation at a time in a
 * single slot filled by StartAsyncPrinterOperation, and the loop runs it step by step. Outgoing
 * bytes are split into MTU-sized numbered packets by SendDataToPrinter, and incoming notifications
 * are reassembled by a PiclDataProcessor and routed to directory browsing, file upload,
 * boot-property parsing or general dispatch. TaskCompletionSources guarded by _connectionLock,
 * plus a lock on _bleBidi, pass state between caller threads, notification callbacks and the
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Threading;
using GARVARO.MonitoringEngine;
using PrintEngine.Logging;
using LZ4ps;
using PrintEngine.Common.Framework;

namespace GARVARO.Ble
{
	/// <summary>
	/// Subclasses supply the platform transport: opening the link, writing characteristics,
	/// disconnecting and closing. They feed received PICL notification bytes back in through
	/// HandleIncomingPiclPacketData.
	/// </summary>
	public abstract class BleDeviceConnectionBase
	{
		public const string APOLLO_SERVICE_UUID = "0000fd1c-0000-1000-8000-00805f9b34fb";
		public const string APOLLO_SERVICE_SESSION_ID_CHARACTERISTIC_UUID = "fc0018d8-cf12-46be-87b1-cce29b1e6c34";
		public const string APOLLO_SERVICE_PRINT_JOB_CHARACTERISTIC_UUID = "7d9d9a4d-b530-4d13-8d61-e0ff445add19";
		public const string APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID = "a61ae408-3273-420c-a9db-0669f4f23b69";
		public const string APOLLO_SERVICE_PICL_RESPONSE_CHARACTERISTIC_UUID = "786af345-1b68-c594-c643-e2867da117e3";
		public const string APOLLO_SERVICE_PICL_RESPONSE_CONFIG_DESCRIPTOR_UUID = "00002902-0000-1000-8000-00805f9b34fb";

		/// <summary>
		/// Bytes of each write reserved for ATT overhead. SendDataToPrinter subtracts this and its
		/// own 3-byte header, so an MTU of 185 leaves 177 data bytes per packet.
		/// </summary>
		protected const int _attMtuOverhead = 5;

		/// <summary>
		/// Guards connection start, the disconnect flag and the single current-operation slot,
		/// which are shared by caller threads and the background loop.
		/// </summary>
		private object _connectionLock;
		private Task _connectionTask;
		/// <summary>
		/// Set by Disconnect and by the loop when it ends the connection. If it is set before any
		/// connection task exists, Connect refuses with AlreadyDisconnected.
		/// </summary>
		private bool _disconnectWasCalled;
		/// <summary>
		/// Completed once with the outcome of the connect attempt. TrySetResult keeps the first
		/// value, so later calls such as the wrapper's finally cannot overwrite it.
		/// </summary>
		private TaskCompletionSource<BleConnectResult> _connected;
		private TaskCompletionSource<BleDisconnectResult> _disconnected;
		/// <summary>
		/// Completing either disconnect source wakes the main loop and also ends the waits inside
		/// characteristic writes and WaitForRequestToComplete.
		/// </summary>
		private TaskCompletionSource<BleDisconnectResult> _userDisconnect;
		private TaskCompletionSource<BleDisconnectResult> _systemDisconnect;
		/// <summary>
		/// Completed whenever a full PICL packet has been handled. The external source is replaced
		/// by GetBlePiclStateAndRearm; the internal one is replaced by setup code before each
		/// request whose answer it waits for.
		/// </summary>
		private TaskCompletionSource<bool> _piclChangedExternalManualResetEvent;
		private TaskCompletionSource<bool> _piclChangedInternalManualResetEvent;
		private BlePiclState _bleBidi;
		/// <summary>
		/// Null until the printer answers the session GUID write with an application status; true
		/// when that status is 0.
		/// </summary>
		private bool? _haveOwnership;
		/// <summary>
		/// Completed by StartAsyncPrinterOperation to wake the loop. It is replaced with a fresh
		/// source only when the current operation finishes, so the loop keeps coming back to a
		/// multi-step operation.
		/// </summary>
		private TaskCompletionSource<bool> _currentOperationQueued;
		private ApolloOperation _currentOperation;
		/// <summary>
		/// True only from successful setup until the loop's cleanup, and read under the lock by
		/// StartAsyncPrinterOperation.
		/// </summary>
		private volatile bool _operationQueueReady;
		private PiclDataProcessor _piclDataProcessor;
		private GARVARO.MonitoringEngine.PiclBmpService _piclBmpService;
		/// <summary>
		/// Subscribe packet built from the boot-properties reply. While it is null,
		/// HandleIncomingFullPiclPacket treats the next ordinary packet as that reply.
		/// </summary>
		private byte[] _fullPiclsubscribeRequests;
		/// <summary>
		/// Bytes still expected for the upload in progress. While above zero, incoming packets are
		/// written to _uploadFile.
		/// </summary>
		private int _uploadSize;
		private BinaryWriter _uploadFile;
		private string _uploadFilePath;
		private bool _uploadLocked;
		/// <summary>
		/// When true, the next complete packet is stored in _directoryResponse instead of being
		/// dispatched.
		/// </summary>
		private bool _gettingDirectory;
		private byte[] _directoryResponse;

		protected BleDeviceConnectionBase(PrinterInformation printerInformation, GARVARO.MonitoringEngine.PiclBmpService piclBmpService)
		{
			this._connectionLock = new object();
			// RunContinuationsAsynchronously keeps awaiters from running inline on the thread that
			// completes the source, such as the background loop or a notification callback.
			this._connected = new TaskCompletionSource<BleConnectResult>(TaskCreationOptions.RunContinuationsAsynchronously);
			this._disconnected = new TaskCompletionSource<BleDisconnectResult>(TaskCreationOptions.RunContinuationsAsynchronously);
			this._userDisconnect = new TaskCompletionSource<BleDisconnectResult>(TaskCreationOptions.RunContinuationsAsynchronously);
			this._systemDisconnect = new TaskCompletionSource<BleDisconnectResult>(TaskCreationOptions.RunContinuationsAsynchronously);
			this._piclChangedExternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			this._piclChangedInternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			this._bleBidi = new BlePiclState();
			this._currentOperationQueued = new TaskCompletionSource<bool>();
			this._piclDataProcessor = new PiclDataProcessor();
			this._piclBmpService = piclBmpService;
			this.PrinterInformation = printerInformation as BleGenericPrinterInformation;
		}

		/// <summary>
		/// Connect to device and return when connection established and error/reason if not.
		/// If disconnect called before connect calls back will return false with reason could not connect.
		/// </summary>
		public Task<BleConnectResult> Connect()
		{
			var debugName = this.PrinterInformation.DebugName;
			lock (this._connectionLock)
			{
				// A second call while a connection task exists shares the first attempt's result
				// instead of starting another task.
				if (this._connectionTask != null)
				{
					return this._connected.Task;
				}

				// A Disconnect that came before any connection task leaves this object unable to
				// connect.
				if (this._disconnectWasCalled)
				{
					return Task.FromResult(
						new BleConnectResult(false, BleConnectError.AlreadyDisconnected, false));
				}

				// LongRunning, because the loop blocks in Task.WaitAny for the whole life of the
				// connection.
				this._connectionTask = new Task(this.MainConnectionTaskForPlatformWrapper, CancellationToken.None, TaskCreationOptions.LongRunning);
				this._connectionTask.Start();
				return this._connected.Task;
			}
		}

		/// <summary>
		/// Puts a new operation into the single slot the background loop reads. If an operation is
		/// already pending it returns an instance built through T's (ApolloOperationRequestResult)
		/// constructor with Busy; before setup finishes, or after the loop has exited, it returns
		/// one with NotReady. The factory runs only when the operation is accepted, and it runs
		/// under the lock.
		/// </summary>
		private T StartAsyncPrinterOperation<T>(Func<T> createAsyncApolloOperation) where T : ApolloOperation
		{
			lock (this._connectionLock)
			{
				if (this._currentOperation != null)
				{
					return Activator.CreateInstance(typeof(T), ApolloOperationRequestResult.Busy) as T;
				}

				if (!this._operationQueueReady)
				{
					return Activator.CreateInstance(typeof(T), ApolloOperationRequestResult.NotReady) as T;
				}

				var apolloOperation = createAsyncApolloOperation();
				this._currentOperation = apolloOperation;
				// Wakes the loop; TrySetResult tolerates a source that is already completed.
				this._currentOperationQueued.TrySetResult(true);
				return apolloOperation;
			}
		}
		/// <summary>
		/// Clears the session ownership identifier on the printer by writing an empty Guid.
		/// </summary>
		public ClearApolloSessionIdentifierOperation ClearSessionIdentifier()
		{
			return this.StartAsyncPrinterOperation(() => new ClearApolloSessionIdentifierOperation(ApolloOperationRequestResult.Accepted));
		}

		/// <summary>
		/// Queues the given PICL requests to be sent to the printer one at a time.
		/// </summary>
		public PrivatePiclRequestOperation PrivatePiclRequest(List<byte[]> propertyGetRequests)
		{
			// The loop consumes the list in place, removing and sending one entry per pass until
			// the list is empty.
			return this.StartAsyncPrinterOperation(() =>
				new PrivatePiclRequestOperation(ApolloOperationRequestResult.Accepted, propertyGetRequests));
		}

		/// <summary>
		/// Queues one upload command. The service may rewrite the target path through the ref
		/// argument. The file content arrives later as incoming packets handled by
		/// HandleIncomingFullPiclPacket, after this operation has already completed.
		/// </summary>
		public PrivatePiclRequestOperation UploadAnalyticsFile(string filePath, string analyticsFileName, bool lockLz4)
		{
			// Stored in fields because the packet handler that writes the file reads these fields,
			// not the operation.
			this._uploadFilePath = filePath;
			this._uploadLocked = lockLz4;
			var propertyGetRequests = new List<byte[]>();
			var uploadRequest = this._piclBmpService.GetUploadAnalyticsFileCommand(ref this._uploadFilePath, analyticsFileName, lockLz4);
			if (uploadRequest == null)
			{
				// Returns null rather than a Busy or NotReady operation when no command could be
				// built, and nothing is queued.
				return null;
			}

			propertyGetRequests.Add(uploadRequest);
			return this.StartAsyncPrinterOperation(() =>
				new PrivatePiclRequestOperation(ApolloOperationRequestResult.Accepted, propertyGetRequests));
		}

		/// <summary>
		/// Queues the download command followed by the bytes of localFileName; progressAction
		/// receives the running total of bytes sent.
		/// </summary>
		public DownloadPiclRequestOperation DownloadFile(string fileName, string location, long fileSize, string hash, string localFileName, Action<int> progressAction)
		{
			var downloadRequest = this._piclBmpService.GetDownloadFileCommand(fileName, location, fileSize, hash);
			if (downloadRequest == null)
			{
				return null;
			}

			return this.StartAsyncPrinterOperation(() =>
				new DownloadPiclRequestOperation(ApolloOperationRequestResult.Accepted, downloadRequest, localFileName, progressAction));
		}

		/// <summary>
		/// Also called from the packet handler after a locked .lz4 upload, where a Busy or NotReady
		/// result means the delete is simply not queued.
		/// </summary>
		public PrivatePiclRequestOperation DeleteAnalyticsFile(string analyticsFileName)
		{
			if (analyticsFileName == null)
			{
				return null;
			}

			var propertyGetRequests = new List<byte[]>();
			var deleteRequest = this._piclBmpService.GetDeleteAnalyticsFileCommand(analyticsFileName);
			if (deleteRequest == null)
			{
				return null;
			}

			propertyGetRequests.Add(deleteRequest);
			return this.StartAsyncPrinterOperation(() =>
				new PrivatePiclRequestOperation(ApolloOperationRequestResult.Accepted, propertyGetRequests));
		}

		/// <summary>
		/// Disconnect from device and return when disconnect complete.
		/// If disconnect called before connect, calls back any pending connect will return false with reason disconnect
		/// before connect.
		/// </summary>
		public Task<BleDisconnectResult> Disconnect()
		{
			var debugName = this.PrinterInformation.DebugName;
			lock (this._connectionLock)
			{
				var disconnectWasAlreadyCalled = this._disconnectWasCalled;
				this._disconnectWasCalled = true;

				// Stops the PICL service and discards any partly reassembled incoming data before
				// signalling the loop.
				if (this._piclBmpService != null)
				{
					this._piclBmpService.StopService(false, true);
					this._piclDataProcessor = new PiclDataProcessor();
				}

				// Only the first call completes the user disconnect; repeated calls just return
				// the pending or final result.
				if (!disconnectWasAlreadyCalled)
				{
					this.TrySetUserDisconnectResult(new BleDisconnectResult(true, DisconnectReason.UserDisconnect));
				}

				// With no connection task, nothing else would complete these sources, so they are
				// finished here. A pending Connect then sees DisconnectBeforeConnect.
				if (this._connectionTask == null)
				{
					if (!disconnectWasAlreadyCalled)
					{
						this._connected.TrySetResult(new BleConnectResult(false,
							BleConnectError.DisconnectBeforeConnect, null));
						this._disconnected.TrySetResult(new BleDisconnectResult(true,
							DisconnectReason.NoConnection));
					}
					return Task.FromResult(new BleDisconnectResult(true, DisconnectReason.NoConnection));
				}

				// Completes when MainConnectionTask records the loop's result.
				return this._disconnected.Task;
			}
		}

		/// <summary>
		/// Connect attempt state.
		/// </summary>
		public Task<BleConnectResult> Connected => this._connected.Task;

		/// <summary>
		/// Disconnect state, also gets set if we unable to connect.
		/// </summary>
		public Task<BleDisconnectResult> Disconnected => this._disconnected.Task;

		/// <summary>
		/// Associated printerInformation from configuration.
		/// If we were not passed BleGenericPrinterInformation this will be null.
		/// </summary>
		public BleGenericPrinterInformation PrinterInformation { get; }

		public BlePiclState GetBlePiclStateAndRearm()
		{
			// The source is replaced under the same lock the packet handler holds, so a change
			// after this call completes the new source. A caller that reads the state and then
			// awaits BlePiclStateChangedEvent therefore does not miss it.
			lock (this._bleBidi)
			{
				// Atomic read/rearm of the external change event.
				this._piclChangedExternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
				return this._bleBidi.Clone();
			}
		}

		/// <summary>
		/// Get a Task that will be completed as a result of a bidi data event.
		/// </summary>
		public Task<bool> BlePiclStateChangedEvent
		{
			get
			{
				lock (this._bleBidi)
				{
					// This can be awaited safely after completion.
					return this._piclChangedExternalManualResetEvent.Task;
				}
			}
		}

		/// <summary>
		/// MTU size of the connection.
		/// </summary>
		protected uint MTU { get; set; }

		/// <summary>
		/// Designated starting method for background connection task.
		/// </summary>
		protected void MainConnectionTaskForPlatformWrapper()
		{
			var debugName = this.PrinterInformation.DebugName;
			try
			{
				this.MainConnectionTaskForPlatform();
			}
			finally
			{
				// Completes _connected with Unknown if it is still pending when the platform
				// method returns or throws. An earlier result stays, because TrySetResult keeps
				// the first.
				this.TrySetConnectResult(new BleConnectResult(false, BleConnectError.Unknown, null));
			}
		}

		protected abstract void MainConnectionTaskForPlatform();

		/// <summary>
		/// async void: it awaits the whole connection lifetime and publishes the result through
		/// Disconnected. A null result becomes Unknown with success false.
		/// </summary>
		protected async void MainConnectionTask(string deviceName)
		{
			var bleDisconnectResult = await this.MainConnectionTaskImplementationAsync();
			if (bleDisconnectResult == null)
			{
				bleDisconnectResult = new BleDisconnectResult(false, DisconnectReason.Unknown);
			}

			this.TrySetDisconnectResult(bleDisconnectResult);
		}

		/// <summary>
		/// Runs the whole connection in order: connect, ownership check, setup, then the event
		/// loop. It returns the disconnect result that MainConnectionTask publishes.
		/// </summary>
		private async Task<BleDisconnectResult> MainConnectionTaskImplementationAsync()
		{
			var debugName = this.PrinterInformation.DebugName;
			BleDisconnectResult disconnectResult = null;
			try
			{
				#region Platform Semi-Specific

				// Platform connect; null means success, otherwise the error is reported to Connect
				// callers.
				var bleConnectError = this.MakeBleConnection();
				var ok = bleConnectError == null;

				if (ok)
				{
					var sessionOwnershipGuid = PrinterInformation.SessionOwnershipGuidAsBytesWithPrinterExtension();
					ok = this.WriteSessionOwnershipGuid(sessionOwnershipGuid);

					// Ownership holds only when the write succeeded and the printer answered with
					// status 0; no status at all (null) counts as not owned. The user disconnect
					// is completed so that the loop below exits on its first pass.
					if (!ok || !this._haveOwnership.HasValue || !this._haveOwnership.Value)
					{
						ok = false;
						this.TrySetUserDisconnectResult(new BleDisconnectResult(false, DisconnectReason.NoOwnership));
						this._connected.SetResult(new BleConnectResult(false, BleConnectError.DontHaveOwnership, this._haveOwnership));
					}
				}
				else
				{
					// On this branch bleConnectError is non-null, so .Value holds the platform's
					// error.
					this._connected.TrySetResult(new BleConnectResult(false,
						bleConnectError.Value, null));
					this.TrySetUserDisconnectResult(new BleDisconnectResult(false, DisconnectReason.ConnectionError));
				}

				// subscribe to picl properties, disconnect if unable
				if (ok)
				{
					ok = await SetupPrinterAsync();

					if (!ok)
					{
						// A failed subscription ends the connection through the system disconnect,
						// which the loop checks first.
						this.TrySetSystemDisconnectResult(new BleDisconnectResult(false,
							DisconnectReason.CouldNotSubscribeToPiclProperties));
					}
					else
					{
						// Gives the first notification after subscribing up to 2 s to arrive
						// before success is reported. A timeout is not treated as a failure.
						Task.WaitAny(new Task[] { this._piclChangedInternalManualResetEvent.Task }, 2000);
					}
				}

				if (ok)
				{
					// The slot is opened before Connect callers are released, so an operation
					// requested from their continuation can be accepted.
					this._operationQueueReady = true;
					this._connected.SetResult(new BleConnectResult(true, BleConnectError.Connected, this._haveOwnership));
				}

				// Cleared so that the finally block calls OnDisconnect itself unless the loop has
				// recorded a disconnect.
				this._disconnectWasCalled = false;

				#endregion

				//Normal processing loop
				while (true)
				{
					#region Platform Semi-Specific

					var tasks = new Task[]
					{
						this._userDisconnect.Task, this._systemDisconnect.Task, this._currentOperationQueued.Task
					};
					// The 3 s timeout only lets the loop pass while idle. Index 2 means the
					// queued-operation source completed; 0 or 1 is a disconnect.
					var index = Task.WaitAny(tasks, 3000);
					var queuedOperationCompleted = index == 2;
					if (index < 0)
					{
						//Timeout
					}
					else if (queuedOperationCompleted)
					{
						var operationResult = false;
						var currentOperationDone = true;

						#region Generic Distributor
						// Each pass handles one step of the current operation; the slot is
						// released only when currentOperationDone stays true.
						switch (this._currentOperation)
						{
							case ClearApolloSessionIdentifierOperation _:
								operationResult = this.WriteSessionOwnershipGuid(Guid.Empty.ToByteArray());
								break;
							case PrivatePiclRequestOperation privatePiclRequestOperation:
								// Sends one request per pass. The next pass comes at once, because
								// _currentOperationQueued stays completed. A failed send does not
								// stop the remaining requests, and only the last request's result
								// is reported.
								if (privatePiclRequestOperation.PropertyGetRequests.Count > 0)
								{
									// Cleared before each send so that a header type left from an
									// earlier reply is not applied to this request's reply.
									this._piclDataProcessor.HeaderType = PiclDataProcessor.PICLType.None;
									var request = privatePiclRequestOperation.PropertyGetRequests[0];
									privatePiclRequestOperation.PropertyGetRequests.Remove(request);
									operationResult = SendGetRequest(request);
								}

								// An operation with an empty list completes at once with result
								// false.
								currentOperationDone = privatePiclRequestOperation.PropertyGetRequests.Count == 0;
								break;
							case DownloadPiclRequestOperation downloadPiclRequestOperation:
								this._piclDataProcessor.HeaderType = PiclDataProcessor.PICLType.None;
								// The download command is sent first, then the local file content
								// follows over the same characteristic, unless the command failed.
								operationResult = SendGetRequest(downloadPiclRequestOperation.PropertyGetRequest);

								if (operationResult)
								{
									try
									{
										DownloadLocalFile(downloadPiclRequestOperation.LocalFilename,
											downloadPiclRequestOperation.ProgressAction);
									}
									catch (Exception ex)
									{
										operationResult = false;
										ProxyLogger.Instance.Error(typeof(BleDeviceConnectionBase), ex,
											$"An exception occurred while downloading file: {ex.Message}");
									}
								}

								// A download always finishes in a single pass, whether or not the
								// file transfer succeeded.
								currentOperationDone = true;
								break;
						}
						#endregion

						if (currentOperationDone)
						{
							// Completing, clearing the slot and replacing the wake-up source
							// happen together under the lock. StartAsyncPrinterOperation therefore
							// never sees an empty slot paired with an already completed wake-up
							// source.
							lock (this._connectionLock)
							{
								this._currentOperation.Completed.TrySetResult(operationResult);
								this._currentOperation = null;
								this._currentOperationQueued = new TaskCompletionSource<bool>();
							}
						}
					}
					else //Task user or system disconnect completed.
					{
						// The system disconnect is checked first, so its result wins when both
						// have completed.
						if (this._systemDisconnect.Task.IsCompleted)
						{
							// Set before OnDisconnect so that the finally block does not call it a
							// second time.
							this._disconnectWasCalled = true;
							this.OnDisconnect();
							disconnectResult = this._systemDisconnect.Task.Result;
							break;
						}

						if (this._userDisconnect.Task.IsCompleted)
						{
							this._disconnectWasCalled = true;
							this.OnDisconnect();
							disconnectResult = this._userDisconnect.Task.Result;
							break;
						}
					}
					#endregion
				}
			}
			finally
			{
				#region Platform Variable Cleanup
				// Calls OnDisconnect when the loop did not already do so. Errors from OnDisconnect
				// and OnClose are swallowed so the rest of the cleanup still runs.
				if (!this._disconnectWasCalled)
				{
					try
					{
						this.OnDisconnect();
					}
					catch
					{
					}
				}

				try
				{
					this.OnClose();
				}
				catch (Exception)
				{
				}
				#endregion
				// An upload cut off by the disconnect leaves no file open.
				lock (this._bleBidi)
				{
					this._uploadFile?.Dispose();
					this._uploadFile = null;
				}
				// Closing the queue and failing any pending operation lets callers awaiting
				// Completed resume with false. The slot is left set, so later requests are refused
				// as Busy or NotReady.
				lock (this._connectionLock)
				{
					this._operationQueueReady = false;
					if (this._currentOperation != null)
					{
						this._currentOperation.Completed.TrySetResult(false);
					}
				}

				if (disconnectResult == null)
				{
					disconnectResult = new BleDisconnectResult(true, DisconnectReason.Unknown);
				}
			}

			return disconnectResult;
		}

		/// <summary>
		/// Returns null on success, otherwise the reason the connection failed.
		/// </summary>
		protected abstract Nullable<BleConnectError> MakeBleConnection();

		/// <summary>
		/// Called when background task gets a disconnect and needs to disconnect connection.
		/// </summary>
		protected abstract void OnDisconnect();

		/// <summary>
		/// Called when disconnect state is being closed (which occurs after disconnect).
		/// </summary>
		protected abstract void OnClose();

		protected abstract bool WasOwnershipTakenAway();

		/// <summary>
		/// Sets the bleConnectResult - only the first call will set the value.
		/// </summary>
		/// <param name="bleConnectResult"></param>
		protected void TrySetConnectResult(BleConnectResult bleConnectResult)
		{
			this._connected.TrySetResult(bleConnectResult);
		}

		/// <summary>
		/// Sets the bleDisconnectResult - only the first call will set the value.
		/// </summary>
		/// <param name="bleDisconnectResult"></param>
		protected void TrySetDisconnectResult(BleDisconnectResult bleDisconnectResult)
		{
			this._disconnected.TrySetResult(bleDisconnectResult);
		}

		/// <summary>
		/// Completing this wakes the main loop, which ends the connection; only the first result is
		/// kept.
		/// </summary>
		protected void TrySetSystemDisconnectResult(BleDisconnectResult bleDisconnectResult)
		{
			this._systemDisconnect.TrySetResult(bleDisconnectResult);
		}

		protected void TrySetUserDisconnectResult(BleDisconnectResult bleDisconnectResult)
		{
			this._userDisconnect.TrySetResult(bleDisconnectResult);
		}

		/// <summary>
		/// Blocking only for background task.
		/// </summary>
		protected bool WaitForRequestToComplete(BleRequest bleRequest, int timeout = 3000)
		{
			// Waits on the request, the user disconnect and the system disconnect. It succeeds
			// only when the request task finished (index 0) and the request reports IsOk. While
			// the request has completed but is not OK, the loop re-checks up to tries more times:
			// 1 for the default 3000 ms, 10 for 30000 ms. A disconnect or timeout ends it at once
			// with false.
			var tries = timeout / 3000;
			int index;
			var tasks = new Task[] { bleRequest.Completed, this._userDisconnect.Task, this._systemDisconnect.Task };
			do
			{
				index = Task.WaitAny(tasks, timeout);
				Task.Delay(3000);
			} while (tries-- > 0 && index == 0 && !bleRequest.IsOk);

			return index == 0 && bleRequest.IsOk;
		}

		/// <summary>
		/// Blocking only for background task.
		/// Waits longer than other requests.
		/// </summary>
		protected bool WaitForConnectRequestToComplete(BleRequest bleRequest)
		{
			// Ten times the default wait per attempt, and up to 10 re-checks.
			return WaitForRequestToComplete(bleRequest, 30000);
		}

		/// <summary>
		/// System TaskCompletionSource for Abort Operation
		/// </summary>
		protected TaskCompletionSource<BleDisconnectResult> SystemDisconnectTaskCompletionSource =>
			this._systemDisconnect;

		/// <summary>
		/// Starts the PICL service, sends the boot packet and subscribes to the printer's properties.
		/// </summary>
		private async Task<bool> SetupPrinterAsync()
		{
			#region Start PiclBmpService

			// The delegate given to the service sends each batch of property requests through the
			// normal operation slot, so it works only once the loop runs with _operationQueueReady
			// set. It returns false when the slot is busy or not ready, or when awaiting throws;
			// otherwise it returns true once the operation completes, whatever its Completed
			// value.
			await this._piclBmpService.StartService(this.PrinterInformation.PiclConnectionContext,
				this.PrinterInformation.DriverName, "Bluetooth", async properties =>
				{
					var result = this.PrivatePiclRequest(properties);
					if (result == null)
					{
						return false;
					}

					try
					{
						if (result.RequestResult == ApolloOperationRequestResult.Busy ||
						    result.RequestResult == ApolloOperationRequestResult.NotReady)
						{
							return false;
						}

						await result.Completed.Task;
					}
					catch (Exception)
					{
						return false;
					}

					return result.RequestResult != ApolloOperationRequestResult.Busy;
				});

			#endregion
			#region Boot Packet Request/Response

			var bootPacket = this._piclBmpService.GetBootPacket();
			// Cleared so that the first ordinary complete packet after the boot packet is parsed
			// as the boot-properties reply.
			this._fullPiclsubscribeRequests = null;

			var ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, this.CompressPacket(bootPacket));

			if (ok)
			{
				// Waits up to 10 s for the boot reply. Success is judged by whether
				// _fullPiclsubscribeRequests was built, not by the result of the wait.
				Task.WaitAny(new Task[] { this._piclChangedInternalManualResetEvent.Task }, 10000);
				if (this._fullPiclsubscribeRequests != null)
				{
					// The directory listing is fetched between the boot reply and the subscribe
					// request, and uses _gettingDirectory to capture the next packet.
					GetAnalyticsArchivedFileList();
					// Re-armed so that the wait after subscribing is for a packet that follows it.
					this._piclChangedInternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
					ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, this.CompressPacket(this._fullPiclsubscribeRequests));
				}
				else
				{
					ok = false;
				}
			}
			#endregion
			return ok;
		}

		/// <summary>
		/// Two-step browse. It lists the analytics directory, picks the first entry containing
		/// "Archived", lists that entry, and stores its files in the service's
		/// AnalyticsArchivedFiles. Each step arms _gettingDirectory and a fresh internal event
		/// before sending. A failure or a 10 s timeout leaves AnalyticsArchivedFiles unchanged.
		/// These packets are sent without CompressPacket.
		/// </summary>
		private void GetAnalyticsArchivedFileList()
		{
			var directoryBrowsePacket = this._piclBmpService.GetAnalyticsDirectoryBrowsePacket();
			if (directoryBrowsePacket != null)
			{
				this._gettingDirectory = true;
				this._directoryResponse = null;
				// Replaced before sending, so a reply that arrives before the wait starts still
				// completes the source being waited on.
				this._piclChangedInternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
				var ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, directoryBrowsePacket);
				if (ok)
				{

					string deepDir = null;
					var index = Task.WaitAny(new Task[] { this._piclChangedInternalManualResetEvent.Task }, 10000);
					// Index 0 means the packet handler signalled within 10 s.
					if (index == 0 && this._directoryResponse != null)
					{
						var dirResponse = JsonDataContractBase<JSONPICLObject>.DeserializeFromJson(this._directoryResponse, true);
						if (dirResponse != null)
						{
							foreach (var dir in dirResponse.DirectoryBrowseResponse.DirectoryFiles)
							{
								// First match wins; string.Contains is an ordinal, case-sensitive
								// substring test.
								if (dir.Contains("Archived"))
								{
									deepDir = dir;
									break;
								}
							}
						}

						if (deepDir != null)
						{
							directoryBrowsePacket = this._piclBmpService.GetDirectoryBrowseCommand(deepDir);
							if (directoryBrowsePacket != null)
							{
								this._gettingDirectory = true;
								this._directoryResponse = null;
								this._piclChangedInternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
								ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, directoryBrowsePacket);
								if (ok)
								{
									index = Task.WaitAny(new Task[] { this._piclChangedInternalManualResetEvent.Task }, 10000);
									if (index == 0 && this._directoryResponse != null)
									{
										dirResponse = JsonDataContractBase<JSONPICLObject>.DeserializeFromJson(this._directoryResponse, true);
										if (dirResponse?.DirectoryBrowseResponse.DirectoryFiles != null) 
										{
											this._piclBmpService.AnalyticsArchivedFiles =
												dirResponse.DirectoryBrowseResponse.DirectoryFiles;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a frame: a 10-byte prefix followed by LZ4 data. Bytes 0-1 are fixed values, bytes
		/// 2-5 hold the compressed length plus 4, and bytes 6-9 hold the uncompressed length, both
		/// in BitConverter's platform byte order. Only the bytes after JSONPICLObject.HeaderLength
		/// are compressed, and the header is not copied. Example: a 120-byte packet compresses 100
		/// bytes; if that yields 60, the frame is 70 bytes with 64 and 100 in the length fields.
		/// </summary>
		private byte[] CompressPacket(byte[] origPacket)
		{
			var compressedPacket = LZ4Codec.Encode32(origPacket, JSONPICLObject.HeaderLength, origPacket.Length - JSONPICLObject.HeaderLength); // the 20-byte header is not compressed
			var full = new byte[compressedPacket.Length + 10];
			full[0] = 0x8f;
			full[1] = 0x99;
			var lenbytes = BitConverter.GetBytes(compressedPacket.Length + 4);
			Buffer.BlockCopy(lenbytes, 0, full, 2, 4);

			var unlen = BitConverter.GetBytes(origPacket.Length - JSONPICLObject.HeaderLength);
			Buffer.BlockCopy(unlen, 0, full, 6, 4);

			Buffer.BlockCopy(compressedPacket, 0, full, 10, compressedPacket.Length);
			return full;
		}

		/// <summary>
		/// Send a getRequest to the printer
		/// </summary>
		private bool SendGetRequest(byte[] getRequest)
		{
			// Unlike the boot and subscribe packets, get requests and download chunks are sent
			// uncompressed.
			return SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, getRequest);
		}

		/// <summary>
		/// Send data to the printer over BLE.
		/// </summary>
		private bool SendDataToPrinter(string characteristicGuid, byte[] dataForPrinter,
			int? dataForPrinterLengthOverride = null)
		{
			return SendDataToPrinter(characteristicGuid, dataForPrinter, dataForPrinterLengthOverride, false, out _);
		}

		/// <summary>
		/// Send data to the printer over BLE, split into packets sized to the MTU.
		/// Each packet carries a 3 byte header: packet type and a 16 bit packet number.
		/// </summary>
		private bool SendDataToPrinter(string characteristicGuid, byte[] dataForPrinter, int? dataForPrinterLengthOverride, bool checkPrinterIsBusyError, out bool printerIsBusyError)
		{
			printerIsBusyError = false;
			var debugName = this.PrinterInformation.DebugName;
			if (dataForPrinterLengthOverride == null && dataForPrinter == null)
			{
				return false;
			}

			// When an override is given, it replaces dataForPrinter.Length as the number of bytes
			// sent from the start of the array.
			var byteCount = dataForPrinterLengthOverride ?? dataForPrinter.Length;

			// Data bytes per packet: the MTU minus the ATT overhead minus the 3-byte header. For
			// example, an MTU of 23 gives 15.
			var packetHunkSize = MTU - _attMtuOverhead - 3;
			uint packetNumber = 0;
			ulong byteOffset = 0;
			byte[] hunkToPrinter = null;
			var rewriteCount = 0;
			// Byte offset and packet number just past the last group boundary that was written; a
			// failed write rewinds to them.
			uint lastSafePacketCalculated = 0;
			uint lastSafePacketAttempted = 0;
			while ((ulong)byteCount > byteOffset)
			{
				var timeout = 10000;
				// The last packet takes the remainder, so 40 bytes in 15-byte hunks go as 15, 15
				// and 10.
				var hunkCalcSize = byteOffset + packetHunkSize > (ulong)byteCount ?
					(uint)((ulong)byteCount - byteOffset) : packetHunkSize;

                // The buffer is reused while the size stays the same; only a shorter final hunk
                // needs a new one.
                if(hunkToPrinter == null || hunkToPrinter.Length != hunkCalcSize + 3U)
					hunkToPrinter = new byte[hunkCalcSize + 3U];
				var isEndpack = (ulong)byteCount == byteOffset + hunkCalcSize;
				// Header byte 3 marks the final packet, and 2 closes each group of 16 (packet
				// numbers 15, 31, 47 and so on). Byte 1 is any other packet, and the final marker
				// wins when both apply.
				var isInterimEndpack = packetNumber > 0 && (packetNumber + 1) % 16 == 0;
				// A response is requested for packet 0, for group ends, for the final packet and
				// for every packet sent while retries are still outstanding.
				var isLastCall = isEndpack || isInterimEndpack || rewriteCount > 0;
				byte headerByte;
				if (isEndpack)
					headerByte = 3;
				else if (isInterimEndpack)
					headerByte = 2;
				else
					headerByte = 1;
				hunkToPrinter[0] = headerByte;
				hunkToPrinter[1] = (byte)(packetNumber & UInt16.MaxValue);
				hunkToPrinter[2] = (byte)((packetNumber >> 8) & UInt16.MaxValue);
				Array.Copy(dataForPrinter, (long)byteOffset, hunkToPrinter, 3, (long)hunkCalcSize);
				// The wait delegate gives each write up to 10 s and returns early when a
				// disconnect completes; it returns false only on timeout.
				var result = this.WriteCharacteristicValue(characteristicGuid, hunkToPrinter, isLastCall || packetNumber == 0, writeTask =>
					{
						var tasks = new[] { this._userDisconnect.Task, this._systemDisconnect.Task, writeTask };
						var index = Task.WaitAny(tasks, new TimeSpan(0, 0, 0, 0, timeout));
						if (index == -1)
						{
							ProxyLogger.Instance.Warn(this.GetType(), $"Timeout from WriteCharacteristicValue");
							return false;
						}

						return true;
					});

				var writeCompleted = result.Item1;
				// A status of -1 from the platform means no status code.
				var operationErrorCode = ( result.Item2 == -1 )
					? default(int?)
					: result.Item2;
				var isAppError = result.Item3;

                // An application error aborts here only when the caller asked for the busy check
                // and packet 0 failed; otherwise it falls through to the retry logic. Any
                // non-application status code returns false at once, so the 0x11 branch below is
                // reached only for application errors.
                if (isAppError)
				{
					if (!writeCompleted && checkPrinterIsBusyError && packetNumber==0)
					{
						printerIsBusyError = true;
					}

					if (printerIsBusyError)
					{
						return false;
					}
                }
				else if(operationErrorCode != null)
                        return false;

				if (isEndpack)
				{
					// Success of the final packet ends the send; a failed final write takes the
					// retry path.
					if (writeCompleted) return true;
				}

				if (writeCompleted)
				{
					byteOffset += hunkCalcSize;
					packetNumber++;

					// Each completed group end becomes the new rewind point. For example, after
					// packet 15 with 15-byte hunks the offset is 240 and the packet number is 16.
					if (isInterimEndpack)
					{
						System.Threading.Tasks.Task.Delay(10);
						lastSafePacketCalculated = (uint)byteOffset;
						lastSafePacketAttempted = packetNumber;
					}
					// Each successful write during recovery pays back one retry; writes keep
					// requesting a response until rewriteCount is back to 0.
					if (rewriteCount > 0)
					{
						rewriteCount--;
					}
				}
				else
				{
					// 0x11 is treated as the ATT busy status. It is retried without limit, 5 s apart,
					// and does not add to rewriteCount.
					if (operationErrorCode == 0x11/*AttErrorBusy*/)
					{
						System.Threading.Tasks.Task.Delay(5000).Wait();
					}
					else
					{
						// Failures 1 to 10 raise rewriteCount to 10, and an 11th non-busy failure
						// before enough successes returns false.
						if (rewriteCount >= 10)
						{
							return false;
						}

						System.Threading.Tasks.Task.Delay(100).Wait();
						rewriteCount++;
					}
					//Reset position to last safe packet for next attempt
					byteOffset = lastSafePacketCalculated;
					packetNumber = lastSafePacketAttempted;
				}
			}

			// A zero-length send writes nothing and returns true.
			return true;
		}

		/// <summary>
		/// Write the session GUID to the service. Sets the ownership state when the printer answers with an application status.
		/// </summary>
		private bool WriteSessionOwnershipGuid(byte[] sessionOwnershipGuidAsBytes, int timeout = 5000)
		{
			// Ownership changes only for application-status replies. Status 0 means owned, any
			// other non-negative status means not owned, and -1 leaves it null. Transport-level
			// outcomes just return writeCompleted.
			var debugName = this.PrinterInformation.DebugName;
			var result = this.WriteCharacteristicValue(APOLLO_SERVICE_SESSION_ID_CHARACTERISTIC_UUID, sessionOwnershipGuidAsBytes, true, writeTask =>
				 {
					 var tasks = new[] { this._userDisconnect.Task, this._systemDisconnect.Task, writeTask };
					 var index = Task.WaitAny(tasks, new TimeSpan(0, 0, 0, 0, timeout));
					 if (index == -1)
					 {
						 ProxyLogger.Instance.Warn(this.GetType(),
							 $"Timeout from WriteCharacteristicValue");
						 return false;
					 }

					 return true;
				 });

			var writeCompleted = result.Item1;
			var serverSetHaveOwnership = result.Item2 < 0 ? default(bool?) : result.Item2 == 0;

			var isAppError = result.Item3;
			if (!isAppError)
			{
				return writeCompleted;
			}

			this._haveOwnership = serverSetHaveOwnership;

			return writeCompleted;
		}

		/// <summary>
		/// Writes data to a characteristic of the service.
		/// </summary>
		/// <param name="attributeUUID">Target characteristic UUID</param>
		/// <param name="data">data to write</param>
		/// <param name="writeWithResponse">True to write with response</param>
		/// <param name="wait">lambda to wait for the write to complete</param>
		/// <returns>write completed, gatt status code (-1 if none), whether the status is an application error</returns>
		protected abstract Tuple<bool, int, bool> WriteCharacteristicValue(string attributeUUID, byte[] data, bool writeWithResponse, Func<Task, bool> wait);

		/// <summary>
		/// Receive data from the PICL response characteristic.
		/// </summary>
		/// <param name="piclPacketData"></param>
		protected void HandleIncomingPiclPacketData(byte[] piclPacketData)
		{
			// The lock on _bleBidi serialises reassembly and packet handling with
			// GetBlePiclStateAndRearm and with the cleanup of _uploadFile. One notification can
			// complete several packets, so the loop drains them until GetNextPiclPacket returns
			// null or throws.
			lock (this._bleBidi)
			{
				this._piclDataProcessor.PushData(piclPacketData);
				var debugString = string.Empty;
				while (true)
				{
					try
					{
						var completePiclPacket = this._piclDataProcessor.GetNextPiclPacket(out debugString);
						if (completePiclPacket == null)
						{
							break;
						}

						try
						{
							// An exception from the handler drops that packet but keeps draining.
							this.HandleIncomingFullPiclPacket(completePiclPacket);
						}
						catch (Exception)
						{
							//failed to process an otherwise complete packet
						}
					}
					catch (Exception)
					{
						break; //incomplete packet
					}
				}
			}
		}

		/// <summary>
		/// Receive a Complete set of PICL data from the printer that was sent in multiple ble packets
		/// </summary>
		/// <param name="incomingPiclPacket"></param>
		protected void HandleIncomingFullPiclPacket(byte[] incomingPiclPacket)
		{
			// Routes each complete packet by state, in priority order: a pending directory browse,
			// an upload in progress, the boot reply, then normal dispatch. Every path except the
			// Upload header case falls through to signal both change events.
			if (this._gettingDirectory)
			{
				this._directoryResponse = incomingPiclPacket;
				this._gettingDirectory = false;
				// Replacing the processor drops any bytes buffered beyond the directory reply.
				this._piclDataProcessor = new PiclDataProcessor();
			}
			else if (this._uploadSize > 0)
			{
				// Upload data is counted down by bytes received. Packets that overshoot the
				// announced size also end the upload.
				this._uploadSize -= incomingPiclPacket.Length;
				// Example: with 2500 bytes announced and packets of 1000, the remaining count goes
				// 1500, 500, then -500, and the third packet closes the file.
				this._uploadFile.Write(incomingPiclPacket, 0, incomingPiclPacket.Length);
				if (this._uploadSize <= 0)
				{
					//done with upload - close file and trigger response to waiting subscribers
					this._uploadFile.Flush();
					this._uploadFile.Close();
					this._uploadFile = null;
					this._piclDataProcessor.HeaderType = PiclDataProcessor.PICLType.None;
					this._piclBmpService.SetResultCompletionSource();
					// A locked .lz4 upload is followed by a delete request for the same file name
					// under the archived directory. The request goes through the operation slot,
					// so it is not queued if another operation is pending.
					if (this._uploadLocked && this._uploadFilePath.EndsWith(".lz4"))
					{
						var tempFile = "/Store/Analytics/Archived/" + Path.GetFileName(this._uploadFilePath);
						this.DeleteAnalyticsFile(tempFile);
					}
				}
			}
			else
			{
				// Null until the boot reply arrives; SetupPrinterAsync sets it to null before
				// sending the boot packet.
				if (this._fullPiclsubscribeRequests == null)
				{
					//This is a boot properties response packet.
					this._fullPiclsubscribeRequests = this._piclBmpService.ParseBootPropertiesAndBuildSubscribeRequests(incomingPiclPacket,
						this._piclDataProcessor.HeaderType != PiclDataProcessor.PICLType.None);
				}
				else
				{
					// The out fileSize is used only in the Upload case below.
					this._piclBmpService.DispatchPacket(incomingPiclPacket, out var fileSize);
					switch (this._piclDataProcessor.HeaderType)
					{
						case PiclDataProcessor.PICLType.Upload:
							if (fileSize != null)
							{
								this._uploadSize = (int)fileSize;
								// FileMode.Create creates or truncates the file, and the following
								// packets are written to it until fileSize bytes have arrived.
								this._uploadFile = new BinaryWriter(File.Open(this._uploadFilePath, FileMode.Create));
							}
							else
							{
								// Without a size, the upload is not started and the header state
								// is cleared.
								this._piclDataProcessor.HeaderType = PiclDataProcessor.PICLType.None;
							}

							// Returns without signalling the change events for the upload header
							// itself.
							return; //get more packets as complete
					}
				}
			}

			// Setup and directory browsing wait on the internal event; the external one is
			// re-armed by GetBlePiclStateAndRearm.
			this._piclChangedInternalManualResetEvent?.TrySetResult(true);
			this._piclChangedExternalManualResetEvent.TrySetResult(true);
		}

		/// <summary>
		/// Send an entire local file to the printer in 1024 byte chunks
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="progressAction"></param>
		protected void DownloadLocalFile(string fileName, Action<int> progressAction)
		{
			// Each chunk goes through SendGetRequest, so it is split again into MTU-sized packets
			// with numbering that restarts at 0. Progress is cumulative: a 2500-byte file reports
			// 1024, 2048, then 2500.
			var progress = 0;
			try
			{
				using (var stream = System.IO.File.OpenRead(fileName))
				{
					var bytesBuffer = new byte[1024];
					var bytesRead = 0;
					while ((bytesRead = stream.Read(bytesBuffer, 0, bytesBuffer.Length)) > 0)
					{
						// A full read sends the shared buffer; a short final read is copied to an
						// array of exact length, because SendDataToPrinter sends the whole array
						// length.
						if (bytesRead == 1024)
						{
							if (!SendGetRequest(bytesBuffer))
							{
								throw new Exception("DownloadLocalFile - Failure to write to stream");
							}
						}
						else
						{
							var realBytesBuffer = new byte[bytesRead];
							Buffer.BlockCopy(bytesBuffer, 0, realBytesBuffer, 0, bytesRead);
							if (!SendGetRequest(realBytesBuffer))
							{
								throw new Exception("DownloadLocalFile - Failure to write to stream");
							}
						}

						progress += bytesRead;
						progressAction?.Invoke(progress);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including open and read errors, is rethrown as a plain Exception
				// that carries only the message text. The loop catches it and reports the
				// operation as failed.
				throw new Exception("DownloadLocalFile - Failure to write to stream : " + ex.Message);
			}
		}
	}
}
