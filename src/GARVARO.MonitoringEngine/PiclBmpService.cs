/*
 * Holds at most one printer session at a time and exposes it to the rest of the program: state and
 * version properties, print submission, setting writes, property reads and file transfers.
 * _serviceStateLock guards _currentServiceSession, and most public methods copy the session
 * reference under that lock and then work on the copy outside it, so a session swapped in
 * meanwhile does not disturb a call already in progress. StartService, serialised by a semaphore,
 * either joins an active session for the same connection or disconnects the old one and builds a
 * new one. Each new session's callbacks carry its id, so updates from a replaced session are
 * dropped. When StartService is given a transport delegate, requests are packed into byte packets
 * and sent through it, and reads wait up to ten seconds for a matching reply reported by the
 * session; otherwise the session sends and reads by itself.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PrintEngine.Logging;
using GARVARO.MonitoringEngine.Protocol.BMP;
using GARVARO.MonitoringEngine.Protocol.PICL;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace GARVARO.MonitoringEngine
{
    /// <summary>
    /// Shared state is written both by public calls and by the session's callbacks, so most reads
    /// and writes of _currentServiceSession and of the property cache go through _serviceStateLock,
    /// and the two cache fields are volatile.
    /// </summary>
    public class PiclBmpService
    {
        /// <summary>
        /// The single live session, or null when none has been started, when StartService failed,
        /// or when StopService was asked to clear it. StartService replaces it as a whole, and
        /// callbacks from an earlier instance are filtered out by comparing SessionId.
        /// </summary>
        private ServiceSession _currentServiceSession = null;
        /// <summary>
        /// Set only in transport-delegate mode, from a property batch whose group ids mention
        /// Substrate; that batch is stored here whole instead of being merged into _bidiDictionary.
        /// It is reset to null whenever StartService creates a new session.
        /// </summary>
        private volatile PropertyGetResponse[] _customPartsResponse;
        /// <summary>
        /// Latest value of each property the printer reported, keyed by property GUID, so a later
        /// report of the same GUID overwrites the earlier one. A new, empty dictionary is assigned
        /// each time StartService creates a session, so values from the previous printer do not
        /// carry over.
        /// </summary>
        private volatile Dictionary<string, PropertyGetResponse> _bidiDictionary = new Dictionary<string, PropertyGetResponse>();
        /// <summary>
        /// Guards _currentServiceSession and _bidiDictionary. Helpers that need it call
        /// CheckServiceStateLock, which throws if the calling thread does not hold it.
        /// </summary>
        private object _serviceStateLock = new object();
        /// <summary>
        /// Initial count of one, so only one StartService runs at a time; a second call waits until
        /// the first has chosen its startup mode and finished starting or joining its session.
        /// </summary>
        private SemaphoreSlim _serviceConnectionSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// GetUpgradeProcessCheck casts the printer's integer straight to this type, so the numbers
        /// matter: a reported 2 becomes FullUpgrade and 3 becomes ComponentUpgrade. Error is also
        /// returned locally when there is no session, in transport-delegate mode and when no reply
        /// qualifies.
        /// </summary>
        public enum ProcessCheckValue
        {
            Error = -1,
            NotEnoughMemory = 1,
            FullUpgrade = 2,
            ComponentUpgrade = 3,
            NotProcessing = 0,
            UpgradeNotCompatible = 4
        }

        /// <summary>
        /// Used as flags, but CloseExistingSession is zero, and HasFlag with a zero value is true
        /// for every value. StartService's test on it therefore always succeeds, and the previous
        /// session is captured whenever a new one is built.
        /// </summary>
        [Flags]
        enum SessionStartupMode
        {
            CloseExistingSession = 0,
            StartNewSession = 1,
            WaitForExistingSession = 1 << 1
        }
        /// <summary>
        /// Caller-supplied transport. When it is non-null, requests are serialised into packets and
        /// passed here instead of going through the session's own connection. StartService
        /// overwrites it on every call, so passing null turns the mode back off.
        /// </summary>
        private Func<List<byte[]>, Task<bool>> PrivatePiclRequest;
        /// <summary>
        /// Raised outside the lock when the current session reports a state change; the new state
        /// is not in the event args, so listeners read ServiceState.
        /// </summary>
        public event EventHandler ServiceStatusChanged;
        /// <summary>
        /// Raised after a batch of property values has been merged into _bidiDictionary. It is not
        /// raised for Substrate batches diverted to _customPartsResponse, nor for batches from a
        /// replaced session.
        /// </summary>
        public event EventHandler BiDiPropertiesChanged;

        /// <summary>
        /// Guard for private helpers that read session state. Monitor.IsEntered checks only whether
        /// the current thread holds _serviceStateLock, so a missing lock becomes an immediate
        /// InvalidOperationException rather than a silent race.
        /// </summary>
        private void CheckServiceStateLock()
        {
            if (!Monitor.IsEntered(_serviceStateLock))
            {
                throw new InvalidOperationException("CheckServiceStateLock - The Required Lock Was Not Taken");
            }
        }

        /// <summary>
        /// Falls back to ReadyToConnect when no session exists, so callers see a startable state
        /// after StopService cleared the session or after StartService failed.
        /// </summary>
        public SessionState ServiceState
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession) {
                        return _currentServiceSession.SessionState;
                    }
                    return SessionState.ReadyToConnect;
                }
            }
        }

        /// <summary>
        /// Null when no session exists. IsAlreadyConnected and DetermineStartupMode do not use this
        /// getter; they compare contexts through the session's IsSameConnectionContext.
        /// </summary>
        public ConnectionContext ConnectionContext
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                    {
                        return _currentServiceSession.ConnectionContext;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Like the version and identity properties below, this reads the session captured under
        /// the lock and gives null while no session exists.
        /// </summary>
        public List<string> Ssids
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.Ssids;
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Reported by the current session; null until StartService has installed one and after a
        /// StopService that cleared it.
        /// </summary>
        public string PrinterSerialNumber
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.PrinterSerialNumber;
                    else
                        return null;
                }
            }
        }

        public string BleMacAddress
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.BleMacAddress;
                    else
                        return null;
                }
            }
        }

        public string BluetoothVersionNumber
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.BluetoothVersionNumber;
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Together with TearOffAdjustMin, this gives a 0..0 range while no session exists, since
        /// both fall back to 0 rather than to a sentinel.
        /// </summary>
        public int TearOffAdjustMax
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.TearOffAdjustMax;
                    else
                        return 0;
                }
            }
        }

        public int TearOffAdjustMin
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.TearOffAdjustMin;
                    else
                        return 0;
                }
            }
        }

        /// <summary>
        /// Null without a session; otherwise whatever the session currently holds, which may be
        /// unset before the connection has reported it.
        /// </summary>
        public string FirmwareVersionNumber
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.FirmwareVersionNumber;
                    else
                        return null;
                }
            }
        }

        public string WiFiVersionNumber
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.WiFiVersionNumber;
                    else
                        return null;
                }
            }
        }

        public string YBFileVersionNumber
        {
            get
            {
                lock (_serviceStateLock)
                {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.YBFileVersionNumber;
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// True exactly when the last StartService was given a transport delegate. Methods that
        /// branch on it then send packets through PrivatePiclRequest and, for reads, wait for the
        /// reply in BLEGetPrivatePiclResponsesAsync.
        /// </summary>
        public bool DummyService
        {
            get { return PrivatePiclRequest != null; }
        }


        /// <summary>
        /// Not locked itself; callers that need a consistent answer test it inside
        /// _serviceStateLock.
        /// </summary>
        private bool HasCurrentServiceSession
        {
            get { return _currentServiceSession != null; }
        }

        //Must be called while serviceStateLock is held
        private SessionStartupMode DetermineStartupMode(ConnectionContext connectionContext)
        {
            // The existing session is joined only when it targets the same connection and that
            // connection is active; every other case, including no session at all, starts a new
            // one. For example, a second StartService for the same context while the first
            // connection is still active waits on that connection instead of reconnecting.
            CheckServiceStateLock();

            SessionStartupMode ret;
            if (HasCurrentServiceSession)
            {
                if (_currentServiceSession.IsSameConnectionContext(connectionContext))
                {
                    if (_currentServiceSession.IsConnectionActive)
                    {
                        ret = SessionStartupMode.WaitForExistingSession;
                    }
                    else
                    {
                        ret = SessionStartupMode.StartNewSession;
                    }
                }
                else
                {
                    ret = SessionStartupMode.StartNewSession;
                }
            }
            else
            {
                ret = SessionStartupMode.StartNewSession;
            }

            return ret;
        }

        /// <summary>
        /// Returns true or throws. A false result from Start is turned into an exception, so
        /// StartService's catch clears the session. A failed disconnect of the previous session is
        /// only logged, so it cannot stop the new session from starting.
        /// </summary>
        private static async Task<bool> StartNewServiceSession(ServiceSession previousServiceSession, ServiceSession currentServiceSession)
        {
            // The method is static, so the logging type comes from reflection instead of
            // GetType().
            var classTypeForLog = MethodBase.GetCurrentMethod().DeclaringType;
            try
            {
                if (previousServiceSession != null)
                {
                    try
                    {
                        // Awaited before Start, so the previous session's teardown finishes first;
                        // a null previous session, as on the first start, skips this step.
                        await previousServiceSession.DisconnectAsync("StartNewServiceSession").ConfigureAwait(false);
                    }
                    catch (Exception unexpectedDisconnectException)
                    {
                        ProxyLogger.Instance.Error(classTypeForLog, unexpectedDisconnectException, "StartNewServiceSession - disconnect error");
                    }
                }
                try
                {
                    bool started = await currentServiceSession.Start().ConfigureAwait(false);
                    if (!started)
                    {
                        // Turned into an exception so that both failure paths, a false result and
                        // a thrown error, reach the logging below and the caller's clean-up.
                        throw new Exception("could not start service session");
                    }
                    return true;
                }
                catch (Exception unexpectedStartNewServiceSessionException)
                {
                    ProxyLogger.Instance.Error(classTypeForLog, unexpectedStartNewServiceSessionException, "StartNewServiceSession - unexpected error");
                    throw;
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns the result of joining or starting the session. In transport-delegate mode it
        /// returns true as soon as the session object is built, without calling Start. On failure
        /// it clears _currentServiceSession, logs and rethrows.
        /// </summary>
        public async Task<bool> StartService(ConnectionContext connectionContext, string driverName, string passwordInterface, Func<List<byte[]>, Task<bool>> privatePiclRequest = null)
        {
            ProxyLogger.Instance.Debug(GetType(), "Entering StartService()");
            ServiceSession previousServiceSession = null;
            ServiceSession currentServiceSession = null;
            bool waitForPreviousSession = false;
            try
            {
                // This wait is required to avoid a race conditions when starting service quickly
                await _serviceConnectionSemaphore.WaitAsync().ConfigureAwait(false);
                // The decision and the session swap happen in one locked block, so no reader sees
                // a half-replaced state: the old reference is captured and the new one installed
                // together.
                lock (_serviceStateLock)
                {
                    var startupMode = DetermineStartupMode(connectionContext);
                    if (startupMode.HasFlag(SessionStartupMode.WaitForExistingSession))
                    {
                        // Joining resets nothing and builds no session; the existing session's
                        // connection wait is awaited below instead.
                        previousServiceSession = _currentServiceSession;
                        waitForPreviousSession = true;
                    }
                    else
                    {
                        // A new session gets a fresh property cache and no custom-parts batch, so
                        // readers during the reconnect see an empty set rather than values from
                        // the previous printer.
                        _bidiDictionary = new Dictionary<string, PropertyGetResponse>();
                        _customPartsResponse = null;
                        // CloseExistingSession is zero, so this test always passes and any
                        // previous session is captured here for StartNewServiceSession to
                        // disconnect.
                        if (startupMode.HasFlag(SessionStartupMode.CloseExistingSession))
                        {
                            previousServiceSession = _currentServiceSession;
                        }

                        // Callbacks are wired after construction and capture the new session's id.
                        // Once a later StartService replaces this session, its state and property
                        // updates fail MatchesCurrentPiclSessionGuid and are dropped.
                        ServiceSessionHandlers callbackHandlers = new ServiceSessionHandlers();
                        currentServiceSession = _currentServiceSession = new ServiceSession(connectionContext, callbackHandlers, driverName, passwordInterface);
                        var currentServiceSessionId = currentServiceSession.SessionId;

                        callbackHandlers.UpdateSessionState = (state) =>
                        {
                            ExecuteUpdateSessionStateCallback(currentServiceSessionId, state);
                        };
                        callbackHandlers.UpdateBidiProperties = (properties) =>
                        {
                            ExecuteUpdateBidiPropertiesCallback(currentServiceSessionId, properties);
                        };
                    }
                }
                // Assigned on every call, including the join path, and outside the lock; a null
                // argument switches transport-delegate mode off for later calls.
                PrivatePiclRequest = privatePiclRequest;

                // In transport-delegate mode the session is never started here; packets flow
                // through the delegate instead.
                if (DummyService) return true;
                try
                {
                    if (waitForPreviousSession)
                    {
                        // Joining returns whatever the existing session's WaitForConnection
                        // reports; that session is not disconnected.
                        return await previousServiceSession.WaitForConnection().ConfigureAwait(false);
                    }
                    else
                    {
                        return await StartNewServiceSession(previousServiceSession, currentServiceSession);
                    }
                }
                catch (Exception startPiclServiceException)
                {
                    // Clears the session after any failure, including a failed join; the semaphore
                    // is still released in finally.
                    lock (_serviceStateLock)
                    {
                        _currentServiceSession = null;
                    }
                    ProxyLogger.Instance.Error(typeof(PiclBmpService), startPiclServiceException, "start picl service exception");
                    throw;
                }
            }
            finally
            {
                _serviceConnectionSemaphore.Release();
                ProxyLogger.Instance.Debug(GetType(), "Exiting StartService()");
            }
        }

        /// <summary>
        /// Disconnects the current session but keeps it as _currentServiceSession unless
        /// clearCurrentServiceSession is set, so the state properties keep reading the disconnected
        /// session. Disconnect errors are logged rather than thrown, and a flattened
        /// AggregateException that contains a TaskCanceledException is logged only as information.
        /// </summary>
        public async Task StopService(bool clearCurrentServiceSession = false, bool useAsyncDisconnect = false)
        {
            ProxyLogger.Instance.Debug(GetType(), "Entering StopService()");
            ServiceSession currentServiceSession = null;
            try
            {
                lock (_serviceStateLock)
                {
                    // Returning here still runs finally, which has nothing to clear because the
                    // captured session is null.
                    if (HasCurrentServiceSession == false)
                    {
                        return;
                    }
                    currentServiceSession = _currentServiceSession;
                }

                // The synchronous path contains no await, so with useAsyncDisconnect false the
                // whole method completes before it returns its task.
                if (useAsyncDisconnect)
                {
                    await currentServiceSession.DisconnectAsync("StopService");
                }
                else
                {
                    currentServiceSession.SynchronousDisconnectWithoutUsingAwait("StopService");
                }
            }
            catch (AggregateException unexpectedAggregateException)
            {
                AggregateException exFlat = unexpectedAggregateException.Flatten();
                if (exFlat.InnerExceptions.OfType<TaskCanceledException>().Any()) ProxyLogger.Instance.Info(GetType(), "Stop service caught task cancelled exception.");
                else ProxyLogger.Instance.Error(GetType(), exFlat, "Disconnect error");
            }
            catch (Exception unexpectedException)
            {
                ProxyLogger.Instance.Error(GetType(), unexpectedException, "Disconnect error");
            }
            finally
            {
                if (clearCurrentServiceSession)
                {
                    lock (_serviceStateLock)
                    {
                        // Cleared only if it is still the session captured above, so a session
                        // installed by a concurrent StartService during the disconnect survives.
                        if (_currentServiceSession == currentServiceSession)
                        {
                            _currentServiceSession = null;
                        }
                    }
                }
                ProxyLogger.Instance.Debug(GetType(), "Exiting StopService()");
            }
        }

        /// <summary>
        /// With useAsyncDisconnect false, StopService has no await on its path and runs to
        /// completion synchronously, so the session is already cleared when this call returns even
        /// though that task is not awaited.
        /// </summary>
        public async Task StopServiceAndClearCachedConnection(bool useAsyncDisconnect = false)
        {
            if (useAsyncDisconnect)
            {
                await StopService(true, useAsyncDisconnect);
            }
            else
            {
                StopService(true, useAsyncDisconnect);
            }
        }

        /// <summary>
        /// True only for the same connection context and a FullyConnected session; a null context,
        /// a different context or a session still connecting all give false.
        /// </summary>
        public bool IsAlreadyConnected(ConnectionContext connectionContextToCheck)
        {
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                {
                    return false;
                }

                if (connectionContextToCheck == null)
                {
                    return false;
                }

                if (_currentServiceSession.IsSameConnectionContext(connectionContextToCheck))
                {
                    return _currentServiceSession.SessionState == SessionState.FullyConnected;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds a store-on-printer packet in this order: store command, ASCII document name, a
        /// zero byte, the JSON length and the print-data length as 4-byte integers, the JSON
        /// metadata, then the print bytes. Returns null when documentName is null or when no
        /// session supplies a store command.
        /// </summary>
        public byte[] AddStoreOnPrinterHeader(byte[] printData, string documentName, string substratePart, int totalLabelCount)
        {
            byte[] storeCommand = GetStoreCommand();

            if (documentName != null && storeCommand != null)
            {
                byte[] documentNameBytes = Encoding.ASCII.GetBytes(documentName);
                // Only the first three dash-separated parts of the part number are kept. For
                // example, "AB-12-CD-99" becomes "AB-12-CD", while "AB-12" is left unchanged.
                string[] values = substratePart.Split("-");

                if (values.Length > 3)
                {
                    substratePart = values[0] + "-" + values[1] + "-" + values[2];
                }
                // The doubled braces are literal braces in string.Format. For example, part
                // "AB-12-CD" and 3 labels give {"SubstratePart":"AB-12-CD","NumberOfPages":3},
                // with the count written as a bare number.
                string jsonString = string.Format("{{\"SubstratePart\":\"{0}\",\"NumberOfPages\":{1}}}", substratePart, totalLabelCount);

                // The name's size is its ASCII byte count, which a character outside the basic plane
                // makes one less than its Length. The JSON's size comes from its string Length. For
                // example, name "Doc1" (4), JSON
                // {"SubstratePart":"12-34-56","NumberOfPages":3} (46) and 100 print bytes give
                // store.Length + 4 + 1 + 4 + 4 + 46 + 100 = store.Length + 159.
                int totalDataLength = storeCommand.Length + documentNameBytes.Length + 1 + 4 + 4 + jsonString.Length + printData.Length;
                byte[] completeData = new byte[totalDataLength];
                int copyOffset = 0;

                Buffer.BlockCopy(storeCommand, 0, completeData, copyOffset, storeCommand.Length);
                copyOffset += storeCommand.Length;

                Buffer.BlockCopy(documentNameBytes, 0, completeData, copyOffset, documentNameBytes.Length);
                copyOffset += documentNameBytes.Length;

                // Zero byte that terminates the document name; it is the 1 in the size sum above.
                completeData[copyOffset++] = 0;

                // BitConverter writes in the machine's byte order, which is little-endian on
                // common platforms, and an int takes four bytes, matching the two 4s reserved in
                // the size.
                byte[] lengthBytes = BitConverter.GetBytes(jsonString.Length);
                Buffer.BlockCopy(lengthBytes, 0, completeData, copyOffset, lengthBytes.Length);
                copyOffset += lengthBytes.Length;

                lengthBytes = BitConverter.GetBytes(printData.Length);
                Buffer.BlockCopy(lengthBytes, 0, completeData, copyOffset, lengthBytes.Length);
                copyOffset += lengthBytes.Length;

                // Copies jsonString.Length bytes of the ASCII encoding, which holds one byte per
                // char, so the copy fills exactly the space reserved for the JSON.
                Buffer.BlockCopy(Encoding.ASCII.GetBytes(jsonString), 0, completeData, copyOffset, jsonString.Length);
                copyOffset += jsonString.Length;

                Buffer.BlockCopy(printData, 0, completeData, copyOffset, printData.Length);
                return completeData;
            }

            return null;
        }
        /// <summary>
        /// Sends only on a FullyConnected session and returns false otherwise. With a document name
        /// and an available store command, the data is wrapped by AddStoreOnPrinterHeader and sent
        /// with the store flag true; otherwise the raw bytes are sent with the flag false. This
        /// path does not branch on DummyService.
        /// </summary>
        public bool SendPrintData(byte[] printData, string documentName, string substratePart, int totalLabelCount, bool waitForResponse = false)
        {
            ProxyLogger.Instance.Info(typeof(PiclBmpService), "Entering Service SendPrintData");
            ServiceSession currentServiceSession = null;
            try
            {
                lock (_serviceStateLock)
                {
                    if (!HasCurrentServiceSession)
                    {
                        return false;
                    }

                    if (_currentServiceSession.SessionState != SessionState.FullyConnected)
                    {
                        ProxyLogger.Instance.Info(typeof(PiclBmpService), "Unable to send print data, Service not fully connected");
                        return false;
                    }
                    // Captured under the lock, so the send below uses this session even if another
                    // thread replaces or clears it meanwhile.
                    currentServiceSession = _currentServiceSession;
                }

                if (documentName != null)
                {
                    var storeData = AddStoreOnPrinterHeader(printData, documentName, substratePart, totalLabelCount);
                    if (storeData != null)
                        return currentServiceSession.SendPrintData(storeData, waitForResponse, true);
                }

                return currentServiceSession.SendPrintData(printData, waitForResponse, false);
            }
            finally
            {
                ProxyLogger.Instance.Info(typeof(PiclBmpService), "Exiting Service SendPrintData");
            }
        }

        /// <summary>
        /// Returns an array copied under the lock, so callers can iterate it while callbacks keep
        /// updating the dictionary. Its order follows the dictionary's enumeration, not report
        /// order. No session gives an empty array.
        /// </summary>
        public PropertyGetResponse[] GetLatestBidiProperties()
        {
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                {
                    return new PropertyGetResponse[0];
                }

                if (_bidiDictionary == null)
                {
                    return null;
                }

                PropertyGetResponse[] values = new PropertyGetResponse[_bidiDictionary.Count];
                _bidiDictionary.Values.CopyTo(values, 0);
                return values;
            }
        }

        /// <summary>
        /// Pattern shared by the setting methods below: the session is captured under the lock, the
        /// session builds set requests from the arguments, and StartPrivatePiclRequest sends them.
        /// With no session the call returns without sending anything and without signalling that.
        /// </summary>
        public async Task UpdateNetworkSettings(bool adapter1, bool isDhcpEnabled, string ipAddress, string gateway, string subnetMask)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdateNetworkSettingsRequest(adapter1, isDhcpEnabled, ipAddress, gateway, subnetMask);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// In transport-delegate mode the delegate's bool result is discarded, so a failed send is
        /// not reported back to callers of this method or its neighbours.
        /// </summary>
        public async Task UpdateOtherSettings(int portNumber)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdateOtherSettingsRequest(portNumber);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// The password goes into the set requests the session builds; this method does not check
        /// it.
        /// </summary>
        public async Task UpdatePassword(bool adminPasswordEnabled, string password)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdatePasswordRequest(adminPasswordEnabled, password);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        public async Task UpdateUsbHostPortEnabled(bool usbHostPortEnabled)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdateUsbHostPortEnabledRequest(usbHostPortEnabled);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// Takes no arguments, so the content of the update request is decided entirely by the
        /// session's GetUpdateYBFileRequest.
        /// </summary>
        public async Task UpdateYBFileUpdate()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdateYBFileRequest();
            await StartPrivatePiclRequest(propertySetRequests);
        }


        public async Task SetEnableJobLogging(bool enable)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetSetEnableJobLoggingRequest(enable);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// The flag is forwarded unchanged; nothing here tracks whether printing is currently
        /// stopped.
        /// </summary>
        public async Task UpdatePrintingIsStopped(bool printIsStopped)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdatePrintingIsStoppedRequest(printIsStopped);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// The enable flag, button flag and password go into one request set and are sent together
        /// in a single StartPrivatePiclRequest call.
        /// </summary>
        public async Task UpdateBluetoothSettings(bool bluetoothEnabled, bool bluetoothButtonEnabled, string password)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdateBluetoothSettingsRequest(bluetoothEnabled, bluetoothButtonEnabled, password);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// The header is forwarded as an opaque string. Starting the upgrade takes a separate call
        /// to SetTriggerFirmwareUpgrade, and GetUpgradeProcessCheck reads the outcome.
        /// </summary>
        public async Task SetUpgradeHeaderJson(string header)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetSetUpgradeHeaderJsonSettingsRequest(header);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        public async Task SetTriggerFirmwareUpgrade()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetSetTriggerFirmwareUpgradeSettingsRequest();
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// The two band flags are forwarded independently, for the adapter chosen by adapter1.
        /// </summary>
        public async Task SetBandSettings(bool enable2_4ghz, bool enable5ghz, bool adapter1)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetSetBandSettingsRequest(enable2_4ghz, enable5ghz, adapter1);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        public async Task SetWifiPasswordSettings(string password, bool adapter1)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetSetWifiPasswordSettingsRequest(password, adapter1);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        public async Task DisconnectWirelessNetwork(bool adapter1)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetDisconnectWirelessNetworkSettingsRequest(adapter1);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// The dpi and the three ZPL prefix and delimiter strings are forwarded as given; no length
        /// or character check happens here.
        /// </summary>
        public async Task UpdateZplSettings(int dpi, string zplControlPrefix, string zplDelimiterCharacter, string zplFormatPrefix)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetZplSettingsRequest(dpi, zplControlPrefix, zplDelimiterCharacter, zplFormatPrefix);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        public async Task DisableBluetoothPassword()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetDisableBluetoothPasswordRequest();
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// Unlike its neighbours, this reports a result. True means only that a session existed and
        /// the requests were handed on for sending; false means there was no session.
        /// </summary>
        public async Task<bool> EnableWirelessNetwork(bool adapter1, bool isEnabled)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return false;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetEnableWirelessNetworkRequest(adapter1, isEnabled);
            await StartPrivatePiclRequest(propertySetRequests);
            return true;
        }

        /// <summary>
        /// Runs two steps one second apart: clear the previous scan results, then request a new
        /// scan. Both request sets are built from the session captured at the start, while each
        /// send goes through whatever session StartPrivatePiclRequest finds current.
        /// GetScanComplete reports when the scan has finished.
        /// </summary>
        public async Task StartSsidScan(bool adapter1)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetClearScanRequest(adapter1);
            await StartPrivatePiclRequest(propertySetRequests);
            await Task.Delay(1000);
            propertySetRequests = currentServiceSession.GetSsidScanRequest(adapter1);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// All eleven arguments are forwarded unchanged. The enterprise fields are passed even when
        /// isEnterpriseNetwork is false, so the session decides which of them apply.
        /// </summary>
        public async Task UpdateWifiConnection(bool adapter1, string selectedNetwork, string authentication, string encryption, bool isEnterpriseNetwork,
                            string extensibleAuthenticationProtocol, string serverCertificateFileName, string clientCertificateFileName, string clientKeyFileName, string user, string password)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdateWifiConnectionRequest(adapter1, selectedNetwork, authentication, encryption, isEnterpriseNetwork, extensibleAuthenticationProtocol, serverCertificateFileName, clientCertificateFileName, clientKeyFileName, user, password);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// dateTime and timeZone are forwarded without conversion.
        /// </summary>
        public async Task UpdateDateTime(DateTime dateTime, int timeZone)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdateDateTimeRequest(dateTime, timeZone);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        public async Task PrintDiagnosticsLabel()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetPrintDiagnosticsLabelRequest();
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// The tearOffAdjust value is not checked here against TearOffAdjustMin and
        /// TearOffAdjustMax.
        /// </summary>
        public async Task UpdatePrinterSettings(string printerName, string printerLocation, int tearOffAdjust, int userXOffset, int userYOffset, int measurementUnit, int userDensityAdjustment, bool rotatePage, bool zplLandscapeMode)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetUpdatePrinterSettingsRequest(printerName, printerLocation, tearOffAdjust, userXOffset, userYOffset, measurementUnit, userDensityAdjustment, rotatePage, zplLandscapeMode);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        public async Task IdentifyPrinter()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetIdentifyPrinterRequest();
            await StartPrivatePiclRequest(propertySetRequests);
        }

        public async Task PrintSalesDemoLabel(string text)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetSalesDemoLabelRequest(text);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// The language string is forwarded as given.
        /// </summary>
        public async Task SetPrinterLanguage(string language)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetSetPrinterLanguageRequest(language);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// The reboot request is sent and the call returns; the session state changes that follow
        /// arrive through ServiceStatusChanged.
        /// </summary>
        public async Task TriggerSystemReboot()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetTriggerSystemRebootRequest();
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// Sends the same dismiss requests twice, one second apart. GetUpgradeProcessCheck calls
        /// this before it returns any of its error results.
        /// </summary>
        public async Task DismissMessage()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.DismissMessage();
            await StartPrivatePiclRequest(propertySetRequests);
            await Task.Delay(1000);
            await StartPrivatePiclRequest(propertySetRequests);
        }

        public async Task ConfigFileUpdateAvailable()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }
            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetConfigFileUpdateAvailableRequest();
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// Pattern used by the reads below. No session gives an empty array. In transport-delegate
        /// mode the session builds request packets plus the property that identifies the reply, and
        /// BLEGetPrivatePiclResponsesAsync waits up to ten seconds for it; a timeout gives an empty
        /// array. Otherwise the session performs the read itself.
        /// </summary>
        public async Task<PropertyGetResponse[]> GetSystemTime()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return new PropertyGetResponse[0];
                currentServiceSession = _currentServiceSession;
            }

            if (DummyService)
            {
                return await BLEGetPrivatePiclResponsesAsync(_currentServiceSession.GetSystemTimePropertyRequests(out PICLProperty privatePiclRequestProperty), privatePiclRequestProperty);
            }

            return await currentServiceSession.GetSystemTime();
        }

        /// <summary>
        /// Returns the reply batch unfiltered; callers pick out the SSID entries themselves.
        /// </summary>
        public async Task<PropertyGetResponse[]> GetSsids()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return new PropertyGetResponse[0];
                currentServiceSession = _currentServiceSession;
            }

            if (DummyService)
            {
                return await BLEGetPrivatePiclResponsesAsync(_currentServiceSession.GetSsidsPropertyRequests(out PICLProperty privatePiclRequestProperty), privatePiclRequestProperty);
            }
            return await currentServiceSession.GetSsids();
        }

        /// <summary>
        /// Returns the first ScanComplete value that parses as a boolean; bool.TryParse accepts
        /// "True" or "false" in any letter case. Unparsable values are skipped. No match, a
        /// timed-out read or no session all give false.
        /// </summary>
        public async Task<bool> GetScanComplete()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return false;
                currentServiceSession = _currentServiceSession;
            }

            PropertyGetResponse[] responses;
            if (DummyService)
            {
                responses = await BLEGetPrivatePiclResponsesAsync(_currentServiceSession.GetScanCompletePropertyRequests(out PICLProperty privatePiclRequestProperty), privatePiclRequestProperty);
            }
            else
            {
                responses = await currentServiceSession.GetScanComplete();
            }

            foreach (var bidiResponse in responses)
            {
                if (bidiResponse.EqualTo(ConstPICLProperties.ScanComplete))
                {
                    if (bool.TryParse(bidiResponse.Value, out bool scanComplete))
                    {
                        return scanComplete;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Responses are checked in array order. A true NoUpgradePackageFound,
        /// NotEnoughMemoryForUpgrade or UpgradeNotCompatible dismisses the printer message and
        /// returns the matching result, while an UpgradeProcessCheck integer is returned as a
        /// ProcessCheckValue. Whichever qualifying property comes first wins. Transport-delegate
        /// mode and no session both give Error.
        /// </summary>
        public async Task<ProcessCheckValue> GetUpgradeProcessCheck()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return ProcessCheckValue.Error;
                currentServiceSession = _currentServiceSession;
            }

            if (DummyService)
            {
                return ProcessCheckValue.Error;
            }

            var responses = await currentServiceSession.GetUpgradeProcessCheck();

            foreach (PropertyGetResponse bidiResponse in responses)
            {
                if (bidiResponse.EqualTo(ConstPICLProperties.NoUpgradePackageFound))
                {
                    if (bool.TryParse(bidiResponse.Value, out bool error))
                    {
                        if (error)
                        {
                            await DismissMessage();
                            return ProcessCheckValue.Error;
                        }
                    }
                }

                if (bidiResponse.EqualTo(ConstPICLProperties.NotEnoughMemoryForUpgrade))
                {
                    if (bool.TryParse(bidiResponse.Value, out bool error))
                    {
                        if (error)
                        {
                            await DismissMessage();
                            return ProcessCheckValue.NotEnoughMemory;
                        }
                    }
                }

                if (bidiResponse.EqualTo(ConstPICLProperties.UpgradeNotCompatible))
                {
                    if (bool.TryParse(bidiResponse.Value, out bool error))
                    {
                        if (error)
                        {
                            await DismissMessage();
                            return ProcessCheckValue.UpgradeNotCompatible;
                        }
                    }
                }

                if (bidiResponse.EqualTo(ConstPICLProperties.UpgradeProcessCheck))
                {
                    if (int.TryParse(bidiResponse.Value, out int upgradeProcessCheck))
                    {
                        // The integer is cast directly: "2" gives FullUpgrade and "0" gives
                        // NotProcessing.
                        return (ProcessCheckValue)upgradeProcessCheck;
                    }
                }
            }
            // Reached when nothing qualifies, for example when all three error flags read "false"
            // and there is no UpgradeProcessCheck integer.
            return ProcessCheckValue.Error;
        }

        /// <summary>
        /// Returns the raw status string of the first WirelessConnectionStatus response. No
        /// session, no match or a timed-out read all give an empty string.
        /// </summary>
        public async Task<string> GetWirelessConnectionStatus()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return string.Empty;
                currentServiceSession = _currentServiceSession;
            }

            PropertyGetResponse[] responses;
            if (DummyService)
            {
                responses = await BLEGetPrivatePiclResponsesAsync(_currentServiceSession.GetWirelessConnectionStatusPropertyRequests(out PICLProperty privatePiclRequestProperty), privatePiclRequestProperty);
            }
            else
            {
                responses = await currentServiceSession.GetWirelessConnectionStatus();
            }

            foreach (var bidiResponse in responses)
            {
                if (bidiResponse.EqualTo(ConstPICLProperties.WirelessConnectionStatus))
                {
                    return bidiResponse.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// ssidGroup and adapter1 select what is read; the reply batch is returned unfiltered.
        /// </summary>
        public async Task<PropertyGetResponse[]> GetSsidParameters(string ssidGroup, bool adapter1)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return new PropertyGetResponse[0];
                currentServiceSession = _currentServiceSession;
            }

            if (DummyService)
            {
                return await BLEGetPrivatePiclResponsesAsync(_currentServiceSession.GetSsidParametersPropertyRequests(ssidGroup, adapter1, out PICLProperty privatePiclRequestProperty), privatePiclRequestProperty);
            }

            return await currentServiceSession.GetSsidParameters(ssidGroup, adapter1);
        }

        /// <summary>
        /// Same shape as GetSsidParameters; only the request set the session builds differs.
        /// </summary>
        public async Task<PropertyGetResponse[]> GetSsidBandParameters(string ssidGroup, bool adapter1)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return new PropertyGetResponse[0];
                currentServiceSession = _currentServiceSession;
            }

            if (DummyService)
            {
                return await BLEGetPrivatePiclResponsesAsync(_currentServiceSession.GetSsidBandParametersPropertyRequests(ssidGroup, adapter1, out PICLProperty privatePiclRequestProperty), privatePiclRequestProperty);
            }

            return await currentServiceSession.GetSsidBandParameters(ssidGroup, adapter1);
        }

        /// <summary>
        /// adapter1 selects the adapter; the whole reply batch is returned.
        /// </summary>
        public async Task<PropertyGetResponse[]> GetWifiParameters(bool adapter1)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return new PropertyGetResponse[0];
                currentServiceSession = _currentServiceSession;
            }

            if (DummyService)
            {
                return await BLEGetPrivatePiclResponsesAsync(_currentServiceSession.GetWifiParametersPropertyRequests(adapter1, out PICLProperty privatePiclRequestProperty), privatePiclRequestProperty);
            }

            return await currentServiceSession.GetWifiParameters(adapter1);
        }

        /// <summary>
        /// Delegates entirely to the session and has no transport-delegate branch. Callers that use
        /// their own transport build the packet with GetUploadAnalyticsFileCommand instead.
        /// </summary>
        public async Task UploadAnalyticsFileAsync(string filePath, string analyticsFileName, bool lockLz4)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }

            await currentServiceSession.UploadAnalyticsFile(filePath, analyticsFileName, lockLz4);
        }

        /// <summary>
        /// Hands the caller's completion source to the session under the lock;
        /// SetResultCompletionSource asks the session to complete it. Both calls do nothing when no
        /// session exists.
        /// </summary>
        public void SetCompletionSource(TaskCompletionSource taskCompletionSource)
        {
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;

                _currentServiceSession.SetCompletionSource(taskCompletionSource);
            }
        }

        public void SetResultCompletionSource()
        {
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;

                _currentServiceSession.SetResultCompletionSource();
            }
        }

        /// <summary>
        /// Maps the outcome to text: "Not Connected" without a session, "Successful" on success,
        /// and otherwise the session's ResultString. progressAction is passed through to the
        /// session.
        /// </summary>
        public async Task<string> DownloadFileAsync(string fileName, string location, long fileSize, string hash, string localFileName, Action<int> progressAction)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return "Not Connected";
                currentServiceSession = _currentServiceSession;
            }

            var result = await currentServiceSession.DownloadFile(fileName, location, fileSize, hash, localFileName, progressAction);
            if (result == true)
                return "Successful";
            else
                return currentServiceSession.ResultString;
        }

        /// <summary>
        /// In transport-delegate mode, one delete packet is sent through the delegate and the
        /// method returns without waiting for a reply.
        /// </summary>
        public async Task DeleteFileAsync(string fileName)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }

            if (DummyService)
            {
                await PrivatePiclRequest(new List<byte[]> { GetDeleteAnalyticsFileCommand(fileName) });
                return;
            }

            await currentServiceSession.DeleteAnalyticsFile(fileName);
        }


        /// <summary>
        /// Sends the validation request and waits one second. For isPassword true it then returns
        /// true without reading anything back. Otherwise it reads the validity properties and
        /// returns the first that parses as a boolean, whether a password or a recovery passcode
        /// result; a timeout or no match gives false.
        /// </summary>
        public async Task<bool> ValidatePasswordAsync(string password, bool isPassword)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return false;
                currentServiceSession = _currentServiceSession;
            }

            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetValidatePasswordCommand(password, isPassword);
            await StartPrivatePiclRequest(propertySetRequests);
            await Task.Delay(1000);

            if (isPassword)
            {
                return true;
            }

            PropertyGetResponse[] responses;
            if (DummyService)
            {
                responses = await BLEGetPrivatePiclResponsesAsync(_currentServiceSession.GetIsValidPropertyRequests(isPassword, out PICLProperty privatePiclRequestProperty), privatePiclRequestProperty);
            }
            else
            {
                responses = await currentServiceSession.GetIsValid(isPassword);
            }

            foreach (var bidiResponse in responses)
            {
                if (bidiResponse.EqualTo(ConstPICLProperties.PasswordIsValid) || bidiResponse.EqualTo(ConstPICLProperties.RecoveryPasscodeIsValid))
                {
                    if (bool.TryParse(bidiResponse.Value, out bool isValid))
                    {
                        return isValid;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Asks the printer to refresh its user-file space figures, waits half a second, then reads
        /// them. Item1 is free space and Item2 is used space, in bytes. A missing or unparsable
        /// value stays 0, including one above int.MaxValue, because int.TryParse fails for it. For
        /// example, "1048576" free and "2048" used give (1048576, 2048).
        /// </summary>
        public async Task<Tuple<int, int>> GetUserFilesSpaceAsync()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return new Tuple<int, int>(0, 0);

                currentServiceSession = _currentServiceSession;
            }

            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetRefreshUserFilesSpaceCommand();
            await StartPrivatePiclRequest(propertySetRequests);
            await Task.Delay(500);

            PropertyGetResponse[] responses;

            if (DummyService)
            {
                responses = await BLEGetPrivatePiclResponsesAsync(_currentServiceSession.GetUserFilesSpacePropertyRequests(out PICLProperty privatePiclRequestProperty), privatePiclRequestProperty);
            }
            else
            {
                responses = await currentServiceSession.GetUserFilesSpace();
            }

            int freeSpace = 0;
            int usedSpace = 0;
            foreach (var bidiResponse in responses)
            {
                if (bidiResponse.EqualTo(ConstPICLProperties.UserFilesFreeSpaceInBytes))
                {
                    int.TryParse(bidiResponse.Value, out freeSpace);
                }
                if (bidiResponse.EqualTo(ConstPICLProperties.UserFilesUsedSpaceInBytes))
                {
                    int.TryParse(bidiResponse.Value, out usedSpace);
                }
            }

            return new Tuple<int, int>(freeSpace, usedSpace);
        }

        /// <summary>
        /// Sends the session's init-interface requests; no reply is read.
        /// </summary>
        public async Task ClearInterfaceAsync()
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                    return;
                currentServiceSession = _currentServiceSession;
            }

            IEnumerable<PropertySetRequest> propertySetRequests = currentServiceSession.GetInitInterfaceCommand();
            await StartPrivatePiclRequest(propertySetRequests);
        }

        /// <summary>
        /// Command builders for callers that move bytes themselves. Each reads
        /// _currentServiceSession without the lock and returns null when no session exists.
        /// </summary>
        public byte[] GetBootPacket()
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.GetBootPacket();
            else
                return null;
        }

        /// <summary>
        /// AddStoreOnPrinterHeader depends on this: a null here makes it return null, and
        /// SendPrintData then sends the raw data.
        /// </summary>
        public byte[] GetStoreCommand()
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.GetStoreCommand();
            else
                return null;
        }

        /// <summary>
        /// filePath is passed by reference, so the caller sees any value the session assigns to it.
        /// </summary>
        public byte[] GetUploadAnalyticsFileCommand(ref string filePath, string analyticsFileName, bool lockLz4)
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.GetUploadAnalyticsFileCommand(ref filePath, analyticsFileName, lockLz4);
            else
                return null;
        }

        public byte[] GetDownloadFileCommand(string fileName, string location, long fileSize, string hash)
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.GetDownloadFileCommand(fileName, location, fileSize, hash);
            else
                return null;
        }

        public byte[] GetDeleteAnalyticsFileCommand(string analyticsFileName)
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.GetDeleteAnalyticsFileCommand(analyticsFileName);
            else
                return null;
        }

        /// <summary>
        /// Builds the password validation requests with isPassword true, converts them to packets
        /// and returns only the first packet.
        /// </summary>
        public byte[] GetValidatePasswordCommand(string password)
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.GeneratePrivatePropertyRequest(_currentServiceSession.GetValidatePasswordCommand(password, true))[0];
            else
                return null;
        }

        public byte[] GetAnalyticsDirectoryBrowsePacket()
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.GetAnalyticsDirectoryBrowsePacket();
            else
                return null;
        }

        public byte[] GetDirectoryBrowseCommand(string location)
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.GetDirectoryBrowseCommand(location);
            else
                return null;
        }

        /// <summary>
        /// Returns the directory listing or null. In transport-delegate mode it arms a ten-second
        /// completion source on the session, sends the browse packet and waits, and a timeout gives
        /// null. Otherwise the session's own request returns a success flag and a list, and only a
        /// successful, non-null list is returned.
        /// </summary>
        public async Task<List<string>> GetDirectory(string location)
        {
            if (_currentServiceSession != null)
            {
                byte[] directoryCommand = _currentServiceSession.GetDirectoryBrowseCommand(location);
                if (DummyService)
                {
                    TaskCompletionSource taskCompletionSource = TaskCompletionSourceWithCancellation();
                    _currentServiceSession.SetCompletionSource(taskCompletionSource);
                    // Cleared before sending, so the null check below tells a fresh listing from
                    // an older one.
                    _currentServiceSession.AnalyticsArchivedFiles = null;
                    await PrivatePiclRequest(new List<byte[]> { directoryCommand });
                    try
                    {
                        await taskCompletionSource.Task;
                    }
                    catch (TaskCanceledException)
                    {
                        return null;
                    }
                    if (taskCompletionSource.Task.IsCompletedSuccessfully)
                    {
                        // I'm not sure why there's a few ms between the task being resolved from the response and the values being set,
                        // but we need to wait a tiny bit before returning to avoid nulls
                        if (_currentServiceSession.AnalyticsArchivedFiles == null)
                            await Task.Delay(100);
                        return _currentServiceSession.AnalyticsArchivedFiles;
                    }

                    return null;
                }

                var directoryBrowse = await _currentServiceSession.StartDirectoryBrowseRequestTask(directoryCommand);
                if (directoryBrowse.Item1)
                {
                    var response = directoryBrowse.Item2;
                    if (response != null)
                    {
                        return response;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Pass-through to the session's listing; reads give null and writes are dropped when no
        /// session exists. GetDirectory resets and then reads this same value.
        /// </summary>
        public List<string> AnalyticsArchivedFiles
        {
            get
            {
                return _currentServiceSession?.AnalyticsArchivedFiles;
            }
            set
            {
                if (_currentServiceSession != null)
                    _currentServiceSession.AnalyticsArchivedFiles = value;
            }
        }


        /// <summary>
        /// Pass-through that returns null when no session exists.
        /// </summary>
        public byte[] ParseBootPropertiesAndBuildSubscribeRequests(byte[] incomingPacket, bool stripHeader)
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.ParseBootPropertiesAndBuildSubscribeRequests(incomingPacket, stripHeader);
            else
                return null;
        }


        /// <summary>
        /// size is null when no session exists; otherwise it is whatever the session's
        /// DispatchPacket assigns.
        /// </summary>
        public void DispatchPacket(byte[] bytes, out int? size)
        {
            size = null;
            _currentServiceSession?.DispatchPacket(bytes, out size);
        }

        //Must be called while serviceStateLock is held
        private bool MatchesCurrentPiclSessionGuid(Guid sessionId)
        {
            // Callback filter: false when no session exists or when the id belongs to a session
            // that StartService has since replaced, so late callbacks from an old connection
            // cannot touch current state.
            CheckServiceStateLock();
            if (!HasCurrentServiceSession)
            {
                return false;
            }
            else if (_currentServiceSession.SessionId != sessionId)
            {
                return false;

            }

            return true;
        }

        /// <summary>
        /// The new state is not stored here; the session holds it and listeners read it through
        /// ServiceState. The event fires after the lock is released, and handler exceptions are
        /// logged rather than rethrown to the session's callback.
        /// </summary>
        private void ExecuteUpdateSessionStateCallback(Guid sessionId, SessionState newServiceState)
        {
            lock (_serviceStateLock)
            {
                if (!MatchesCurrentPiclSessionGuid(sessionId))
                {
                    return;
                }
            }

            try
            {
                ServiceStatusChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "ExecuteUpdateSessionStateCallback - ServiceStatusChanged error");
            }
        }

        /// <summary>
        /// Merges the batch by property GUID under the lock, then raises BiDiPropertiesChanged
        /// outside it; handler exceptions are logged, not rethrown.
        /// </summary>
        public void ExecuteUpdateBidiPropertiesCallback(Guid sessionId, List<PropertyGetResponse> bidiProperties)
        {
            lock (_serviceStateLock)
            {
                if (!MatchesCurrentPiclSessionGuid(sessionId))
                {
                    return;
                }

                // In transport-delegate mode, a batch in which any property group id contains
                // "Substrate" replaces _customPartsResponse whole and returns early, so it is
                // neither merged into the cache nor announced.
                if (DummyService && bidiProperties.Count > 0 && bidiProperties.Any(p => p.GetPropertyGroupId().Contains("Substrate")))
                {
                    _customPartsResponse = bidiProperties.ToArray();
                    return;
                }
                else
                {
                    foreach (var bidiProperty in bidiProperties)
                    {
                        // Later reports overwrite earlier ones per GUID: if two batches both carry
                        // property X, GetLatestBidiProperties returns the second batch's value.
                        _bidiDictionary[bidiProperty.GUID] = bidiProperty;
                    }
                }
            }

            try
            {
                BiDiPropertiesChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "ExecuteUpdateBidiPropertiesCallback - BiDiPropertiesChanged error");
            }
        }
        /// <summary>
        /// Returns a source that cancels itself after the given number of seconds, ten by default;
        /// awaiting it then throws TaskCanceledException. If it has already completed,
        /// TrySetCanceled does nothing, so the timer cannot undo a result.
        /// </summary>
        public TaskCompletionSource TaskCompletionSourceWithCancellation(int seconds = 10)
        {
            TaskCompletionSource tcs = new TaskCompletionSource();

            CancellationTokenSource cts = new CancellationTokenSource();
            cts.CancelAfter(TimeSpan.FromSeconds(seconds));
            // false means the callback runs on the thread that triggers cancellation rather than
            // being posted to the current SynchronizationContext.
            cts.Token.Register(() =>
            {
                tcs.TrySetCanceled();
            }, false);

            return tcs;
        }

        /// <summary>
        /// Registers a callback on the session, sends the packets through the delegate, and waits
        /// up to ten seconds. The callback accepts the first batch that contains
        /// privatePiclRequestProperty and ignores batches without it. On timeout the result is an
        /// empty array.
        /// </summary>
        private async Task<PropertyGetResponse[]> BLEGetPrivatePiclResponsesAsync(List<byte[]> command, PICLProperty privatePiclRequestProperty)
        {
            List<PropertyGetResponse> responses = new List<PropertyGetResponse>(0);

            TaskCompletionSource taskCompletionSource = TaskCompletionSourceWithCancellation();
            try
            {
                DetachableCallback<List<PropertyGetResponse>> detachableCallback = new DetachableCallback<List<PropertyGetResponse>>(propertyGetResponses =>
                {
                    foreach (PropertyGetResponse p in propertyGetResponses)
                    {
                        if (p.EqualTo(privatePiclRequestProperty))
                        {
                            // The whole batch is kept, not just the matching entry, so callers
                            // filter it themselves, as GetScanComplete does.
                            responses = propertyGetResponses;
                            taskCompletionSource.TrySetResult();
                            break;
                        }
                    }
                });
                _currentServiceSession.SetOnPrivatePiclRequestAction(detachableCallback);
                await PrivatePiclRequest(command);
                try
                {
                    await taskCompletionSource.Task;
                }
                catch (TaskCanceledException)
                {
                    // return, no need to log
                }
                return responses.ToArray();
            }
            finally
            {
                // Ends the source on every path, including an exception from the delegate, so a
                // reply arriving after return cannot complete it.
                taskCompletionSource.TrySetCanceled();
            }
        }
        /// <summary>
        /// With a caller-supplied transport, the requests are turned into packets and handed to it.
        /// Otherwise the current session sends them itself. Either way this reads
        /// _currentServiceSession once, at the moment of sending; a service stopped meanwhile
        /// sends nothing.
        /// </summary>
        private async Task StartPrivatePiclRequest(IEnumerable<PropertySetRequest> propertySetRequests)
        {
            var currentServiceSession = _currentServiceSession;
            if (currentServiceSession == null)
                return;
            if (DummyService)
            {
                // GeneratePrivatePropertyRequest turns the request set into a list of packets, and
                // the whole list goes to the delegate in one call.
                await PrivatePiclRequest(currentServiceSession.GeneratePrivatePropertyRequest(propertySetRequests));
            }
            else
            {
                await currentServiceSession.StartPrivatePiclRequest(propertySetRequests);
            }
        }
    }
}
