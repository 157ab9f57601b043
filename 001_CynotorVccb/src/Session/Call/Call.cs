/*
 * GeoCall runs one geo call request through a small state machine of Null, RequestingGeoCall and
 * Ended. Start, when the account is recorded as signed in, sends a GEO_REQUEST on the connection
 * and moves to RequestingGeoCall. A GEO_RESPONSE, a connection loss or the account returning to
 * Null then moves the call to Ended, with ResponseError giving the outcome. The handlers for
 * account and connection events are attached at Start and detached on a failed Start or before
 * each move to Ended, and on reaching Ended the call is passed to storage. The state classes are
 * shared singletons, so all per-call data lives on the GeoCall itself.
 */
using System;

using Messages;

using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Vccb.Session;
using Cynotor.Vccb.Session.Account;

namespace Cynotor.Vccb.Session.Call
{
    /// <summary>
    /// Base event data that carries the Voip session an event refers to; the constructor is
    /// internal, so only this assembly creates instances.
    /// </summary>
    public class VoipCallEventArgs : EventArgs
    {
        public Voip Session { get; private set; }

        internal VoipCallEventArgs(Voip Session)
        {
            this.Session = Session;
        }
    }

    /// <summary>
    /// Adds the old and new Voip states to the session reference for a state-change notification.
    /// </summary>
    public class VoipCallStateChangedEventArgs : VoipCallEventArgs
    {
        public Voip.StateEnum OldState { get; private set; }
        public Voip.StateEnum NewState { get; private set; }

        internal VoipCallStateChangedEventArgs(Voip Session, Voip.StateEnum OldState, Voip.StateEnum NewState)
            : base(Session)
        {
            this.OldState = OldState;
            this.NewState = NewState;
        }
    }

    /// <summary>
    /// Carries the charging terms of a Voip call: a one-off setup charge and a tariff, both as
    /// decimal amounts in the given currency symbol.
    /// </summary>
    public class VoipCallChargeInfoEventArgs : VoipCallEventArgs
    {
        public string CurrencySymbol { get; private set; }
        public decimal SetupCharge { get; private set; }
        public decimal Tariff { get; private set; }

        internal VoipCallChargeInfoEventArgs(Voip Session, string CurrencySymbol, decimal SetupCharge, decimal Tariff)
            : base(Session)
        {
            this.CurrencySymbol = CurrencySymbol;
            this.SetupCharge = SetupCharge;
            this.Tariff = Tariff;
        }
    }

    public class GeoCall
    {
        /// <summary>
        /// Holds the last account state reported by _Account_StateChanged. That handler is attached
        /// only at the start of Start, so the SignedIn check sees only what it has already
        /// recorded.
        /// </summary>
        private CAccount.StateChangedEventArgs.StateEnum AccountState;
        private Connection _Connection;
        private CAccount _Account;
        /// <summary>
        /// Every GeoCall begins in the shared StateNull singleton; state objects hold no data and
        /// take the call as their context argument.
        /// </summary>
        private State _State = StateNull.Instance;
        /// <summary>
        /// Set only by the Start overload that takes a client reference; otherwise it stays null.
        /// </summary>
        private Object _ClientReference;
        /// <summary>
        /// Null until Start succeeds; the CallStart getter reads .Value and throws
        /// InvalidOperationException while it is null.
        /// </summary>
        private DateTime? _CallStart;

        public GeoCall(Connection connection, CAccount account)
        {
            _Connection = connection;
            _Account = account;
        }
        public string Number { get; private set; }
        public StateEnum CurrentState { get; private set; }
        public event EventHandler StateChanged;
        public ResponseErrorEnum ResponseError { get; private set; }
        public string DisplayName { get; private set; }
        public DateTime CallStart { get { return _CallStart.Value; } }
        public uint CallId { get; set; }
        public object ClientReference { get { return _ClientReference; } }

