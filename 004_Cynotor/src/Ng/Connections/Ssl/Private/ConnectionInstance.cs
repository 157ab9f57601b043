/*
 * Wraps one established TLS stream on either side of a connection. The constructor records
 * endpoints and statistics and, for the Cynotor protocol, sends a first watchdog request and
 * starts a timer. Start hands over the owner's interface and begins the read loop, and AsyncRead
 * re-arms itself until the stream closes. Framed protocols go through a StreamDecoder that calls
 * back into this instance, while other protocols get raw buffer chunks. Every stop path clears
 * _ItfConnection or _ItfConnectionStopped right after notifying it, so each listener hears of the
 * close at most once.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using Cynotor.Ng.Connections.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.Connections.Ssl.Private
{
    /// <summary>
    /// One TLS connection: reads through a 16 KB buffer, de-frames when the protocol needs it,
    /// sends framed or raw data, keeps byte counts and, for the Cynotor protocol, runs a 10 second
    /// watchdog.
    /// </summary>
    internal class ConnectionInstance : ITimers, IDataProcessor
    {
        #region Constructors

        /// <summary>
        /// The socket is only read for its endpoints here; all reads and writes go through
        /// sslStream. No read starts until Start is called, but for Cynotor the first watchdog
        /// request is written and the timer started already here.
        /// </summary>
        public ConnectionInstance(DataProtocol protocol, Socket socket, SslStream sslStream, bool IsServer, string displayName, string CertficateName = null)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                this._SslStream = sslStream;
                // One buffer is reused for every read, so the decoder or the interface must finish
                // with the bytes before AsyncRead issues the next BeginRead, which it does only
                // after delivery.
                this._Buffer = new byte[16384];
                this._DataProtocol = protocol;
                this._DataProcessor = new StreamDecoder(_DataProtocol, this);
                // The number of bytes from the header array that Send writes in front of each
                // framed message.
                this._HeaderSize = DataProtocolHeader.Size(_DataProtocol);

                RemoteEndPoint   = socket.RemoteEndPoint.ToString();
                RemoteEndPointIP = socket.RemoteEndPoint as IPEndPoint;
                LocalEndPointIP  = socket.LocalEndPoint  as IPEndPoint;
                this._ItfConnectionStopped = null;

                this._StatisticsRecord             = new StatisticsRecord();
                // A null or empty name shows as the placeholder text in statistics.
                this._StatisticsRecord.CertificateName = string.IsNullOrEmpty(CertficateName) ? "<no certificate>" : CertficateName;
                this._StatisticsRecord.UtcCreateTime   = DateTime.UtcNow;
                
                // IsServer only selects the initial state that the statistics report.
                if (IsServer)
                {
                    this._StatisticsRecord.State = StatisticsRecord.EState.InboundConnected;
                }
                else
                {
                    this._StatisticsRecord.State = StatisticsRecord.EState.OutboundConnected;
                }
                this._StatisticsRecord.SourceEP    = socket.LocalEndPoint.ToString();
                this._StatisticsRecord.TargetEP    = socket.RemoteEndPoint.ToString();
                this._StatisticsRecord.BytesTX = 0;
                this._StatisticsRecord.BytesRX = 0;
                _StatisticsRecord.DisplayName = displayName;

                // When we create a CYNOTOR-to-CYNOTOR connection we need start a watchdog, so the other side can determine if the connection is still open
                if (this._DataProtocol == DataProtocol.Cynotor)
                {
                    // We send a watchdog message directly, because we don't want to wait 10 seconds until we send this
                    // very first watchdog message.
                    SendWatchdog();
                    // The timer's system reference is kept so that StopWatchdogTimerIfItIsRunning
                    // and the expiry path can cancel it later.
                    cynotor.ng.timersv2.Start(10*1000, true, this as ITimers, null, out _SystemReferenceWatchdogTimer);
                }
            }
        }
        #endregion

        #region Public interface

        /// <summary>
        /// Call once after construction. It stores the interface and client reference that every
        /// Data and Stopped notification carries, then starts the first asynchronous read, which
        /// AsyncRead keeps re-arming.
        /// </summary>
        public void Start(IConnection itfConnection, object connectClientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                this._ItfConnection       = itfConnection;
                this._ClientReference     = connectClientReference;
                _SslStream.BeginRead(_Buffer, 0, _Buffer.Length, new AsyncCallback(AsyncRead), this);
            }
        }
        public void Send(byte[] data)
        {
            Send(data, 0, data.Length);
        }
        /// <summary>
        /// For framed protocols a header built from count is written first, then the payload. For
        /// example, sending 100 bytes on TwoByteLength makes two stream writes: the header, then
        /// the 100 bytes. SendRaw logs write failures instead of throwing, so callers get no error.
        /// </summary>
        public void Send(byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // Send header only when frame aware.
                if (_DataProtocol == DataProtocol.Cynotor               ||
                    _DataProtocol == DataProtocol.Tpkt               ||
                    _DataProtocol == DataProtocol.TwoByteLength      ||
                    _DataProtocol == DataProtocol.ThreeByteLength)
                {
                    SendRaw(DataProtocolHeader.Message(this._DataProtocol, count), 0, this._HeaderSize);
                }
                SendRaw(data, offset, count);
            }
        }
        /// <summary>
        /// Nulling _ItfConnection before Stop means the owner gets no Stopped call for its own
        /// cancel. Only the stop interface is told, with "Cancelled", when the pending read's
        /// callback next runs and finds the stream null.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SslConnection, "Endpoint", RemoteEndPointIP);
                this._ItfConnection = null;
                Stop();
            }
        }
        /// <summary>
        /// Only closes the stream; the read callback then sees the null stream and reports
        /// "Stopped" to whichever listeners remain.
        /// </summary>
        public void Stop()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SslConnection, "Endpoint", RemoteEndPointIP);
                CloseStream();
            }
        }
        /// <summary>
        /// Tells the peer to stop its watchdog and stops the local timer; any protocol other than
        /// Cynotor throws.
        /// </summary>
        public void DisableWatchdog()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                if (_DataProtocol == DataProtocol.Cynotor)
                {
                    // Written without a length header. On a peer running this class, the decoded
                    // WatchdogDisable reaches HandleWatchdogDisable and stops that peer's timer.
                    SendRaw(DataProtocolHeader.WatchdogDisable);
                    StopWatchdogTimerIfItIsRunning();
                }
                else
                {
                    throw new Exception("Only the Cynotor protocol supports watchdogs");
                }
            }
        }
        #endregion
        #region Private data

        public string        RemoteEndPoint   { get; private set; }
        public IPEndPoint    RemoteEndPointIP { get; private set; }
        public IPEndPoint    LocalEndPointIP  { get; private set; }
        /// <summary>
        /// Set by Start and passed back in every notification to the owner.
        /// </summary>
        public object        _ClientReference;
        /// <summary>
        /// Null before Start and after the owner was notified or cancelled; several paths test it
        /// as the closed flag.
        /// </summary>
        public IConnection   _ItfConnection;

        internal StatisticsRecord StatRecord { get { return _StatisticsRecord; } }
        #endregion

        #region internals
        /// <summary>
        /// The stop interface is notified separately from the owner and, unlike the owner, still
        /// hears of the close after Cancel; it is cleared after its single Stopped call.
        /// </summary>
        internal void SetStopInterface(IConnectionStopped interfaceStopped)
        {
            this._ItfConnectionStopped = interfaceStopped;
        }
        #endregion

        #region Private implementation

        private void AsyncRead(IAsyncResult result)
        {
            // Read completions arrive on another thread, so the shared lock serializes this
            // callback with SendThreadedStopped and any other code holding the same object.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
                {
                    try
                    {
                        // A null stream means CloseStream already ran, through Stop, Cancel, a
                        // watchdog time-out or an earlier error, so this completion only reports
                        // the close.
                        if (_SslStream == null)
                        {
                            StopWatchdogTimerIfItIsRunning();
                            cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Read error:{0}, Stream closed", RemoteEndPointIP);
                            if (_ItfConnection == null)
                            {
                                //Connection was already closed and cancelled
                                NotifyStopItfConnectionStopped(true, "Cancelled");
                            }
                            else
                            {
                                //We have an active connection interface send a notify on the connection interface
                                NotifyStopItfConnection(true, "Stopped");
                                NotifyStopItfConnectionStopped(true, "Stopped");
                            }
                            return;
                        }
                        // EndRead can throw, for example when the TLS session fails; both catch
                        // blocks below turn that into an abnormal stop.
                        int bytes = _SslStream.EndRead(result);

                        // Zero bytes means the peer closed the stream, and it is reported as a
                        // normal stop (abnormal false) with an empty reason.
                        if (bytes == 0)
                        {
                            //Socket was closed, but stream not?
                            CloseStream();
                            NotifyStopItfConnection(false, "");
                            NotifyStopItfConnectionStopped(false, "");

                            return;
                        }

                        // Tells the next watchdog expiry that the peer is alive, even if no
                        // watchdog response has arrived.
                        _DataReceived = true;
                        // Counts every byte read, frame headers and watchdog messages included,
                        // before any decoding.
                        _StatisticsRecord.BytesRX += bytes;

                        if (_ItfConnection != null) //if null->we are closed
                        {
                            // Decode further, when we have a protocol that requires framing.
                            if (_DataProtocol == DataProtocol.Cynotor       ||
                                _DataProtocol == DataProtocol.Tpkt       || 
                                _DataProtocol == DataProtocol.TwoByteLength ||
                                _DataProtocol == DataProtocol.ThreeByteLength)
                            {
                                // The decoder was built with this instance as its IDataProcessor,
                                // so decoded messages and framing errors come back through
                                // IDataProcessor.Data and Error below.
                                _DataProcessor.Decode(_Buffer, 0, bytes);
                            }
                            else
                            {
                                // Pass the raw data, caller will de-frame.
                                _ItfConnection.Data(this, this._ClientReference, _Buffer, 0, bytes);
                            }
                        }
                        // Delivery above can close the stream, for instance through Error calling
                        // Stop or the owner calling Cancel, so the stream is checked again before
                        // the next read is armed.
                        if (_SslStream != null)
                        {
                            if (bytes > 0)
                            {
                                // Read more.
                                _SslStream.BeginRead(_Buffer, 0, _Buffer.Length, new AsyncCallback(AsyncRead), this);
                            }
                        }
                        else
                        {
                            // No read is pending to report the close, so the closed-stream branch
                            // above reports it now.
                            AsyncRead(result);
                        }
                    }
                    catch (IOException ex)
                    {
                        // Stopping the watchdog first keeps an expiry from acting on the dead
                        // connection; both listeners are told before the stream is closed.
                        StopWatchdogTimerIfItIsRunning();
                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Read error:{0}, IOException:{1}", RemoteEndPointIP, ex.Message);
                        NotifyStopItfConnection(true, ex.Message);
                        NotifyStopItfConnectionStopped(true, ex.Message);
                        CloseStream();
                    }
                    catch (Exception ex)
                    {
                        // Handled like the IOException case, but the trace also records the stack
                        // trace.
                        StopWatchdogTimerIfItIsRunning();
                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Read error:{0}, Exception:{1} at {2}", RemoteEndPointIP, ex.Message, ex.StackTrace);
                        NotifyStopItfConnection(true, ex.Message);
                        NotifyStopItfConnectionStopped(true, ex.Message);
                        CloseStream();
                    }
                }
            }
        }
        /// <summary>
        /// Runs the stop-interface notification on a pool thread under the shared lock instead of
        /// on the caller's own stack.
        /// </summary>
        private void SendThreadedStopped(bool abnormal, string abnormalReason)
        {
            cynotor.ng.threadpool.StartThread("Ssl send threaded connectionstopped", (Cynotor.Ng.ThreadPool.ThreadPool.ThreadFunction)(() =>
            {
                lock (cynotor.ng.synchronization)
                {
                    NotifyStopItfConnectionStopped(abnormal, abnormalReason);
                }
            }));
        }
        /// <summary>
        /// Clearing the field after the call makes this one-shot: later stop paths find null and
        /// skip it.
        /// </summary>
        private void NotifyStopItfConnectionStopped(bool abnormal, string abnormalReason)
        {
            if (_ItfConnectionStopped != null)
            {
                this._ItfConnectionStopped.Stopped(this, abnormal, abnormalReason);
                _ItfConnectionStopped = null;
            }
        }
        /// <summary>
        /// The client reference from Start is passed back, and clearing the field makes this
        /// one-shot as well.
        /// </summary>
        private void NotifyStopItfConnection(bool abnormal, string abnormalReason)
        {
            if (this._ItfConnection != null)
            {
                _ItfConnection.Stopped(this, _ClientReference, abnormal, abnormalReason);
                _ItfConnection = null;
            }
        }
        /// <summary>
        /// The null check lets every stop and error path call this; only the first call closes the
        /// stream and sets Disconnected.
        /// </summary>
        private void CloseStream()
        {
            if (_SslStream != null)
            {
                _SslStream.Close();
                _SslStream = null;
                _StatisticsRecord.State = StatisticsRecord.EState.Disconnected;
            }
        }
        private void SendRaw(byte[] data)
        {
            SendRaw(data, 0, data.Length);
        }
        /// <summary>
        /// A stream that is null or not writable makes the write get logged and dropped instead of
        /// throwing. BytesTX grows only after a successful Write, and headers are counted too.
        /// </summary>
        private void SendRaw(byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                if (_SslStream == null || ! _SslStream.CanWrite)
                {
                    cynotor.ng.logtrace.Log("Could not write to socket:{0} because stream signals it's not writable (probably closed)", RemoteEndPointIP);
                    return;
                }
                #region Send over the wire
                try
                {
                    _SslStream.Write(data, offset, count);
                    _StatisticsRecord.BytesTX += count;
                }
                catch (Exception ex)
                {
                    // The payload is decoded as UTF-8 for the log only; the empty inner catch
                    // keeps a decoding failure from escaping the handler.
                    string sData = "(Could not parse data into string)";
                    try
                    {
                        sData = Encoding.UTF8.GetString(data, offset, count);
                    }
                    catch { }

                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Exception:{0} for client:{1} occured while trying to write on socket data->{2}",
                                               ex.ToString(), RemoteEndPointIP, sData);
                }
                #endregion
            }
        }
        //Watchdog

        void ITimers.Expired(object systemReference, object clientReference)
        {
            // If data or a watchdog response arrived since the last expiry, the flags are reset
            // and a new request goes out. The alarm flag is raised when data came but no response
            // did. If neither arrived, the timer is cancelled and both listeners get an abnormal
            // "Watchdog time-out" stop. For example, an interval with no bytes read at all closes
            // the connection.
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                if (_WatchdogResponseReceived || _DataReceived)        //We received data so other side is alive. Reset alarm if there was an alarm.
                {
                    //We send an alarm when we have data at the receiving side, while we did not receive a response to our watchdog request.
                    if (_DataReceived && !_WatchdogResponseReceived)
                    {
                        SendWatchdogAlarm();
                    }
                    else
                    {
                        ResetWatchdogAlarm();
                    }
                    _DataReceived              = false;
                    _WatchdogResponseReceived  = false;
                    SendWatchdog();
                }
                else
                {
                    ResetWatchdogAlarm();
                    cynotor.ng.timersv2.Cancel(_SystemReferenceWatchdogTimer);
                    _SystemReferenceWatchdogTimer = null;
                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Watchdog timeout closes this connection Endpoint:{0}", RemoteEndPointIP);
                    NotifyStopItfConnection(true, "Watchdog time-out");
                    NotifyStopItfConnectionStopped(true, "Watchdog time-out");
                    CloseStream();
                }
            }
        }
        /// <summary>
        /// A framing error from the decoder drops the connection; listeners are told when the read
        /// callback finds the closed stream.
        /// </summary>
        void IDataProcessor.Error(string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                cynotor.ng.logtrace.Log("Disconnecting remote:{0} because data processor encountered error:{1}", RemoteEndPointIP, description);
                Stop();
            }
        }
        private void HandleWatchdogDisable()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                StopWatchdogTimerIfItIsRunning();
            }
        }
        private void HandleWatchdogRequest()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // Answers at once with a bare header; on a peer running this class, this is what
                // sets _WatchdogResponseReceived before its next expiry.
                SendRaw(DataProtocolHeader.WatchdogResponse);
            }
        }
        private void HandleWatchdogResponse()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                _WatchdogResponseReceived = true;
            }
        }
        void IDataProcessor.Data(DataProtocolHeader.EMessageType messageType, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // Messages decoded after the owner was notified or cancelled are dropped, watchdog
                // messages included.
                if (_ItfConnection != null)
                {
                    switch (messageType)
                    {
                        case DataProtocolHeader.EMessageType.WatchdogDisable:
                            HandleWatchdogDisable();
                            break;
                        case DataProtocolHeader.EMessageType.WatchdogRequest:
                            HandleWatchdogRequest();
                            break;
                        case DataProtocolHeader.EMessageType.WatchdogResponse:
                            HandleWatchdogResponse();
                            break;
                        // The identification message types are accepted and ignored here.
                        case DataProtocolHeader.EMessageType.IdentificationTest:
                            break;
                        case DataProtocolHeader.EMessageType.IdentificationTestResponse:
                            break;
                        case DataProtocolHeader.EMessageType.Identification:
                            break;
                        case DataProtocolHeader.EMessageType.Data:
                            // Pass the de-framed data up the stack.
                            _ItfConnection.Data(this, this._ClientReference, data, offset, count);
                            break;
                    }
                }
                else
                {
                    // No interface, i.e. the connection was probably cancelled.
                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Connection was already cancelled.");
                }
            }
        }
        /// <summary>
        /// Only sets the flag; ResetWatchdogAlarm and StopWatchdogTimerIfItIsRunning clear it.
        /// </summary>
        private void SendWatchdogAlarm()
        {
            if (!_WatchdogAlarmActive)
            {
                _WatchdogAlarmActive = true;
            }
        }
        private void ResetWatchdogAlarm()
        {
            if (_WatchdogAlarmActive)
            {
                _WatchdogAlarmActive = false;
            }
        }
        private void SendWatchdog()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                SendRaw(DataProtocolHeader.WatchdogRequest);
            }
        }
        /// <summary>
        /// The null check lets every stop path call this whether or not a timer was started, as
        /// with non-Cynotor protocols where none ever is.
        /// </summary>
        private void StopWatchdogTimerIfItIsRunning()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                if (_SystemReferenceWatchdogTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(ref _SystemReferenceWatchdogTimer);
                }
                ResetWatchdogAlarm();
            }
        }
        #endregion

        #region Private data
        /// <summary>
        /// Null after CloseStream; AsyncRead, SendRaw and CloseStream all treat null as closed.
        /// </summary>
        private SslStream             _SslStream;
        private byte[]                _Buffer;
        private StatisticsRecord _StatisticsRecord;
        private DataProtocol          _DataProtocol;
        private int                   _HeaderSize;
        /// <summary>
        /// Only the Cynotor branch of the constructor starts a timer, so this stays null for every
        /// other protocol.
        /// </summary>
        private object                _SystemReferenceWatchdogTimer;
        /// <summary>
        /// This flag and the next are set by the read paths and cleared at each expiry; the alarm
        /// flag below is raised and cleared by the watchdog helpers.
        /// </summary>
        private bool                  _WatchdogResponseReceived = false;
        private bool                  _DataReceived             = false;
        private bool                  _WatchdogAlarmActive      = false;
        private StreamDecoder         _DataProcessor;
        private IConnectionStopped    _ItfConnectionStopped;
        #endregion
    }
}
