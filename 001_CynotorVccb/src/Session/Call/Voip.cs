/*
 * Runs one VoIP call as a state machine. Public calls (Start, End, Dtmf, device changes),
 * signaling messages from the shared connection, and media callbacks from both the media
 * connection and the audio layer all go to the current State object, which acts and picks the next
 * state. A start sends one combined request with the supported codecs and, on SSL connections, a
 * fresh random master key and salt. Replies bring ringing, connect, the chosen codec, media
 * endpoints, charges and end causes. The states run Null, Dialing, RemoteRinging, Connected, then
 * WaitForCallSummary after a local hangup, or straight to Ended; each move into Ended stores the
 * call, unsubscribes from the connection and decrements the static started-call counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Messages;
using Cynotor.Ng.LogTrace;
using VoipCommonCodeBase.Extendable;
using NativeAudio;

namespace Cynotor.Vccb.Session.Call {
  public class Voip : IMediaOut {
    /// <summary>
    /// Reused by every read of ConnectDuration. It is cleared at the start of each read, so text
    /// from an earlier read never carries over.
    /// </summary>
    private readonly System.Text.StringBuilder _sbDuration = new ();
    /// <summary>
    /// Static, so shared by every Voip instance. It goes up when a start request has been sent and
    /// down on each move into Ended, so it counts calls that lie between those two points.
    /// </summary>
    public static int NumberOfStartedCalls;
    /// <summary>
    /// Scratch value for ConnectDuration, overwritten on each read.
    /// </summary>
    private TimeSpan _ts;

    /// <summary>
    /// Public mirror of the private state object, set only by the state setter through
    /// Convert(State). WaitForCallSummary and Ended both show here as Ended.
    /// </summary>
    public StateEnum CurrentState { get; private set; }
    /// <summary>
    /// Raised by StateNull.OnStart after the start request is sent. The sender is the StateNull
    /// singleton, not the call, so handlers must take the call from the event args.
    /// </summary>
    public static event EventHandler<VoipCallEventArgs> CallStarted;
    public event EventHandler<VoipCallStateChangedEventArgs> StateChanged;

    public string Number { get; private set; }
    public EndCauseEnum EndCause { get; private set; }
    
    /// <summary>
    /// Reads _CallStart.Value, so it throws InvalidOperationException if read before
    /// StateNull.OnStart has set the start time.
    /// </summary>
    public DateTime CallStart { get { return _CallStart.Value; } }
    /// <summary>
    /// Stays null until a connect notification arrives in Dialing or RemoteRinging.
    /// </summary>
    public DateTime? CallConnectTime { get { return _ConnectStart; } }
    /// <summary>
    /// Stays zero until an invoice notification is handled in Connected or WaitForCallSummary.
    /// </summary>
    public uint TotalDuration { get { return _TotalDuration; } }
    public long TotalCharge { get { return _TotalCharge; } }
    public object ClientReference { get { return _ClientReference; } }

    public uint CallId { get; set; }

    public string RenderDeviceId { get; set; }
    public string CaptureDeviceId { get; set; }

    /// <summary>
    /// A mutable struct held in a field, so the states write its members in place on this call.
    /// connection_Message checks IsValid so that codec selection is applied at most once per call.
    /// </summary>
    public TAudio AudioParameters;

    /// <summary>
    /// Filled from an alerting notification or UpdateCallInformation. While IsPresent is true, the
    /// reference is attached to the start, end and DTMF messages this call sends.
    /// </summary>
    public TCallId CallInformation;

    public struct TAudio {
      public bool IsValid;
      public Ng.Codecs.ECodec Codec;
      public byte PayloadType;
      public uint FrameSize;
      public uint SampleRate;
      public int DataRate;
      public int? FixedPayloadSize;
      /// <summary>
      /// Defaults to 1 when the bearer message carries no SSRC element (see connection_Message).
      /// </summary>
      public UInt32 Ssrc;
    }

    public struct TCallId {
      public bool IsPresent { get; set; }
      public bool Initiator { get; set; }
      public uint Reference { get; set; }
    }

    /// <summary>
    /// Elapsed time since connect, as minutes and seconds below one hour and with hours from one
    /// hour on. For example, 5 min 30 s gives "05:30" and 1 h 2 min 3 s gives "01:02:03". Before
    /// connect it gives "00:00".
    /// </summary>
    public string ConnectDuration {
      get {
        _sbDuration.Clear();
        if (_ConnectStart.HasValue) {
          _ts = DateTime.Now - _ConnectStart.Value;
          if (_ts.TotalHours < 1.0) {
            _sbDuration.Append(_ts.ToString(@"mm\:ss"));
          } else {
            _sbDuration.Append(_ts.ToString(@"hh\:mm\:ss"));
          }
        } else {
          _sbDuration.Append("00:00");
        }

        return _sbDuration.ToString();
      }
    }

    public enum StateEnum {
      Null,
      Dialing,
      Ringing,
      Connected,
      Ended
    }

    public enum EndLocationEnum {
      Local,
      Remote
    }

    /// <summary>
    /// Set by a local End, by converting a remote end cause, from a device stop reason in
    /// IMediaOut.Stopped, to ConnectionLost on disconnect, or to FeatureNotSupported when the
    /// account refuses calls at start.
    /// </summary>
    public enum EndCauseEnum {
      Unknown,
      NormalLocal,
      NormalRemote,
      Busy,
      NoAnswer,
      ConnectionLost,
      BalanceTooLow,
      InvalidNumber,
      NoAccessToCaptureDevice,
      NoCaptureDeviceAvailable,
      NoRenderDeviceAvailable,
      FeatureNotSupported
    }

    private object _ClientReference;

    /// <summary>
    /// Assigned only in the constructor. Its Disconnected and MediaDataReceived events are routed
    /// to the current state.
    /// </summary>
    private MediaConnection _MediaConnection;

    private DateTime? _CallStart;
    private DateTime? _ConnectStart;

    /// <summary>
    /// Every call starts in StateNull. The state objects are static singletons shared by all calls,
    /// so they hold no per-call data; they work on the Voip passed to them as context.
    /// </summary>
    private State _State = StateNull.Instance;

    private long _TotalCharge;
    private uint _TotalDuration;

    private byte[] _MediaBuffer = new byte[160];
    /// <summary>
    /// Scaled decimal values from the last UpdateNotification. They stay null until the first one
    /// arrives, and CCChargeInfo replays charges only when both are set.
    /// </summary>
    private decimal? _SetupCharge;
    private decimal? _Tariff;
    private bool _MediaStarted;
    /// <summary>
    /// Defaults used when no currency details arrive; a rate of 1.0 leaves charges unchanged.
    /// </summary>
    private string _CurrencySymbol = "€";
    private decimal _CurrencyConversionRate = 1.0m;

    /// <summary>
    /// Null until the first UpdateNotification, then replaced on each one with values already
    /// multiplied by the conversion rate.
    /// </summary>
    public CChargeInfo ChargeInfo { get; private set; }

    public class CChargeInfo {
      public string CurrencySymbol;
      public decimal SetupCharge;
      public decimal Tariff;
    }

    /// <summary>
    /// Set by SendCallStartMessage. Codec matching in connection_Message filters this list, so it
    /// is only filled once a start request has been built.
    /// </summary>
    private IEnumerable<TCodec> _SupportedCodecs;

    /// <summary>
    /// Subscribes to the media connection at construction. Media events can reach the state machine
    /// even while the state is Null; there the base State ignores received media data, while a
    /// disconnect would throw.
    /// </summary>
    public Voip()
    {
      using (CLogTrace.FunctionEntry()) {
        _MediaConnection = new MediaConnection();
        _MediaConnection.Disconnected += _MediaConnection_Disconnected;
        _MediaConnection.MediaDataReceived += _MediaConnection_MediaDataReceived;        
      }
    }

    /// <summary>
    /// Marks the call reference as known. Later start, end and DTMF messages then carry the
    /// initiator flag and reference value.
    /// </summary>
    public void UpdateCallInformation(bool initiator, uint reference)
    {
      CallInformation.IsPresent = true;
      CallInformation.Initiator = initiator;
      CallInformation.Reference = reference;
    }

    /// <summary>
    /// Incoming RTP or RTCP data is passed to the state. Only Dialing, RemoteRinging and Connected
    /// hand it to the audio extension, and the rest drop it.
    /// </summary>
    private void _MediaConnection_MediaDataReceived(object sender, MediaConnection.MediaDataReceivedEventArgs e)
    {
      state.OnMediaDataReceived(this, e.ConnectionIdx, e.AudioData, e.Payload, e.PayloadLength);
    }

    /// <summary>
    /// A media disconnect is handled exactly like a loss of the signaling connection.
    /// </summary>
    private void _MediaConnection_Disconnected(object sender, System.EventArgs e)
    {
      state.OnDisconnected(this);
    }

    /// <summary>
    /// Stores the device ids and delegates with no client reference. StateNull.OnStart also writes
    /// the same ids, so both paths end with the same values.
    /// </summary>
    public bool Start(string number, string renderDeviceId = null, string captureDeviceId = null) {
      using (CLogTrace.FunctionEntry()) {
        RenderDeviceId = renderDeviceId;
        CaptureDeviceId = captureDeviceId;
        return Start(number, null, renderDeviceId, captureDeviceId);
      }
    }

    /// <summary>
    /// Returns the state's answer. Only StateNull overrides OnStart, so a second Start on a call
    /// that has left Null throws NotImplementedException with the state name. It returns false,
    /// with EndCause FeatureNotSupported, when the account does not support VoIP calls.
    /// </summary>
    public bool Start(string Number, object ClientReference, string renderDeviceId = null,
      string captureDeviceId = null) {
      using (CLogTrace.FunctionEntry()) {
        return state.OnStart(this, Number, ClientReference, renderDeviceId, captureDeviceId);
      }
    }

    /// <summary>
    /// A local end. In Dialing, RemoteRinging and Connected it sends an end notification; in Null,
    /// WaitForCallSummary and Ended it does nothing.
    /// </summary>
    public void End(EndCauseEnum endCause = EndCauseEnum.NormalLocal) {
      using (CLogTrace.FunctionEntry()) {
        CLogTrace.TraceFunctionParameter("endCause", endCause);
        state.OnEnd(this, EndLocationEnum.Local, endCause);
      }
    }

    /// <summary>
    /// DTMF is sent only in Connected. Dialing, RemoteRinging and WaitForCallSummary log and drop
    /// it, and Null and Ended throw through the base State.
    /// </summary>
    public void Dtmf(string Dtmf, bool PlayOnASide) {
      using (CLogTrace.FunctionEntry()) {
        state.OnDtmf(this, Dtmf, PlayOnASide);
      }
    }


    /// <summary>
    /// The null capture id means "keep the current capture device" in ChangeAudioDevices.
    /// </summary>
    public void ChangeRenderDevice(string deviceId)
    {
      using (CLogTrace.FunctionEntry()) {
        state.OnChangeDevice(this, _MediaConnection, deviceId, null);
      }
    }



    /// <summary>
    /// The null render id means "keep the current render device" in ChangeAudioDevices.
    /// </summary>
    public void ChangeCaptureDevice(string deviceId)
    {
      using (CLogTrace.FunctionEntry()) {
        state.OnChangeDevice(this, _MediaConnection, null, deviceId);
      }
    }

    private event EventHandler<VoipCallChargeInfoEventArgs> _CCChargeInfo;

    /// <summary>
    /// A handler added after charges are known is invoked at once with the last setup charge and
    /// tariff, both multiplied by the conversion rate, so late subscribers do not wait for the next
    /// update.
    /// </summary>
    public event EventHandler<VoipCallChargeInfoEventArgs> CCChargeInfo {
      add {
        _CCChargeInfo += value;
        if (_SetupCharge.HasValue && _Tariff.HasValue) {
          value.Invoke(this,
            new VoipCallChargeInfoEventArgs(this, vccb.account.CurrencySymbol, _SetupCharge.Value * _CurrencyConversionRate, _Tariff.Value * _CurrencyConversionRate));
        }
      }
      remove {
        _CCChargeInfo -= value;
      }
    }

    /// <summary>
    /// Every transition goes through this setter. It raises StateChanged with old and new StateEnum
    /// values and stores the call when the new state is StateEnded. Assigning the current state
    /// again throws, so each state handler must only assign a different state.
    /// </summary>
    private State state {
      get { return _State; }
      set {
        using (CLogTrace.FunctionEntry()) {
          CLogTrace.TraceFunctionParameter("Old state", _State);
          CLogTrace.TraceFunctionParameter("New state", value);
          if (_State != value) {
            StateEnum oldstate = Convert(_State);
            _State = value;
            CurrentState = Convert(value);
            if (StateChanged != null) {
              StateChanged(this, new VoipCallStateChangedEventArgs(this, oldstate, CurrentState));
            }

            if (value == StateEnded.Instance) {
              vccb._iStorage.Store(this);
            }
          } else {
            throw new Exception("Huh, a statechange without a change...");
          }
        }
      }
    }

    /// <summary>
    /// Handles one incoming message that may carry three optional parts: signaling (charges,
    /// invoices), simple call control (ringing, connect, end) and bearer (codec, media endpoints).
    /// They are processed in that order. Unknown message types throw.
    /// </summary>
    private void connection_Message(object sender, MessageEventArgs e) {
      using (CLogTrace.FunctionEntry()) {
        if (e.AdditionalCynotorVoipSignalingMessage != null) {
          if (e.AdditionalCynotorVoipSignalingMessage.ieMessageType.Present) {
            switch (e.AdditionalCynotorVoipSignalingMessage.ieMessageType.m_eMessageType.Value) {
              case Messages.AdditionalCynotorVoipSignalingMessage.MessageType.EMessageType.InvoiceNotification:
                // Invoice data for the finished call. States other than Connected and
                // WaitForCallSummary do not override OnCallSummary, so it throws there.
                state.OnCallSummary(this,
                  (UInt32)e.AdditionalCynotorVoipSignalingMessage.ieTotalChargeForCall.m_uiCallDuration,
                  (Int64)e.AdditionalCynotorVoipSignalingMessage.ieTotalChargeForCall.m_i64Charge);
                break;
              case Messages.AdditionalCynotorVoipSignalingMessage.MessageType.EMessageType.UpdateNotification:
                // The raw values are divided by 1,000,000. For example, a raw setup charge of
                // 150000 becomes 0.15.
                _SetupCharge = ((decimal)e.AdditionalCynotorVoipSignalingMessage.ieChargeInfo.m_i64SetupCharge.Value) / 1000000;
                _Tariff = (decimal)e.AdditionalCynotorVoipSignalingMessage.ieChargeInfo.m_i64Tariff.Value / 1000000;
                // Without currency details, the previous symbol and conversion rate stay in force.
                if (e.AdditionalCynotorVoipSignalingMessage.ieCurrencyDetails.Present) {
                  _CurrencySymbol = e.AdditionalCynotorVoipSignalingMessage.ieCurrencyDetails.m_sCurrency.Value;
                  // The raw rate is divided by 100,000. For example, 120000 becomes 1.2, so the
                  // setup charge of 0.15 is reported as 0.18.
                  _CurrencyConversionRate = (decimal)e.AdditionalCynotorVoipSignalingMessage.ieCurrencyDetails.m_i64CurrencyConversion.Value / 100000;
                  // Three-letter currency codes are replaced by their symbols; any other code is
                  // left as received.
                  _CurrencySymbol = _CurrencySymbol.Replace("EUR", "€");
                  _CurrencySymbol = _CurrencySymbol.Replace("USD", "$");
                  _CurrencySymbol = _CurrencySymbol.Replace("GBP", "£");
                }
      
                // Keeps the latest charges for readers of ChargeInfo, then notifies current
                // CCChargeInfo subscribers with the same values.
                ChargeInfo = new CChargeInfo {
                  CurrencySymbol = vccb.account.CurrencySymbol,
                  SetupCharge = _SetupCharge.Value * _CurrencyConversionRate,
                  Tariff = _Tariff.Value * _CurrencyConversionRate
                };

                _CCChargeInfo?.Invoke(this,
                  new VoipCallChargeInfoEventArgs(this, vccb.account.CurrencySymbol, _SetupCharge.Value * _CurrencyConversionRate, _Tariff.Value * _CurrencyConversionRate));
                break;
              default:
                throw new Exception("Unexpected message received");
            }
          }
        }

        if (e.SimpleCallControlMessage != null) {
          if (e.SimpleCallControlMessage.ieMessageType.Present) {
            switch (e.SimpleCallControlMessage.ieMessageType.m_eMessageType.Value) {
              case Messages.SimpleCallControlMessage.MessageType.EMessageType.EndNotification:
                // For an SCCPError end cause, the more specific end cause from the signaling part
                // is used if it is present; otherwise the cause becomes Unknown.
                if (e.SimpleCallControlMessage.ieEndCause.m_eEndCause.Value ==
                    Messages.SimpleCallControlMessage.EndCause.EEndCause.SCCPError) {
                  if (e.AdditionalCynotorVoipSignalingMessage != null) {
                    if (e.AdditionalCynotorVoipSignalingMessage.ieEndCause.Present) {
                      state.OnEnd(this, EndLocationEnum.Remote,
                        Convert(e.AdditionalCynotorVoipSignalingMessage.ieEndCause.m_eValue));
                      break;
                    }

                    state.OnEnd(this, EndLocationEnum.Remote, EndCauseEnum.Unknown);
                    break;
                  }

                  state.OnEnd(this, EndLocationEnum.Remote, EndCauseEnum.Unknown);
                  break;
                }

                // Every other end cause is mapped through Convert; causes it does not list become
                // Unknown.
                state.OnEnd(this, EndLocationEnum.Remote,
                  Convert(e.SimpleCallControlMessage.ieEndCause.m_eEndCause.Value));
                break;
              case Messages.SimpleCallControlMessage.MessageType.EMessageType.AlertingNotification:
                // A reference sent with the alerting notification is stored before the state
                // changes, so messages sent later in the call carry it.
                if (e.AdditionalCynotorVoipSignalingMessage != null) {
                  if (e.AdditionalCynotorVoipSignalingMessage.ieReference.Present) {
                    var initiator = e.AdditionalCynotorVoipSignalingMessage.ieReference.m_bReferenceOwner.Value;
                    var reference = e.AdditionalCynotorVoipSignalingMessage.ieReference.m_uiReference.Value;
                    UpdateCallInformation(initiator, reference);
                    state.OnRemoteRinging(this);
                    break;
                  }
                  
                  state.OnRemoteRinging(this);
                  break;
                }

                state.OnRemoteRinging(this);
                break;
              case Messages.SimpleCallControlMessage.MessageType.EMessageType.ConnectNotification:
                // Connect is handled by Dialing and RemoteRinging; Connected and later states do
                // not override it and throw.
                state.OnRemoteConnected(this);
                break;
              default:
                throw new Exception($"Unknown messagetype {e.SimpleCallControlMessage.ieMessageType.m_eMessageType.Value} received in simplecallcontrolmessage");
            }
          } else {
            throw new Exception("No messagetype received in simplecallcontrolmessage");
          }
        }

        if (e.AdditionalCallControlVoipBearerMessage != null) {
          // The codec is chosen only once per call; later bearer messages skip straight to the
          // media address.
          if (AudioParameters.IsValid == false) {
            UInt32 ssrc = 1;
            if (e.AdditionalCallControlVoipBearerMessage.ieRtpSsrc.Present) {
              ssrc = e.AdditionalCallControlVoipBearerMessage.ieRtpSsrc.m_uiSsrc.Value;
            }
            // Each offered payload entry is tried in order. The first one that matches a supported
            // codec is applied and ends the loop.
            if (e.AdditionalCallControlVoipBearerMessage.iePayLoadInfo.Count > 0) {
              for (var j = 0; j < e.AdditionalCallControlVoipBearerMessage.iePayLoadInfo.Count; j++) {
                try {
                  // Candidates are narrowed step by step: by codec, then payload type, frame size,
                  // sample rate and data rate, and each further step runs only while more than one
                  // remains. For example, with supported codecs X/PT 8 and X/PT 0 and an offer of
                  // X/PT 0, the codec step leaves two and the payload-type step leaves X/PT 0.
                  var codecs =
                    _SupportedCodecs.Where(c => c.Codec == (Ng.Codecs.ECodec)e.AdditionalCallControlVoipBearerMessage.iePayLoadInfo[j].m_eCodec);
                  if (codecs.Count() > 1) {
                    codecs = codecs.Where(c =>
                      c.PayloadType == e.AdditionalCallControlVoipBearerMessage.iePayLoadInfo[j].m_btPayloadType.Value);
                    if (codecs.Count() > 1) {
                      codecs = codecs.Where(c =>
                        c.FrameSize == e.AdditionalCallControlVoipBearerMessage.iePayLoadInfo[j].m_uiFrameSize.Value);
                      if (codecs.Count() > 1) {
                        codecs = codecs.Where(c =>
                          c.SampleRate == e.AdditionalCallControlVoipBearerMessage.iePayLoadInfo[j].m_uiSampleRate.Value);
                        if (codecs.Count() > 1) {
                          codecs = codecs.Where(c =>
                            (long)c.DataRate == e.AdditionalCallControlVoipBearerMessage.iePayLoadInfo[j].m_iDataRate.Value);
                        }
                      }
                    }
                  }

                  // First throws InvalidOperationException when no candidate is left. The catch
                  // below logs it and moves on to the next offered entry.
                  var codec = codecs.First();

                  state.OnMediaCodecInfo(this, codec.Codec, codec.PayloadType, codec.FrameSize, (int)codec.DataRate, codec.SampleRate, ssrc, codec.FixedPayloadSize);
                  break;
                } catch (InvalidOperationException) {
                  cynotor.ng.logtrace.Trace("Trying to start a call without codecs");
                  continue;
                }
              }
            }
          }

          if (e.AdditionalCallControlVoipBearerMessage.ieMediaAddress.Present) {
            // Stays null when no encryption element is present. Null encryption is passed on, so
            // states keep any earlier encryption setting.
            EncryptionInfo encryption = null;
            if (e.AdditionalCallControlVoipBearerMessage.ieEncryptionV2.Present) {
              encryption = new EncryptionInfo {
                Authentication = e.AdditionalCallControlVoipBearerMessage.ieEncryptionV2.m_eAuthentication.Value,
                Cipher = e.AdditionalCallControlVoipBearerMessage.ieEncryptionV2.m_eCipher.Value,
                MasterKey = e.AdditionalCallControlVoipBearerMessage.ieEncryptionV2.m_btMasterKey,
                MasterSalt = e.AdditionalCallControlVoipBearerMessage.ieEncryptionV2.m_btMasterSalt
              };
            }

            var mediaEndPoints = new List<MediaConnection.MediaEndPoint>();
            if (e.AdditionalCallControlVoipBearerMessage.ieMediaAddress.Present) {
              // With a list of endpoints, RTCP endpoints are paired with them by index. A media
              // endpoint with no RTCP entry at its index keeps a null RTCP address and port 0.
              if (e.AdditionalCallControlVoipBearerMessage.ieMediaAddress.m_acMediaEndPoints.Count > 0) {
                for (var i = 0; i < e.AdditionalCallControlVoipBearerMessage.ieMediaAddress.m_acMediaEndPoints.Count;
                     i++) {
                  var mediaEndPoint = e.AdditionalCallControlVoipBearerMessage.ieMediaAddress.m_acMediaEndPoints[i];
                  var ep = new MediaConnection.MediaEndPoint {
                    RtpIP = mediaEndPoint.m_cIPAddress.Value.ToString(),
                    RtpPort = (int)mediaEndPoint.m_uiPort.Value,
                    RtcpIP = null,
                    RtcpPort = 0
                  };
                  if ((e.AdditionalCallControlVoipBearerMessage.ieRtcp.Present) && (e.AdditionalCallControlVoipBearerMessage.ieRtcp.m_acRtcpEndPoints.Count > i)) {
                    var rtcpEndPoint = e.AdditionalCallControlVoipBearerMessage.ieRtcp.m_acRtcpEndPoints[i];
                    ep.RtcpIP = rtcpEndPoint.m_cIpAddress.Value.ToString();
                    ep.RtcpPort = (int)rtcpEndPoint.m_uiPort.Value;
                  }
                  mediaEndPoints.Add(ep);
                }
              } else {
                // With no endpoint list, the single address and port of the media address element
                // are used, with the single RTCP endpoint if it is present.
                var ep = new MediaConnection.MediaEndPoint {
                  RtpIP = e.AdditionalCallControlVoipBearerMessage.ieMediaAddress.m_cIPAddress.Value.ToString(),
                  RtpPort = (int)e.AdditionalCallControlVoipBearerMessage.ieMediaAddress.m_uiPort.Value,
                  RtcpIP = null,
                  RtcpPort = 0
                };
                if ((e.AdditionalCallControlVoipBearerMessage.ieRtcp.Present) && (e.AdditionalCallControlVoipBearerMessage.ieRtcp.m_ieEndPoint.Present)) {
                  ep.RtcpIP = e.AdditionalCallControlVoipBearerMessage.ieRtcp.m_ieEndPoint.m_cIpAddress.Value
                    .ToString();
                  ep.RtcpPort = (int)e.AdditionalCallControlVoipBearerMessage.ieRtcp.m_ieEndPoint.m_uiPort.Value;
                }
                mediaEndPoints.Add(ep);
              }
            }

            // Only Null, Dialing and RemoteRinging override this; in other states it throws
            // through the base State.
            state.OnMediaStreamInfo(this, mediaEndPoints.ToArray(), encryption);
          }
        }
      }
    }

    private void connection_Disconnected(object sender, System.EventArgs e) {
      using (CLogTrace.FunctionEntry()) {
        state.OnDisconnected(this);
      }
    }

    /// <summary>
    /// Maps the call-control end cause. Causes not listed here become Unknown.
    /// </summary>
    private static EndCauseEnum Convert(Messages.SimpleCallControlMessage.EndCause.EEndCause endcause) {
      switch (endcause) {
        case Messages.SimpleCallControlMessage.EndCause.EEndCause.NormalClearing:
          return EndCauseEnum.NormalRemote;
        case Messages.SimpleCallControlMessage.EndCause.EEndCause.UserBusy:
          return EndCauseEnum.Busy;
        case Messages.SimpleCallControlMessage.EndCause.EEndCause.NoAnswerFromUser:
          return EndCauseEnum.NoAnswer;
        case Messages.SimpleCallControlMessage.EndCause.EEndCause.Unknown:
          return EndCauseEnum.Unknown;
        case Messages.SimpleCallControlMessage.EndCause.EEndCause.TrafficTooLong:
          return EndCauseEnum.BalanceTooLow;
      }

      return EndCauseEnum.Unknown;
    }

    /// <summary>
    /// Maps the signaling end cause. Only these two have their own values; all others become
    /// Unknown.
    /// </summary>
    private static EndCauseEnum Convert(Messages.AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause endcause) {
      switch (endcause) {
        case AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause.InsufficientBalance:
          return EndCauseEnum.BalanceTooLow;
        case AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause.InvalidNumber:
          return EndCauseEnum.InvalidNumber;
      }

      return EndCauseEnum.Unknown;
    }


    /// <summary>
    /// Compares with the singleton instances. WaitForCallSummary and Ended both map to Ended, so a
    /// local hangup from Connected reports Connected to Ended, and the later summary reports Ended
    /// to Ended.
    /// </summary>
    private static StateEnum Convert(State state) {
      if (state == StateNull.Instance) {
        return StateEnum.Null;
      }

      if (state == StateDialing.Instance) {
        return StateEnum.Dialing;
      }

      if (state == StateRemoteRinging.Instance) {
        return StateEnum.Ringing;
      }

      if (state == StateConnected.Instance) {
        return StateEnum.Connected;
      }

      if (state == StateWaitForCallSummary.Instance) {
        return StateEnum.Ended;
      }

      if (state == StateEnded.Instance) {
        return StateEnum.Ended;
      }

      throw new Exception($"No conversion from state {state} to StateEnum");
    }

    /// <summary>
    /// Added in StateNull.OnStart before the start request is sent, so replies can be handled.
    /// </summary>
    private void AddConnectionEventHandlers() {
      using (CLogTrace.FunctionEntry()) {
        vccb.connection.MessageEvent += connection_Message;
        vccb.connection.DisconnectedEvent += connection_Disconnected;
      }
    }

    /// <summary>
    /// Called on every move into Ended, so a stored, ended call no longer receives connection
    /// messages.
    /// </summary>
    private void RemoveConnectionEventHandlers() {
      using (CLogTrace.FunctionEntry()) {
        vccb.connection.MessageEvent -= connection_Message;
        vccb.connection.DisconnectedEvent -= connection_Disconnected;
      }
    }

    /// <summary>
    /// Fills the shared singleton message instances, clearing each one first so fields from an
    /// earlier message are not sent again. The three parts are then sent together.
    /// </summary>
    private void SendCallStartMessage() {
      using (CLogTrace.FunctionEntry()) {
        SimpleCallControlMessage.Instance.Clear();
        SimpleCallControlMessage.Instance.ieMessageType.Present = true;
        SimpleCallControlMessage.Instance.ieMessageType.m_eMessageType.Value =
          SimpleCallControlMessage.MessageType.EMessageType.StartRequest;
        SimpleCallControlMessage.Instance.ieANumber.Present = true;
        SimpleCallControlMessage.Instance.ieANumber.m_sNumber = vccb.account.CallerId;
        // The caller number element is always marked present. The presentation-not-allowed flag is
        // added when the account caller id is null or empty.
        SimpleCallControlMessage.Instance.ieANumberPresentationNotAllowed.Present = string.IsNullOrEmpty(vccb.account.CallerId);

        SimpleCallControlMessage.Instance.ieBNumber.Present = true;
        SimpleCallControlMessage.Instance.ieBNumber.m_sNumber = Number;

        AdditionalCallControlVoipBearerMessage.Instance.Clear();

        // Keeps the list that was offered so that the codec chosen in the reply can be matched
        // against it in connection_Message.
        _SupportedCodecs = vccb.extensions.audio.GetSupportedCodecs();

        foreach (var codec in _SupportedCodecs) {
          var payload = new AdditionalCallControlVoipBearerMessage.PayLoadInfo();

          payload.Present = true;
          payload.m_eCodec.Value = codec.Codec;
          payload.m_btPayloadType = codec.PayloadType;
          payload.m_uiFrameSize = codec.FrameSize;
          payload.m_uiSampleRate = codec.SampleRate;
          payload.m_iDataRate = (int)codec.DataRate;

          AdditionalCallControlVoipBearerMessage.Instance.iePayLoadInfo.Add(payload);
        }

        // On SSL connections, the request also sets SSRC 1, enables RTCP and offers HMAC-SHA1
        // authentication with AES-CM, keyed by 16 random key bytes and 14 random salt bytes made
        // fresh for each start.
        if (Connection.ConnectionType == Connection.ConnectionTypeEnum.Ssl) {
          AdditionalCallControlVoipBearerMessage.Instance.ieRtpSsrc.Present = true;
          AdditionalCallControlVoipBearerMessage.Instance.ieRtpSsrc.m_uiSsrc.Value = 1;

          AdditionalCallControlVoipBearerMessage.Instance.ieRtcp.Present = true;
          AdditionalCallControlVoipBearerMessage.Instance.ieRtcp.m_bEnabled.Value = true;

          var masterKey = new byte[16];
          RandomNumberGenerator.Fill(masterKey);
          var masterSalt = new byte[14];
          RandomNumberGenerator.Fill(masterSalt);
          AdditionalCallControlVoipBearerMessage.Instance.ieEncryptionV2.Present = true;
          AdditionalCallControlVoipBearerMessage.Instance.ieEncryptionV2.m_eAuthentication.Value =
            AdditionalCallControlVoipBearerMessage.EncryptionV2.EAuthentication.HMAC_SHA1;
          AdditionalCallControlVoipBearerMessage.Instance.ieEncryptionV2.m_eCipher.Value =
            AdditionalCallControlVoipBearerMessage.EncryptionV2.ECipher.AESCM;
          AdditionalCallControlVoipBearerMessage.Instance.ieEncryptionV2.m_btMasterKey.Set(masterKey,
            masterKey.Length);
          AdditionalCallControlVoipBearerMessage.Instance.ieEncryptionV2.m_btMasterSalt.Set(masterSalt,
            masterSalt.Length);
        }

        // Service processor and gateway specifier are added only when the connection settings
        // provide them.
        AdditionalCynotorVoipSignalingMessage.Instance.Clear();
        if (!String.IsNullOrWhiteSpace(Connection.ServiceProcessor)) {
          AdditionalCynotorVoipSignalingMessage.Instance.ieServiceProcessor.Present = true;
          AdditionalCynotorVoipSignalingMessage.Instance.ieServiceProcessor.m_sServiceProcessor =
            Connection.ServiceProcessor;
        }

        if (Connection.GatewaySpecifier.HasValue) {
          AdditionalCynotorVoipSignalingMessage.Instance.ieGatewaySpecifier.Present = true;
          AdditionalCynotorVoipSignalingMessage.Instance.ieGatewaySpecifier.m_uGatewaySpecifier =
            Connection.GatewaySpecifier.Value;
        }

        if (CallInformation.IsPresent) {
          AdditionalCynotorVoipSignalingMessage.Instance.ieReference.Present = true;
          AdditionalCynotorVoipSignalingMessage.Instance.ieReference.m_bReferenceOwner = CallInformation.Initiator;
          AdditionalCynotorVoipSignalingMessage.Instance.ieReference.m_uiReference = CallInformation.Reference;
        }

        vccb.connection.Send(AdditionalCynotorVoipSignalingMessage.Instance, SimpleCallControlMessage.Instance, AdditionalCallControlVoipBearerMessage.Instance);
      }
    }

    /// <summary>
    /// The end notification always carries NormalClearing, whatever local cause was given to End.
    /// The bearer part is not sent.
    /// </summary>
    private void SendCallEndMessage() {
      using (CLogTrace.FunctionEntry()) {
        SimpleCallControlMessage.Instance.Clear();
        SimpleCallControlMessage.Instance.ieMessageType.Present = true;
        SimpleCallControlMessage.Instance.ieMessageType.m_eMessageType.Value =
          SimpleCallControlMessage.MessageType.EMessageType.EndNotification;
        SimpleCallControlMessage.Instance.ieEndCause.Present = true;
        SimpleCallControlMessage.Instance.ieEndCause.m_eEndCause.Value =
          SimpleCallControlMessage.EndCause.EEndCause.NormalClearing;

        AdditionalCynotorVoipSignalingMessage.Instance.Clear();
        if (CallInformation.IsPresent) {
          AdditionalCynotorVoipSignalingMessage.Instance.ieReference.Present = true;
          AdditionalCynotorVoipSignalingMessage.Instance.ieReference.m_bReferenceOwner = CallInformation.Initiator;
          AdditionalCynotorVoipSignalingMessage.Instance.ieReference.m_uiReference = CallInformation.Reference;
        }

        vccb.connection.Send(AdditionalCynotorVoipSignalingMessage.Instance, SimpleCallControlMessage.Instance);
      }
    }

    private void SendDtmfMessage(string Dtmf, bool PlayOnASide) {
      using (CLogTrace.FunctionEntry()) {
        // Nothing is sent before the call starts or after it ends, even if this is called
        // directly.
        if ((state == StateNull.Instance) || (state == StateEnded.Instance)) return;

        AdditionalCynotorVoipSignalingMessage.Instance.Clear();
        AdditionalCynotorVoipSignalingMessage.Instance.ieMessageType.Present = true;
        AdditionalCynotorVoipSignalingMessage.Instance.ieMessageType.m_eMessageType =
          Messages.AdditionalCynotorVoipSignalingMessage.MessageType.EMessageType.DtmfNotification;
        AdditionalCynotorVoipSignalingMessage.Instance.ieDtmf.Present = true;
        AdditionalCynotorVoipSignalingMessage.Instance.ieDtmf.m_sDtmf = Dtmf;

        if (CallInformation.IsPresent) {
          AdditionalCynotorVoipSignalingMessage.Instance.ieReference.Present = true;
          AdditionalCynotorVoipSignalingMessage.Instance.ieReference.m_bReferenceOwner = CallInformation.Initiator;
          AdditionalCynotorVoipSignalingMessage.Instance.ieReference.m_uiReference = CallInformation.Reference;
        }

        // The B-side-only flag is added when the tone should not also be played on the A side.
        AdditionalCynotorVoipSignalingMessage.Instance.ieDtmfGenerationBSideOnly.Present = (PlayOnASide == false);

        vccb.connection.Send(AdditionalCynotorVoipSignalingMessage.Instance);
      }
    }

    private void StartMediaLink(MediaConnection.MediaEndPoint[] mediaEndPoints)
    {
      using (CLogTrace.FunctionEntry()) {
        // Uses the AudioParameters chosen earlier, so the codec should be known before the media
        // link starts; RemoteRinging checks IsValid for this.
        _MediaConnection.StartMediaLink(mediaEndPoints, AudioParameters);
      }
    }

    private void SendMediaData(int connectionIdx, bool audio, byte[] data, int count)
    {
      _MediaConnection.SendMediaData(connectionIdx, audio, data, count);
    }

    /// <summary>
    /// Hands the negotiated codec and the current device ids to the audio extension. _MediaStarted
    /// is set only on success, and callers cancel everything on failure.
    /// </summary>
    private bool StartCallAudio() {
      using (CLogTrace.FunctionEntry()) {
        if (vccb.extensions.audio.StartCallAudio(this, AudioParameters.Codec, AudioParameters.PayloadType,
              AudioParameters.FrameSize, AudioParameters.SampleRate, AudioParameters.DataRate,
              RenderDeviceId, CaptureDeviceId)) {
          _MediaStarted = true;
          return true;
        }

        return false;
      }
    }

    private void RtcpSent(int connectionIdx, NativeAudio.TRtcpData data) {
      _MediaConnection.RtcpSent(connectionIdx, data);
    }

    private void RtcpReceived(int connectionIdx, NativeAudio.TRtcpData data) {
      _MediaConnection.RtcpReceived(connectionIdx, data);
    }

    /// <summary>
    /// Without stored encryption info, the audio layer is set to Null authentication and cipher
    /// with no key or salt.
    /// </summary>
    private void SetEncryption()
    {
      if (EncryptionInfo != null) {
        vccb.extensions.audio.SetEncryption(EncryptionInfo.Authentication, EncryptionInfo.Cipher, EncryptionInfo.MasterKey, EncryptionInfo.MasterSalt);
      } else {
        vccb.extensions.audio.SetEncryption(AdditionalCallControlVoipBearerMessage.EncryptionV2.EAuthentication.Null, AdditionalCallControlVoipBearerMessage.EncryptionV2.ECipher.Null, null, null);
      }
    }

    /// <summary>
    /// A null or empty id keeps the current device. The new devices are applied at once only while
    /// the media link is up and call audio has started; otherwise they are only stored for the next
    /// StartCallAudio.
    /// </summary>
    private void ChangeAudioDevices(MediaConnection mediaContext, string renderDeviceId, string captureDeviceId)
    {
      using (CLogTrace.FunctionEntry()) {
        if (!string.IsNullOrEmpty(renderDeviceId)) {
          RenderDeviceId = renderDeviceId;
        }
        if (!string.IsNullOrEmpty(captureDeviceId)) {
          CaptureDeviceId = captureDeviceId;
        }

        if ((mediaContext.MediaConnectionUp) && _MediaStarted) {
          vccb.extensions.audio.ChangeCallAudioDevices(RenderDeviceId, CaptureDeviceId);
        }
      }
    }

    /// <summary>
    /// Set from the bearer message's encryption element by OnMediaStreamInfo in Null, Dialing or
    /// RemoteRinging. It stays in place for later SetEncryption calls.
    /// </summary>
    private EncryptionInfo EncryptionInfo;

    /// <summary>
    /// Clears _MediaStarted first, so later device changes are only stored. Then it stops call
    /// audio and cancels the media link. It is run on each ending path and on audio start failure.
    /// </summary>
    private void CancelEverythingThatHasBeenStarted()
    {
      using (CLogTrace.FunctionEntry()) {
        _MediaStarted = false;
        vccb.extensions.audio.StopCallAudio();
        if (_MediaConnection != null) {
          _MediaConnection.CancelMediaLink();
        } else {
          cynotor.ng.logtrace.Trace("The medialink was not started");
        }
      }
    }

    #region Implementing IMediaOut

    /// <summary>
    /// Outgoing RTP uses connection index -1; only Dialing, RemoteRinging and Connected forward it
    /// to the media connection.
    /// </summary>
    void IMediaOut.RtpDataOut(byte[] data, int dataSize)
    {
      state.OnMediaDataSend(this, -1, true, data, dataSize);
    }

    /// <summary>
    /// Outgoing RTCP keeps its connection index and is sent with audio set to false.
    /// </summary>
    void IMediaOut.RtcpDataOut(int connectionIdx, byte[] data, int dataSize)
    {
      state.OnMediaDataSend(this, connectionIdx, false, data, dataSize);
    }

    /// <summary>
    /// Only Dialing, RemoteRinging and Connected pass RTCP reports to the media connection; other
    /// states ignore them.
    /// </summary>
    void IMediaOut.RtcpSent(int connectionIdx, NativeAudio.TRtcpData data)
    {
      state.OnMediaRtcpSent(this, connectionIdx, data);
    }

    void IMediaOut.RtcpReceived(int connectionIdx, NativeAudio.TRtcpData data)
    {
      state.OnMediaRtcpReceived(this, connectionIdx, data);
    }

    /// <summary>
    /// The stop reason is turned into a local end. NoAccess points to the capture device,
    /// Unavailable points to whichever device stopped, and any other reason becomes Unknown.
    /// </summary>
    void IMediaOut.Stopped(EStopSource stopSource, EStopReason stopReason, string description)
    {
      switch (stopReason) {
        case EStopReason.NoAccess:
          state.OnEnd(this, EndLocationEnum.Local, EndCauseEnum.NoAccessToCaptureDevice);
          break;
        case EStopReason.Unavailable:
          EndCauseEnum endCauseEnum = EndCauseEnum.NoCaptureDeviceAvailable;
          if (stopSource == EStopSource.Render) {
            endCauseEnum = EndCauseEnum.NoRenderDeviceAvailable;
          }

          state.OnEnd(this, EndLocationEnum.Local, endCauseEnum);
          break;
        default:
          state.OnEnd(this, EndLocationEnum.Local, EndCauseEnum.Unknown);
          break;
      }
    }

    /// <summary>
    /// Publishes the playout quality through the shared extension implementor and fires its change
    /// event.
    /// </summary>
    void IMediaOut.PlayoutQuality(uint quality)
    {
      ExtensionInterfaceImplementor.Instance.CurrentQuality = (int)quality;
      ExtensionInterfaceImplementor.Instance.FireQualityChanged();
    }


    #endregion

    #region Internal state handling

    /// <summary>
    /// Base for the call states. Any handler a state does not override throws
    /// NotImplementedException carrying the state name, except media data and RTCP, which are
    /// ignored by default.
    /// </summary>
    private abstract class State {
      public abstract string Name();

      internal virtual bool OnStart(Voip context, string Number, object ClientReference, string renderDeviceId,
        string captureDeviceId) {
        throw new NotImplementedException(Name());
      }

      internal virtual void OnEnd(Voip context, EndLocationEnum EndLocation, EndCauseEnum EndCause) {
        throw new NotImplementedException(Name());
      }

      internal virtual void OnRemoteRinging(Voip contex) {
        throw new NotImplementedException(Name());
      }

      internal virtual void OnRemoteConnected(Voip context) {
        throw new NotImplementedException(Name());
      }

      internal virtual void OnMediaCodecInfo(Voip context, Ng.Codecs.ECodec codec, byte payloadType, uint frameSize,
        int dataRate, uint sampleRate, UInt32 ssrc, int? fixedPayloadSize) {
        throw new NotImplementedException(Name());
      }

      internal virtual void OnMediaStreamInfo(Voip context, MediaConnection.MediaEndPoint[] mediaEndPoints, EncryptionInfo encryption) {
        throw new NotImplementedException(Name());
      }

      internal virtual void OnMediaDataReceived(Voip context, int connectionIdx, bool audio, byte[] data, int dataLength)
      {
        return;
      }

      internal virtual void OnMediaDataSend(Voip context, int connectionIdx, bool audio, byte[] data, int count)
      {
        return;
      }

      internal virtual void OnMediaRtcpSent(Voip voip, int connectionIdx, NativeAudio.TRtcpData data)
      {
      }

      internal virtual void OnMediaRtcpReceived(Voip voip, int connectionIdx, NativeAudio.TRtcpData data)
      {
      }

      internal virtual void OnCallSummary(Voip context, uint TotalDuration, Int64 TotalCharge) {
        throw new NotImplementedException(Name());
      }

      internal virtual void OnDisconnected(Voip context) {
        throw new NotImplementedException(Name());
      }

      internal virtual void OnDtmf(Voip context, string Dtmf, bool PlayOnASide) {
        throw new NotImplementedException(Name());
      }

      internal virtual void OnChangeDevice(Voip context, MediaConnection mediaContext, string renderDeviceId,
        string captureDeviceId) {
        throw new NotImplementedException(Name());
      }
    }

    /// <summary>
    /// The state before Start and after a refused start. End is ignored here, and only Start moves
    /// the call on.
    /// </summary>
    private sealed class StateNull : State {
      internal static StateNull Instance => _instance;
      private static readonly StateNull _instance = new StateNull();

      public override string Name() {
        return ToString();
      }

      /// <summary>
      /// The start time, number and devices are recorded even when the account refuses calls, so a
      /// refused call still has CallStart set.
      /// </summary>
      internal override bool OnStart(Voip context, string Number, object ClientReference, string renderDeviceId, string captureDeviceId) {
        using (CLogTrace.FunctionEntry()) {
          context._CallStart = DateTime.Now;
          context.Number = Number;
          context.RenderDeviceId = renderDeviceId;
          context.CaptureDeviceId = captureDeviceId;

          if (vccb.account.SupportedFeatures.VoipCall == false) {
            context.EndCause = EndCauseEnum.FeatureNotSupported;
            return false;
          }

          context._ClientReference = ClientReference;

          // Handlers are attached and the request is sent before moving to Dialing. A reply
          // handled before the move is met by StateNull, which is why it accepts codec and stream
          // info.
          context.AddConnectionEventHandlers();

          context.SendCallStartMessage();

          // The counter is raised only after the move to Dialing, so a refused start never counts.
          context.state = StateDialing.Instance;
          NumberOfStartedCalls++;

          if (CallStarted != null) {
            CallStarted(this, new VoipCallEventArgs(context));
          }

          return true;
        }
      }

      /// <summary>
      /// Applies the chosen codec just as Dialing does. If call audio cannot start, everything
      /// started so far is cancelled, but the state is left unchanged.
      /// </summary>
      internal override void OnMediaCodecInfo(Voip context, Ng.Codecs.ECodec codec, byte payloadType,
        uint frameSize, int dataRate, uint sampleRate, UInt32 ssrc, int? fixedPayloadSize)
      {
        using (CLogTrace.FunctionEntry()) {
          context.AudioParameters.IsValid = true;
          context.AudioParameters.Codec = codec;
          context.AudioParameters.PayloadType = payloadType;
          context.AudioParameters.FrameSize = frameSize;
          context.AudioParameters.SampleRate = sampleRate;
          context.AudioParameters.DataRate = dataRate;
          context.AudioParameters.Ssrc = ssrc;
          context.AudioParameters.FixedPayloadSize = fixedPayloadSize;

          if (!context.StartCallAudio()) {
            context.CancelEverythingThatHasBeenStarted();
          }
        }
      }

      /// <summary>
      /// Only keeps the encryption info. The media link is not started in this state.
      /// </summary>
      internal override void OnMediaStreamInfo(Voip context, MediaConnection.MediaEndPoint[] mediaEndPoints, EncryptionInfo encryption)
      {
        using (CLogTrace.FunctionEntry()) {
          if (encryption != null) {
            context.EncryptionInfo = encryption;
          }
        }
      }

      /// <summary>
      /// No outgoing media is sent before the call starts.
      /// </summary>
      internal override void OnMediaDataSend(Voip context, int connectionIdx, bool audio, byte[] data, int count)
      {
        using (CLogTrace.FunctionEntry()) {
          // The call has not started yet, so just forget...
        }
      }

      internal override void OnEnd(Voip context, EndLocationEnum EndLocation, EndCauseEnum EndCause) {
        using (CLogTrace.FunctionEntry()) {
          // The call has not started yet, so just forget...
        }
      }

      internal override void OnChangeDevice(Voip context, MediaConnection mediaContext, string renderDeviceId, string captureDeviceId)
      {
        using (CLogTrace.FunctionEntry()) {
          context.ChangeAudioDevices(mediaContext, renderDeviceId, captureDeviceId);
        }
      }
    }

    private sealed class StateDialing : State {
      internal static StateDialing Instance => _instance;
      private static readonly StateDialing _instance = new StateDialing();

      public override string Name() {
        return ToString();
      }

      internal override void OnDtmf(Voip context, string Dtmf, bool PlayOnASide) {
        using (CLogTrace.FunctionEntry()) {
          cynotor.ng.logtrace.Trace("Dtmf ignored in this state");
        }
      }

      /// <summary>
      /// Sends an end notification only when the end is local, records the cause, tears down media
      /// and connection handlers, and ends the call.
      /// </summary>
      internal override void OnEnd(Voip context, EndLocationEnum EndLocation, EndCauseEnum EndCause) {
        using (CLogTrace.FunctionEntry()) {
          if (EndLocation == EndLocationEnum.Local) {
            context.SendCallEndMessage();
          }

          context.EndCause = EndCause;

          context.CancelEverythingThatHasBeenStarted();
          context.RemoveConnectionEventHandlers();
          context.state = StateEnded.Instance;
          NumberOfStartedCalls--;
        }
      }

      /// <summary>
      /// A lost connection ends the call with ConnectionLost, with no end message sent.
      /// </summary>
      internal override void OnDisconnected(Voip context) {
        using (CLogTrace.FunctionEntry()) {
          context.EndCause = EndCauseEnum.ConnectionLost;
          context.CancelEverythingThatHasBeenStarted();
          context.RemoveConnectionEventHandlers();
          context.state = StateEnded.Instance;
          NumberOfStartedCalls--;
        }
      }

      /// <summary>
      /// Alerting moves the call to RemoteRinging.
      /// </summary>
      internal override void OnRemoteRinging(Voip context) {
        using (CLogTrace.FunctionEntry()) {
          context.state = StateRemoteRinging.Instance;
        }
      }

      /// <summary>
      /// A connect can arrive without alerting first; the connect time is recorded before the state
      /// changes.
      /// </summary>
      internal override void OnRemoteConnected(Voip context) {
        using (CLogTrace.FunctionEntry()) {
          context._ConnectStart = DateTime.Now;
          context.state = StateConnected.Instance;
        }
      }

      internal override void OnMediaCodecInfo(Voip context, Ng.Codecs.ECodec codec, byte payloadType, uint frameSize,
        int dataRate, uint sampleRate, UInt32 ssrc, int? fixedPayloadSize)
      {
        using (CLogTrace.FunctionEntry()) {
          context.AudioParameters.IsValid = true;
          context.AudioParameters.Codec = codec;
          context.AudioParameters.PayloadType = payloadType;
          context.AudioParameters.FrameSize = frameSize;
          context.AudioParameters.SampleRate = sampleRate;
          context.AudioParameters.DataRate = dataRate;
          context.AudioParameters.Ssrc = ssrc;
          context.AudioParameters.FixedPayloadSize = fixedPayloadSize;

          if (!context.StartCallAudio()) {
            context.CancelEverythingThatHasBeenStarted();
          }
        }
      }

      /// <summary>
      /// Encryption is applied before the media link starts so the link uses it from its first
      /// packet. The link starts even if no codec has been chosen yet.
      /// </summary>
      internal override void OnMediaStreamInfo(Voip context, MediaConnection.MediaEndPoint[] mediaEndPoints, EncryptionInfo encryption)
      {
        using (CLogTrace.FunctionEntry()) {
          if (encryption != null) {
            context.EncryptionInfo = encryption;
            context.SetEncryption();
          }
          context.StartMediaLink(mediaEndPoints);
        }
      }

      /// <summary>
      /// Received RTP and RTCP go to the audio extension with their connection index.
      /// </summary>
      internal override void OnMediaDataReceived(Voip context, int connectionIdx, bool audio, byte[] data, int dataLength)
      {
        if (audio) {
          vccb.extensions.audio.RtpDataReceived(connectionIdx, data, dataLength);
        } else {
          vccb.extensions.audio.RtcpDataReceived(connectionIdx, data, dataLength);
        }
      }

      internal override void OnMediaRtcpSent(Voip voip, int connectionIdx, NativeAudio.TRtcpData data)
      {
        voip.RtcpSent(connectionIdx, data);
      }

      internal override void OnMediaRtcpReceived(Voip voip, int connectionIdx, NativeAudio.TRtcpData data)
      {
        voip.RtcpReceived(connectionIdx, data);
      }

      internal override void OnMediaDataSend(Voip context, int connectionIdx, bool audio, byte[] data, int count)
      {
        context.SendMediaData(connectionIdx, audio, data, count);
      }

      internal override void OnChangeDevice(Voip context, MediaConnection mediaContext, string renderDeviceId, string captureDeviceId)
      {
        using (CLogTrace.FunctionEntry()) {
          context.ChangeAudioDevices(mediaContext, renderDeviceId, captureDeviceId);
        }
      }
    }

    /// <summary>
    /// The remote side is alerting. End and disconnect behave as in Dialing.
    /// </summary>
    private sealed class StateRemoteRinging : State {
      internal static StateRemoteRinging Instance => _instance;
      private static readonly StateRemoteRinging _instance = new StateRemoteRinging();

      public override string Name() {
        return ToString();
      }

      internal override void OnDtmf(Voip context, string Dtmf, bool PlayOnASide) {
        using (CLogTrace.FunctionEntry()) {
          cynotor.ng.logtrace.Trace("Dtmf ignored in this state");
        }
      }

      internal override void OnEnd(Voip context, EndLocationEnum EndLocation, EndCauseEnum EndCause) {
        using (CLogTrace.FunctionEntry()) {
          if (EndLocation == EndLocationEnum.Local) {
            context.SendCallEndMessage();
          }

          context.EndCause = EndCause;

          context.CancelEverythingThatHasBeenStarted();
          context.RemoveConnectionEventHandlers();
          context.state = StateEnded.Instance;
          NumberOfStartedCalls--;
        }
      }

      internal override void OnDisconnected(Voip context) {
        using (CLogTrace.FunctionEntry()) {
          context.EndCause = EndCauseEnum.ConnectionLost;
          context.CancelEverythingThatHasBeenStarted();
          context.RemoveConnectionEventHandlers();
          context.state = StateEnded.Instance;
          NumberOfStartedCalls--;
        }
      }

      /// <summary>
      /// Repeated alerting is accepted without a state change, since reassigning the same state
      /// would throw in the setter.
      /// </summary>
      internal override void OnRemoteRinging(Voip context) {
        using (CLogTrace.FunctionEntry()) {
        }
      }

      internal override void OnRemoteConnected(Voip context) {
        using (CLogTrace.FunctionEntry()) {
          context._ConnectStart = DateTime.Now;
          context.state = StateConnected.Instance;
        }
      }

      internal override void OnMediaCodecInfo(Voip context, Ng.Codecs.ECodec codec, byte payloadType, uint frameSize,
        int dataRate, uint sampleRate, UInt32 ssrc, int? fixedPayloadSize)
      {
        using (CLogTrace.FunctionEntry()) {
          context.AudioParameters.IsValid = true;
          context.AudioParameters.Codec = codec;
          context.AudioParameters.PayloadType = payloadType;
          context.AudioParameters.FrameSize = frameSize;
          context.AudioParameters.SampleRate = sampleRate;
          context.AudioParameters.DataRate = dataRate;
          context.AudioParameters.Ssrc = ssrc;
          context.AudioParameters.FixedPayloadSize = fixedPayloadSize;

          if (!context.StartCallAudio()) {
            context.CancelEverythingThatHasBeenStarted();
          }
        }
      }

      /// <summary>
      /// Unlike Dialing, the media link starts here only after a codec has been chosen; without
      /// one, the endpoint info is dropped.
      /// </summary>
      internal override void OnMediaStreamInfo(Voip context, MediaConnection.MediaEndPoint[] mediaEndPoints, EncryptionInfo encryption)
      {
        using (CLogTrace.FunctionEntry()) {
          if (context.AudioParameters.IsValid) {
            if (encryption != null) {
              context.EncryptionInfo = encryption;
              context.SetEncryption();
            }
            context.StartMediaLink(mediaEndPoints);
          }
        }
      }

      internal override void OnMediaDataReceived(Voip context, int connectionIdx, bool audio, byte[] data, int dataLength)
      {
        if (audio) {
          vccb.extensions.audio.RtpDataReceived(connectionIdx, data, dataLength);
        } else {
          vccb.extensions.audio.RtcpDataReceived(connectionIdx, data, dataLength);
        }
      }

      internal override void OnMediaRtcpSent(Voip voip, int connectionIdx, NativeAudio.TRtcpData data)
      {
        voip.RtcpSent(connectionIdx, data);
      }

      internal override void OnMediaRtcpReceived(Voip voip, int connectionIdx, NativeAudio.TRtcpData data)
      {
        voip.RtcpReceived(connectionIdx, data);
      }

      internal override void OnMediaDataSend(Voip context, int connectionIdx, bool audio, byte[] data, int count)
      {
        context.SendMediaData(connectionIdx, audio, data, count);
      }

      internal override void OnChangeDevice(Voip context, MediaConnection mediaContext, string renderDeviceId, string captureDeviceId)
      {
        using (CLogTrace.FunctionEntry()) {
          context.ChangeAudioDevices(mediaContext, renderDeviceId, captureDeviceId);
        }
      }
    }

    /// <summary>
    /// Active call. Only this state sends DTMF. It does not override connect, codec or media stream
    /// handlers, so those throw here.
    /// </summary>
    private sealed class StateConnected : State {
      internal static StateConnected Instance => _instance;
      private static readonly StateConnected _instance = new StateConnected();

      public override string Name() {
        return ToString();
      }

      internal override void OnDtmf(Voip context, string Dtmf, bool PlayOnASide) {
        using (CLogTrace.FunctionEntry()) {
          context.SendDtmfMessage(Dtmf, PlayOnASide);
        }
      }

      /// <summary>
      /// A local hangup waits for the call summary with connection handlers still attached. A
      /// remote end goes straight to Ended and unsubscribes.
      /// </summary>
      internal override void OnEnd(Voip context, EndLocationEnum EndLocation, EndCauseEnum EndCause) {
        using (CLogTrace.FunctionEntry()) {
          if (EndLocation == EndLocationEnum.Local) {
            context.SendCallEndMessage();
          }

          context.EndCause = EndCause;

          context.CancelEverythingThatHasBeenStarted();

          if (EndLocation == EndLocationEnum.Remote) {
            context.RemoveConnectionEventHandlers();

            context.state = StateEnded.Instance;
            NumberOfStartedCalls--;
          } else {
            context.state = StateWaitForCallSummary.Instance;
          }
        }
      }

      internal override void OnDisconnected(Voip context) {
        using (CLogTrace.FunctionEntry()) {
          context.EndCause = EndCauseEnum.ConnectionLost;
          context.CancelEverythingThatHasBeenStarted();
          context.RemoveConnectionEventHandlers();
          context.state = StateEnded.Instance;
          NumberOfStartedCalls--;
        }
      }

      internal override void OnMediaDataReceived(Voip context, int connectionIdx, bool audio, byte[] data, int dataLength)
      {
        if (audio) {
          vccb.extensions.audio.RtpDataReceived(connectionIdx, data, dataLength);
        } else {
          vccb.extensions.audio.RtcpDataReceived(connectionIdx, data, dataLength);
        }
      }

      internal override void OnMediaRtcpSent(Voip voip, int connectionIdx, NativeAudio.TRtcpData data)
      {
        voip.RtcpSent(connectionIdx, data);
      }

      internal override void OnMediaRtcpReceived(Voip voip, int connectionIdx, NativeAudio.TRtcpData data)
      {
        voip.RtcpReceived(connectionIdx, data);
      }

      internal override void OnMediaDataSend(Voip context, int connectionIdx, bool audio, byte[] data, int count)
      {
        context.SendMediaData(connectionIdx, audio, data, count);
      }

      /// <summary>
      /// A summary during the call only records the totals; the state does not change.
      /// </summary>
      internal override void OnCallSummary(Voip context, uint TotalDuration, Int64 TotalCharge) {
        using (CLogTrace.FunctionEntry()) {
          context._TotalDuration = TotalDuration;
          context._TotalCharge = TotalCharge;
        }
      }

      internal override void OnChangeDevice(Voip context, MediaConnection mediaContext, string renderDeviceId, string captureDeviceId)
      {
        using (CLogTrace.FunctionEntry()) {
          using (CLogTrace.FunctionEntry()) {
            context.ChangeAudioDevices(mediaContext, renderDeviceId, captureDeviceId);
          }
        }
      }
    }

    /// <summary>
    /// After a local hangup from Connected, media is already cancelled. It waits for the invoice,
    /// and further End calls are ignored.
    /// </summary>
    private sealed class StateWaitForCallSummary : State {
      internal static StateWaitForCallSummary Instance => _instance;
      private static readonly StateWaitForCallSummary _instance = new StateWaitForCallSummary();

      public override string Name() {
        return ToString();
      }

      internal override void OnDtmf(Voip context, string Dtmf, bool PlayOnASide) {
        using (CLogTrace.FunctionEntry()) {
          cynotor.ng.logtrace.Trace("Dtmf ignored in this state");
        }
      }

      /// <summary>
      /// The summary completes the call. Totals are kept, then the call unsubscribes and ends.
      /// </summary>
      internal override void OnCallSummary(Voip context, uint TotalDuration, Int64 TotalCharge) {
        using (CLogTrace.FunctionEntry()) {
          context._TotalDuration = TotalDuration;
          context._TotalCharge = TotalCharge;
          context.RemoveConnectionEventHandlers();
          context.state = StateEnded.Instance;
          NumberOfStartedCalls--;
        }
      }

      /// <summary>
      /// A lost connection ends the call without a summary. EndCause keeps the local cause given to
      /// End rather than ConnectionLost.
      /// </summary>
      internal override void OnDisconnected(Voip context) {
        using (CLogTrace.FunctionEntry()) {
          context.RemoveConnectionEventHandlers();
          context.state = StateEnded.Instance;
          NumberOfStartedCalls--;
        }
      }

      internal override void OnEnd(Voip context, EndLocationEnum EndLocation, EndCauseEnum EndCause) {
        using (CLogTrace.FunctionEntry()) {
        }
      }

      internal override void OnChangeDevice(Voip context, MediaConnection mediaContext, string renderDeviceId, string captureDeviceId)
      {
        using (CLogTrace.FunctionEntry()) {
          using (CLogTrace.FunctionEntry()) {
            context.ChangeAudioDevices(mediaContext, renderDeviceId, captureDeviceId);
          }
        }
      }
    }

    /// <summary>
    /// Final state. Disconnects and further End calls are ignored. Device changes only store new
    /// ids, because _MediaStarted was cleared on the way here.
    /// </summary>
    private sealed class StateEnded : State {
      internal static StateEnded Instance => _instance;
      private static readonly StateEnded _instance = new StateEnded();

      public override string Name() {
        return ToString();
      }

      internal override void OnDisconnected(Voip context) {
        // We dont care anymore...
      }

      internal override void OnEnd(Voip context, EndLocationEnum EndLocation, EndCauseEnum EndCause) {
        using (CLogTrace.FunctionEntry()) {
        }
      }

      internal override void OnChangeDevice(Voip context, MediaConnection mediaContext, string renderDeviceId, string captureDeviceId)
      {
        using (CLogTrace.FunctionEntry()) {
          using (CLogTrace.FunctionEntry()) {
            context.ChangeAudioDevices(mediaContext, renderDeviceId, captureDeviceId);
          }
        }
      }
    }

    #endregion
  }
}