        /// <summary>
        /// Delegates to the current state. Only StateNull implements Start, so calling it on a call
        /// that has left Null throws NotImplementedException, which makes a GeoCall single-use.
        /// </summary>
        public bool Start(String ANr, String BNr, String DisplayName, int IsoCountry)
        {
            return _State.Start(this, ANr, BNr, DisplayName, IsoCountry, null);
        }

        public bool Start(String ANr, String BNr, String DisplayName, int IsoCountry, Object ClientReference)
        {
            return _State.Start(this, ANr, BNr, DisplayName, IsoCountry, ClientReference);
        }

        #region Errorcodes
        /// <summary>
        /// Call outcome. NoError is set on an allowed request, ConnectionLost on a disconnect or
        /// sign-out, and the rest come from mapping the server's response error.
        /// </summary>
        public enum ResponseErrorEnum
        {
            NoError,
            Unknown,
            SystemError,
            ConnectionLost,
            LowBalance,
            NotFree,
            Blocked,
            InvalidNumber,
            ConditionRed,
            MaxFreeCallsReached,
            DestinationNotSupported,
            LoginFailed,
            MaxTariffReached,
            QueryServerTimeout,
            GeoCallServerNotAvailable,
            NoGeoNumberForThisArea,
            GeoCallServerRespTimeout,
            GeoNumberNotRecognized,
            ServiceNotAllowedForThisLabel
        };
        #endregion

        #region State
        /// <summary>
        /// All transitions go through this setter. It refreshes CurrentState, raises StateChanged,
        /// and hands the call to storage once it is Ended.
        /// </summary>
        private State state
        {
            get
            {
                return _State;
            }
            set
            {
                cynotor.ng.logtrace.TraceFunctionParameter(0, "Old state", _State);
                cynotor.ng.logtrace.TraceFunctionParameter(0, "New state", value);
                // Setting the same state twice is treated as a logic error and throws rather than
                // raising a duplicate StateChanged.
                if (_State != value)
                {
                    _State = value;
                    CurrentState = Convert(value);
                    if (StateChanged != null)
                        StateChanged(this, new EventArgs());
                    // Storage happens after StateChanged subscribers have run, so they see the
                    // call before it is stored.
                    if (value == StateEnded.Instance)
                        vccb._iStorage.Store(this);
                }
                else
                {
                    throw new Exception("Huh, a statechange without a change...");
                }
            }
        }

        public enum StateEnum
        {
            Null,
            RequestingGeoCall,
            Ended
        }

        /// <summary>
        /// Each virtual event method throws NotImplementedException by default. A state overrides
        /// only the events it accepts, and any other event reaching it throws.
        /// </summary>
        abstract private class State
        {
            internal virtual bool Start(GeoCall context, String ANr, String BNr, String DisplayName, int IsoCountry, Object ClientReference)
            {
                throw new NotImplementedException();
            }
            internal virtual bool Start(GeoCall context, String ANr, String BNr, String DisplayName, int IsoCountry)
            {
                throw new NotImplementedException();
            }
            internal virtual void GeoCallAllowed(GeoCall context, String localaccessnr)
            {
                throw new NotImplementedException();
            }
            internal virtual void GeoCallDenied(GeoCall context, ResponseErrorEnum error)
            {
                throw new NotImplementedException();
            }
            internal virtual void Disconnected(GeoCall context)
            {
                throw new NotImplementedException();
            }
            internal virtual void SignedOut(GeoCall context)
            {
                throw new NotImplementedException();
            }
        }

        private class StateNull : State
        {
            static private StateNull _instance = new StateNull();
            static internal StateNull Instance { get { return _instance; } }

