/*
 * Decides which transport the client should use towards the connection server and reports it once
 * as NOINTERNET, VTP or SSL. DataConnectionAvailable polls the client's IVtpConnectionSelector on
 * a timer until a data connection shows up or retries run out. Its outcome enters
 * VtpConnectionSelector.RunStateMachine, which then runs the RTP test and, if that passes and an
 * address and port were given, an SSL connect test. Each test reports back through an interface
 * callback that feeds the next event into RunStateMachine. The static VtpTestParameters.forceVtp
 * flag, which the RTP test can set, skips the tests and selects VTP.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Ssl;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Connections.Udp;


namespace Cynotor.Vccb.Private
{
    /// <summary>
    /// Polls data connection availability on a timer and reports either Ok or Timeout to its
    /// IDataConnectionAvailable, exactly one of them per Start unless it is cancelled.
    /// </summary>
    public class DataConnectionAvailable : Ng.TimersV2.ITimers
    {
        /// <summary>
        /// The retry count starts at -1 so that the first expiry brings it to 0. The first check
        /// runs after a delay of 10, and later checks run 500 apart.
        /// </summary>
        public void Start(IVtpConnectionSelector iConnectionSelector, IDataConnectionAvailable iDataConnectionAvailable)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);

            this._iDataConnectionAvailable = iDataConnectionAvailable;
            this._iConnectionSelector = iConnectionSelector;
            this._bIsTimerRunning = true;
            this._iRetryCount = -1;
            this._iMaxRetries = 6;
            Ng.TimersV2.CTimers.Instance.Start(10, this, this, out this._SystemReference);
        }
        public void Cancel()
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);

            // Only a pending timer is cancelled. Expired clears the flag before calling back, so a
            // Cancel after a result has been reported does nothing.
            if (this._bIsTimerRunning)
            {
                Ng.TimersV2.CTimers.Instance.Cancel(this._SystemReference);
                this._SystemReference = null;
            }
        }
        void Ng.TimersV2.ITimers.Expired(object systemReference, object clientReference)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);

            this._bIsTimerRunning = false;
            // With a maximum of 6, expiries 1 to 7 each check availability, and the 8th reports a
            // timeout without checking.
            this._iRetryCount++;
            if (this._iRetryCount > this._iMaxRetries)
            {
                this._iDataConnectionAvailable!.IDataConnectionAvailable_Timeout();
            }
            else if (this._iConnectionSelector!.IConnectionsIsDataConnectionAvailable())
            {
                this._iDataConnectionAvailable!.IDataConnectionAvailable_Ok();
            }
            else
            {
                // The connection is not yet available and retries remain, so another check is
                // scheduled and the timer is marked pending so that Cancel can stop it.
                Ng.TimersV2.CTimers.Instance.Start(500, this, this, out this._SystemReference);
                this._bIsTimerRunning = true;
            }
        }

        private bool _bIsTimerRunning = false;
        private object? _SystemReference = null;
        private int _iRetryCount = 0;
        private int _iMaxRetries = 0;
        private IDataConnectionAvailable? _iDataConnectionAvailable = null;
        private IVtpConnectionSelector? _iConnectionSelector = null;
    }
}

namespace Cynotor.Vccb
{
    /// <summary>
    /// Selects the transport to use towards the server: vtp or ssl,
    /// depending on data connection availability, the rtp test and a tcp/ssl connect test.
    /// </summary>
    public class VtpConnectionSelector : Private.IDataConnectionAvailable, Private.ITestRtp, Ng.Connections.Ssl.IClient
    {
        /// <summary>
        /// Events fed into RunStateMachine; values without a case there are ignored by its switch.
        /// </summary>
        private enum EState
        {
            esStart = 0,
            esRestart = 1,
            esDataConnectionOk = 2,
            esDataConnectionFailed = 3,
            esTestRtpOk = 4,
            esTestRtpFailed = 5,
            esTcpSslConnectOk = 6,
            esTcpSslConnectFailed = 7,
            esTcpSslConnectionClosed = 8,
            esTimeoutReconnectRequest = 9,
            esTimeoutConnecting = 10,
            esTimeoutTcpCheckWhenOnVtp = 11,
            esVtpTransportUp = 12,
            esVtpTransportDown = 13,
            esVtpTransportFailed = 14
        }

        /// <summary>
        /// Result reported to the client.
        /// </summary>
        public enum eResult
        {
            /// <summary>
            /// Values passed to the client through IConnectionSelectorResult.
            /// </summary>
            NOINTERNET = 0,
            VTP = 1,
            SSL = 2
        }

        private IVtpConnectionSelector? _iVtpConnectionSelector;
        public bool testSetting;
        private Private.TestRtp? _cTestRtp;
        private object? _ClientReference;
        private string? _CsAddress;
        private int _CsPort;
        private object? _SystemReferenceSsl;
        /// <summary>
        /// Created together with the selector; Cancel sets it to null, so later calls skip it.
        /// </summary>
        private Private.DataConnectionAvailable? _DataConnectionAvailable = new Private.DataConnectionAvailable();

        /// <summary>
        /// The selector itself is handed back as systemReference, and the caller must keep it to
        /// call Cancel. Polling starts before this method returns.
        /// </summary>
        public static void Start(IVtpConnectionSelector iVtpConnectionSelector, object clientReference, out object systemReference, string? CsAddress = null, int CsPort = -1)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);

            VtpConnectionSelector selector = new VtpConnectionSelector();
            selector.Start(iVtpConnectionSelector, clientReference, CsAddress, CsPort);
            systemReference = selector;
        }

        /// <summary>
        /// Expects the object returned by Start and sets the caller's reference to null afterwards.
        /// </summary>
        public static void Cancel(ref object systemReference)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);

            (systemReference as VtpConnectionSelector)!.Cancel();
            systemReference = null!;
        }

        private void Start(IVtpConnectionSelector iVtpConnectionSelector, object clientReference, string? CsAddress, int CsPort)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);

            this._iVtpConnectionSelector = iVtpConnectionSelector;
            this._cTestRtp = new Private.TestRtp();
            this._ClientReference = clientReference;
            this._CsAddress = CsAddress;
            this._CsPort = CsPort;
            this.RunStateMachine(EState.esStart);
        }

        private void Cancel()
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);

            // The client interface is dropped first, so the null checks in RunStateMachine
            // suppress any result that arrives after cancellation.
            this._iVtpConnectionSelector = null;
            if (this._DataConnectionAvailable != null)
            {
                this._DataConnectionAvailable.Cancel();
            }
            this._DataConnectionAvailable = null;
            if (this._cTestRtp != null)
            {
                this._cTestRtp.Cancel();
            }
            this._cTestRtp = null;
        }

        /// <summary>
        /// Handles one event per call without storing a current state. Callbacks from the timer,
        /// the RTP test and the SSL client each feed the next event in.
        /// </summary>
        private void RunStateMachine(EState state)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            cynotor.ng.logtrace.TraceFunctionParameter(0, "Event", state);

            switch (state)
            {
                case EState.esStart:
                    cynotor.ng.logtrace.Trace("State: esStart");
                    if (this._DataConnectionAvailable != null)
                    {
                        this._DataConnectionAvailable.Start(this._iVtpConnectionSelector!, this);
                    }
                    break;

                case EState.esDataConnectionOk:
                    cynotor.ng.logtrace.Trace("State: esDataConnectionOk");
                    // forceVtp is static, so a value set earlier, for example by
                    // ITestRtp_ForceVTP, applies to this and every later selector.
                    if (VtpTestParameters.forceVtp)
                    {
                        cynotor.ng.logtrace.Trace("Test settings active, switching to VTP");
                        if (this._iVtpConnectionSelector != null)
                        {
                            this._iVtpConnectionSelector.IConnectionSelectorResult(this, this._ClientReference, eResult.VTP);
                        }
                        return;
                    }
                    if (this._cTestRtp != null)
                    {
                        this._cTestRtp.Start(this._iVtpConnectionSelector, this);
                    }
                    cynotor.ng.logtrace.Trace("Starting Rtp test");
                    break;

                case EState.esDataConnectionFailed:
                    cynotor.ng.logtrace.Trace("State: esDataConnectionFailed - report no internet");
                    if (this._iVtpConnectionSelector != null)
                    {
                        this._iVtpConnectionSelector.IConnectionSelectorResult(this, this._ClientReference, eResult.NOINTERNET);
                    }
                    break;

                case EState.esTestRtpFailed:
                    cynotor.ng.logtrace.Trace("State: esTestRtpFailed - Rtp test failed, start vtp connection");
                    if (this._iVtpConnectionSelector != null)
                    {
                        this._iVtpConnectionSelector.IConnectionSelectorResult(this, this._ClientReference, eResult.VTP);
                    }
                    break;

                case EState.esTestRtpOk:
                    cynotor.ng.logtrace.Trace("State: esTestRtpOk start tcp connection");
                    // The SSL connect test runs only with a non-empty address and a positive port.
                    // With the defaults from Start (null and -1), a passing RTP test reports SSL
                    // at once.
                    if (!string.IsNullOrEmpty(this._CsAddress) && this._CsPort > 0)
                    {
                        cynotor.ng.connections.ssl.client.Start(this, null, out this._SystemReferenceSsl, this._CsAddress, this._CsPort, Ng.Connections.DataProtocol.Raw, true, "", "");
                        // Returns without a result; the SSL client's Success or Failed callback
                        // continues the machine.
                        return;
                    }
                    if (this._iVtpConnectionSelector != null)
                    {
                        this._iVtpConnectionSelector.IConnectionSelectorResult(this, this._ClientReference, eResult.SSL);
                    }
                    break;

                case EState.esTcpSslConnectFailed:
                    if (this._iVtpConnectionSelector != null)
                    {
                        this._iVtpConnectionSelector.IConnectionSelectorResult(this, this._ClientReference, eResult.VTP);
                    }
                    break;

                case EState.esTcpSslConnectOk:
                    if (this._iVtpConnectionSelector != null)
                    {
                        this._iVtpConnectionSelector.IConnectionSelectorResult(this, this._ClientReference, eResult.SSL);
                    }
                    break;
            }
        }

        void Private.IDataConnectionAvailable.IDataConnectionAvailable_Timeout()
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            this.RunStateMachine(EState.esDataConnectionFailed);
        }

        void Private.IDataConnectionAvailable.IDataConnectionAvailable_Ok()
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            this.RunStateMachine(EState.esDataConnectionOk);
        }

        /// <summary>
        /// Writes the shared static flag, which changes the esDataConnectionOk step of this
        /// selector and of later ones.
        /// </summary>
        void Private.ITestRtp.ITestRtp_ForceVTP(bool forceVTP)
        {
            VtpTestParameters.forceVtp = forceVTP;
        }

        void Private.ITestRtp.ITestRtp_Failed()
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            this.RunStateMachine(EState.esTestRtpFailed);
        }

        void Private.ITestRtp.ITestRtp_Ok()
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            this.RunStateMachine(EState.esTestRtpOk);
        }

        void Ng.Connections.Ssl.IClient.Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out Ng.Connections.IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            interfaceConnection = null!;
            // Only reachability is tested: no connection interface is handed out, and the client
            // is cancelled before SSL is reported.
            cynotor.ng.connections.ssl.client.Cancel(ref this._SystemReferenceSsl);
            this.RunStateMachine(EState.esTcpSslConnectOk);
        }

        void Ng.Connections.Ssl.IClient.Failed(object systemReferenceClient, object clientReferenceClient, string description)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            // The reference to the failed client is discarded. A failed SSL connect after a
            // passing RTP test still leads to a VTP result.
            this._SystemReferenceSsl = null;
            this.RunStateMachine(EState.esTcpSslConnectFailed);
        }
    }
}
