/*
 * Detects a silent peer with a repeating timer and a two-state flag. Each tick either asks for
 * another link test or, if the last test got no response, raises an alarm. The owning connection
 * subscribes WdSend to send the request frame, calls MarkLinkResponseReceived when a response
 * frame arrives, and treats WdAlarm as a dead link. State changes and event raises happen under
 * the shared cynotor.ng.synchronization lock, so ticks on pool threads are serialized with
 * response marking and start/stop calls. The three 5-byte frames it exposes are sent by the
 * connection as they are.
 */
using System;
using System.Timers;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Sockets
{
    public partial class CynotorAsyncConnection: IDisposable
    {
        internal class Watchdog : IDisposable
        {
            public event EventHandler<EventArgs> WdAlarm;
            public event EventHandler<EventArgs> WdSend;

            private Timer _wdTimer = null;
            private bool _bWatchdogFired = false;
            private bool _bRunning = false;

            /// <summary>
            /// wdSent means a link test is outstanding; wdAcknowledged means its response arrived
            /// since the last tick.
            /// </summary>
            private enum WdState
            {
                wdSent,
                wdAcknowledged
            }

            /// <summary>
            /// Starting in wdSent means the first tick raises WdAlarm unless
            /// MarkLinkResponseReceived ran after the connection's initial link test.
            /// </summary>
            private WdState wdState = WdState.wdSent;

            private bool _bDisposed = false;
            private int _iWatchdogTimeout;



            private byte[] _BufferWatchdogLinkTestRequest = null;
            private byte[] _BufferWatchdogLinkTestResponse = null;
            private byte[] _BufferWatchdogWatchdogDisable = null;
            private object _ConnectionReference = null;


            /// <summary>
            /// A timeout of -1 creates no timer, so Start and Stop do nothing and the watchdog
            /// never fires. Any other value must be positive, because Timer rejects an interval of
            /// zero or less.
            /// </summary>
            public Watchdog(int iWatchdogTimeout, object ConnectionReference)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (var FunctionEntry = CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                    {
                        _bRunning = false;
                        _bWatchdogFired = false;
                        _bDisposed = false;
                        _iWatchdogTimeout = iWatchdogTimeout;
                        _ConnectionReference = ConnectionReference;

                        // A zero-length frame in the same 5-byte header layout that
                        // SendCynotorAsync uses.
                        _BufferWatchdogLinkTestRequest = new byte[5]
                        {
                            0x00,// length field
                            0x00,// length field
                            0x00,// length field
                            0x00,// length field
                            0x01 // message type
                        };

                        _BufferWatchdogLinkTestResponse = new byte[5]
                        {
                            0x00, // length field
                            0x00, // length field
                            0x00, // length field
                            0x00, // length field
                            0x02  // message type
                        };

                        _BufferWatchdogWatchdogDisable = new byte[5]
                        {
                            0x00, // length field
                            0x00, // length field
                            0x00, // length field
                            0x00, // length field
                            0x04  // message type
                        };

                        if (iWatchdogTimeout != -1)
                        {
                            // Timer repeats by default, so Elapsed fires every iWatchdogTimeout
                            // milliseconds until the timer is stopped.
                            _wdTimer = new Timer(iWatchdogTimeout);
                            _wdTimer.Elapsed += new ElapsedEventHandler(this.wdTimer_Elapsed);
                        }
                    }
                }
            }


            ~Watchdog()
            {
                this.Dispose(false);
            }



            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }



            protected virtual void Dispose(bool bDisposing)
            {
                if (_bDisposed)
                    return;

                if (bDisposing)
                {

                }

                if (this._wdTimer != null)
                {
                    _wdTimer.Enabled = false;
                    _wdTimer.Elapsed -= new ElapsedEventHandler(this.wdTimer_Elapsed);
                    _wdTimer.Close();
                    _wdTimer.Dispose();

                    _wdTimer = null;
                    _bRunning = false;
                }

                // Clearing both events means no WdSend or WdAlarm is raised once disposal has run.
                this.WdAlarm = null;
                this.WdSend = null;

                _bDisposed = true;
            }

            /// <summary>
            /// Each of these properties returns the same array every time, and the connection sends
            /// it directly, so its bytes must not be changed.
            /// </summary>
            public byte[] BufferWdLinkTestRequest
            {
                get { return _BufferWatchdogLinkTestRequest; }
            }

            public byte[] BufferWdLinkTestResponse
            {
                get { return _BufferWatchdogLinkTestResponse; }
            }

            public byte[] BufferWdDisable
            {
                get { return _BufferWatchdogWatchdogDisable; }
            }

            /// <summary>
            /// Only the first call starts the timer. After Stop the timer is gone, so Start has
            /// nothing to start.
            /// </summary>
            public void Start()
            {
                lock (cynotor.ng.synchronization)
                {
                    using (var FunctionEntry = CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                    {

                        if (!_bRunning)
                        {
                            if (this._wdTimer != null)
                            {
                                this._wdTimer.Start();
                                _bRunning = true;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Disposes and drops the timer rather than pausing it, so the watchdog cannot be
            /// started again.
            /// </summary>
            public void Stop()
            {
                lock (cynotor.ng.synchronization)
                {
                    using (var FunctionEntry = CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                    {
                        if (this._wdTimer != null)
                        {
                            _wdTimer.Enabled = false;
                            _wdTimer.Close();
                            _wdTimer.Dispose();
                            _wdTimer = null;
                            _bRunning = false;
                        }
                    }
                }
            }



            /// <summary>
            /// Only sets the flag; the next tick acts on it.
            /// </summary>
            public void MarkLinkResponseReceived()
            {
                lock (cynotor.ng.synchronization)
                {
                    using (var FunctionEntry = CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                    {
                        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Connection", _ConnectionReference.GetHashCode());
                        wdState = WdState.wdAcknowledged;
                    }
                }
            }



            /// <summary>
            /// Never reset once set; the connection reads it to report TimedOut on disconnect.
            /// </summary>
            public bool WatchdogHasFired
            {
                get { return _bWatchdogFired; }
            }



            private void wdTimer_Elapsed(object sender, ElapsedEventArgs e)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (var FunctionEntry = CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                    {
                        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "wdState            ", wdState);
                        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Connection         ", _ConnectionReference.GetHashCode());
                        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Expected fire time ", e.SignalTime + "." + e.SignalTime.Millisecond);



                        // Example with 5000 ms: a response at 1 s sets wdAcknowledged. The 5 s
                        // tick resets it to wdSent and raises WdSend. If no response follows, the
                        // 10 s tick finds wdSent and alarms.
                        switch (wdState)
                        {
                            case WdState.wdAcknowledged:
                                wdState = WdState.wdSent;
                                if (WdSend != null)
                                {
                                    EventArgs newe = new EventArgs();
                                    WdSend(this, newe);
                                }
                                break;

                            // The flag is set before WdAlarm is raised, so handlers already see
                            // WatchdogHasFired. The state stays wdSent, so later ticks keep
                            // alarming until the timer is stopped.
                            case WdState.wdSent: // second watchdog is triggered
                                _bWatchdogFired = true;
                                if (WdAlarm != null)
                                {
                                    EventArgs newe = new EventArgs();
                                    WdAlarm(this, newe);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