            /// <summary>
            /// Handlers are attached before the account check so that replies and disconnects are
            /// not missed. If the account is not signed in, they are removed again and the state
            /// stays Null, so Start can be retried and returns false.
            /// </summary>
            internal override bool Start(GeoCall context, string ANr, string BNr, string DisplayName, int IsoCountry)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    context.AddEventHandlers();
                    if (context.AccountState == CAccount.StateChangedEventArgs.StateEnum.SignedIn)
                    {
                        context.Number = BNr;
                        context.DisplayName = DisplayName;
                        // The request goes out before the switch to RequestingGeoCall. A response
                        // handled before that switch would reach StateNull, which does not handle
                        // GeoCallAllowed or GeoCallDenied.
                        context.SendGeoCallRequestMessage(ANr, BNr, IsoCountry);
                        context.state = StateRequestingGeoCall.Instance;
                        // The start time is stored after the state change, so StateChanged
                        // subscribers reading CallStart on this transition find no value yet.
                        context._CallStart = DateTime.Now;
                        return true;
                    }
                    context.RemoveEventHandlers();
                    return false;
                }
            }

            /// <summary>
            /// Same steps as the five-argument overload, with the added step of keeping
            /// ClientReference for callers to read back.
            /// </summary>
            internal override bool Start(GeoCall context, string ANr, string BNr, string DisplayName, int IsoCountry, Object ClientReference)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    context.AddEventHandlers();
                    if (context.AccountState == CAccount.StateChangedEventArgs.StateEnum.SignedIn)
                    {
                        context.Number = BNr;
                        context.DisplayName = DisplayName;
                        context._ClientReference = ClientReference;
                        context.SendGeoCallRequestMessage(ANr, BNr, IsoCountry);
                        context.state = StateRequestingGeoCall.Instance;
                        context._CallStart = DateTime.Now;
                        return true;
                    }
                    context.RemoveEventHandlers();
                    return false;
                }
            }

            /// <summary>
            /// A sign-out before any request is a no-op, so a pending account change does not throw
            /// while the call is idle.
            /// </summary>
            internal override void SignedOut(GeoCall context)
            {
            }
        }

        private class StateRequestingGeoCall : State
        {
            static private StateRequestingGeoCall _instance = new StateRequestingGeoCall();
            static internal StateRequestingGeoCall Instance { get { return _instance; } }
            /// <summary>
            /// The server granted the call: a phone call task is started to the returned local
            /// access number, labelled with DisplayName, and the call ends with NoError.
            /// </summary>
            internal override void GeoCallAllowed(GeoCall context, String localaccessnr)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    vccb._iMisc.StartPhoneCallTask(context.DisplayName, localaccessnr);
                    context.ResponseError = ResponseErrorEnum.NoError;
                    // Handlers are removed before entering Ended. StateEnded accepts no events, so
                    // a later message or disconnect would otherwise throw.
                    context.RemoveEventHandlers();
                    context.state = StateEnded.Instance;
                }
            }

            /// <summary>
            /// The error has already been mapped from the server's code by Convert, for example
            /// NO_SUFFICIENT_BALANCE arrives here as LowBalance.
            /// </summary>
            internal override void GeoCallDenied(GeoCall context, ResponseErrorEnum error)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    context.ResponseError = error;
                    context.RemoveEventHandlers();
                    context.state = StateEnded.Instance;
                }
            }

            internal override void Disconnected(GeoCall context)
            {
                context.ResponseError = ResponseErrorEnum.ConnectionLost;
                context.RemoveEventHandlers();
                context.state = StateEnded.Instance;
            }

            /// <summary>
            /// Losing the account sign-in while waiting is reported the same way as a lost
            /// connection.
            /// </summary>
            internal override void SignedOut(GeoCall context)
            {
                context.ResponseError = ResponseErrorEnum.ConnectionLost;
                context.RemoveEventHandlers();
                context.state = StateEnded.Instance;
            }
        }

        /// <summary>
        /// Terminal state with no overrides; every event or Start call here throws
        /// NotImplementedException.
        /// </summary>
        private class StateEnded : State
        {
            static private StateEnded _instance = new StateEnded();
            static internal StateEnded Instance { get { return _instance; } }
        }
        #endregion

        #region Eventhandlers
        /// <summary>
        /// Records every account state change for later Start checks, and forwards only the change
        /// to Null as a sign-out to the current state.
        /// </summary>
        void _Account_StateChanged(object sender, CAccount.StateChangedEventArgs e)
        {
            AccountState = e.NewState;
            if (e.NewState == CAccount.StateChangedEventArgs.StateEnum.Null)
                _State.SignedOut(this);
        }

        void _Connection_Disconnected(object sender, EventArgs e)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                _State.Disconnected(this);
            }
        }

        /// <summary>
        /// Only messages that carry a LocalAccessMessage with a GEO_RESPONSE type are acted on;
        /// anything else is ignored. A present response error means denial, and its absence means
        /// the geo number to use is read from the response info.
        /// </summary>
        void _Connection_Message(object sender, MessageEventArgs e)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (e.LocalAccessMessage != null)
                {
                    if (e.LocalAccessMessage.ieMessageType.Present)
                    {
                        if (e.LocalAccessMessage.ieMessageType.m_eMessageType.Value == GsmProxyMessage.MessageType.EMessageType.GEO_RESPONSE)
                        {
                            if (e.LocalAccessMessage.ieResponseError.Present)
                            {
                                state.GeoCallDenied(this, Convert(e.LocalAccessMessage.ieResponseError.m_eResponseError));
                            }
                            else
                            {
                                state.GeoCallAllowed(this, e.LocalAccessMessage.ieGeoResponseInfo.m_sGeoNumberToUse);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Maps the server's response error codes to ResponseErrorEnum. Seven channel, attach and
        /// service failures all map to SystemError, each other listed code has its own value, and
        /// unlisted codes map to Unknown. This mapping never yields NoError or ConnectionLost.
        /// </summary>
        private static ResponseErrorEnum Convert(GsmProxyMessage.ResponseError.EResponseError responseerror)
        {
            switch (responseerror)
            {
                case GsmProxyMessage.ResponseError.EResponseError.NO_GSM_FREE_CHANNEL:
                case GsmProxyMessage.ResponseError.EResponseError.IMSI_ATTACH_ERROR:
                case GsmProxyMessage.ResponseError.EResponseError.NO_SERVICE:
                case GsmProxyMessage.ResponseError.EResponseError.IMSI_DETACH:
                case GsmProxyMessage.ResponseError.EResponseError.SERVICE_FAILURE:
                case GsmProxyMessage.ResponseError.EResponseError.DATA_CALL_PB:
                case GsmProxyMessage.ResponseError.EResponseError.DATA_CALL_NO_HSD:
                    return ResponseErrorEnum.SystemError;

                case GsmProxyMessage.ResponseError.EResponseError.NO_SUFFICIENT_BALANCE:
                    return ResponseErrorEnum.LowBalance;

                case GsmProxyMessage.ResponseError.EResponseError.NO_FREECALL_MINUTE_AVAIALABLE:
                    return ResponseErrorEnum.NotFree;

                case GsmProxyMessage.ResponseError.EResponseError.CALLER_ID_RESTRICTED:
                    return ResponseErrorEnum.Blocked;

                case GsmProxyMessage.ResponseError.EResponseError.INVALID_TARGET_NUMBER_FORMAT:
                    return ResponseErrorEnum.InvalidNumber;

                case GsmProxyMessage.ResponseError.EResponseError.CONDITION_RED:
                    return ResponseErrorEnum.ConditionRed;

                case GsmProxyMessage.ResponseError.EResponseError.MAX_NUMBER_FREECALLS_REACHED:
                    return ResponseErrorEnum.MaxFreeCallsReached;

                case GsmProxyMessage.ResponseError.EResponseError.COUNTRY_CODE_NOT_SUPPORTED:
                    return ResponseErrorEnum.DestinationNotSupported;

                case GsmProxyMessage.ResponseError.EResponseError.LOGIN_FAIL:
                    return ResponseErrorEnum.LoginFailed;

                case GsmProxyMessage.ResponseError.EResponseError.MAX_TARIFF_MINUTE_REACHED:
                    return ResponseErrorEnum.MaxTariffReached;

                case GsmProxyMessage.ResponseError.EResponseError.QUERY_TIMEOUT:
                    return ResponseErrorEnum.QueryServerTimeout;

                case GsmProxyMessage.ResponseError.EResponseError.SERVER_NO_RESPONSE:
                    return ResponseErrorEnum.GeoCallServerNotAvailable;

                case GsmProxyMessage.ResponseError.EResponseError.NO_GNUMBER_FOR_DEST_AREA:
                    return ResponseErrorEnum.NoGeoNumberForThisArea;

                case GsmProxyMessage.ResponseError.EResponseError.TIMEOUT:
                    return ResponseErrorEnum.GeoCallServerRespTimeout;

                case GsmProxyMessage.ResponseError.EResponseError.INVALID_GNUMBER_FORMAT:
                    return ResponseErrorEnum.GeoNumberNotRecognized;

                case GsmProxyMessage.ResponseError.EResponseError.PBX_OR_OFFICE_SERVICE_IS_NOT_ALLOWED_FOR_THIS_LABLE:
                    return ResponseErrorEnum.ServiceNotAllowedForThisLabel;

                default:
                    return ResponseErrorEnum.Unknown;
            }
        }

        /// <summary>
        /// Called only from Start. A failed Start removes the handlers again and a successful one
        /// removes them before Ended, so the subscriptions stay balanced.
        /// </summary>
        private void AddEventHandlers()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                _Account.StateChanged += new CAccount.StateChangedEventHandler(_Account_StateChanged);
                _Connection.MessageEvent += new MessageEventHandler(_Connection_Message);
                _Connection.DisconnectedEvent += new EventHandler(_Connection_Disconnected);
            }
        }

        /// <summary>
        /// Removal with new delegate instances works because delegates compare equal when they have
        /// the same target and method.
        /// </summary>
        private void RemoveEventHandlers()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                _Account.StateChanged -= new CAccount.StateChangedEventHandler(_Account_StateChanged);
                _Connection.MessageEvent -= new MessageEventHandler(_Connection_Message);
                _Connection.DisconnectedEvent -= new EventHandler(_Connection_Disconnected);
            }
        }

        /// <summary>
        /// Translates the private state singleton into the public StateEnum by reference
        /// comparison; any other State object throws.
        /// </summary>
        private static StateEnum Convert(State state)
        {
            if (state == StateNull.Instance)
                return StateEnum.Null;
            if (state == StateRequestingGeoCall.Instance)
                return StateEnum.RequestingGeoCall;
            if (state == StateEnded.Instance)
                return StateEnum.Ended;
        
            throw new Exception(String.Format("No conversion from state {0} to StateEnum", state));
        }

        /// <summary>
        /// Builds the request in the shared GsmProxyMessage.Instance. Clear resets fields left over
        /// from earlier use before the message type, numbers and ISO country are set, and then the
        /// message is sent on this call's connection.
        /// </summary>
        private void SendGeoCallRequestMessage(String anr, String bnr, int isocountry)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                GsmProxyMessage.Instance.Clear();
                GsmProxyMessage.Instance.ieMessageType.Present = true;
                GsmProxyMessage.Instance.ieMessageType.m_eMessageType.Value = GsmProxyMessage.MessageType.EMessageType.GEO_REQUEST;

                // set the geo request info
                GsmProxyMessage.Instance.ieGeoRequestInfo.Present = true;
                GsmProxyMessage.Instance.ieGeoRequestInfo.m_sOriginationNumber = anr;
                GsmProxyMessage.Instance.ieGeoRequestInfo.m_sTargetDestinationNumber = bnr;
                GsmProxyMessage.Instance.ieGeoRequestInfo.m_iImsiCountryCode = 0;

                // set iso country
                GsmProxyMessage.Instance.ieGeoRequestIsoCountryInfo.Present = true;
                GsmProxyMessage.Instance.ieGeoRequestIsoCountryInfo.m_iIsoCountryCode = isocountry;

                _Connection.Send(GsmProxyMessage.Instance);
            }
        }
    }
}
