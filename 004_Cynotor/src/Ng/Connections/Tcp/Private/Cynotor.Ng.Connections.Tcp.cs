/*
 * Drives one TCP connection over a socket. It sends through pooled SocketAsyncEventArgs and keeps
 * a chain of asynchronous 8192-byte receives running. Received bytes go straight to the
 * IConnection callback, or, for Cynotor, Tpkt, TwoByteLength and ThreeByteLength, to a
 * StreamDecoder that calls back into IDataProcessor.Data once per decoded message. For the Cynotor
 * protocol it also exchanges watchdog messages, checked by a periodic timer through
 * ITimers.Expired, and runs an identification handshake whose support per remote endpoint is
 * remembered in IdentifcationSupportedEndpointList. The constructor sets everything up, and Start
 * then posts the first receive.
 */
namespace Cynotor.Ng.Connections.Tcp.Private {
	using System.Linq;
	using System.Reflection;

	public class ConnectionInstance : Cynotor.Ng.TimersV2.ITimers, IDataProcessor {
		/// <summary>
		/// Static, so one identification message object is shared by all connections of this class.
		/// SendIdentification clears and encodes it and HandleIdentification decodes into it, so
		/// its contents only hold until the next such call on any connection.
		/// </summary>
		private static Cynotor.Ng.Connections.Private.IdentificationMessage _IdentificationMessage = new Cynotor.Ng.Connections.Private.IdentificationMessage();

		/// <summary>
		/// Set to this connection while its receive-completion handler runs and reset to null at
		/// the end, so code reached from inside that handler can find the connection whose data is
		/// being processed.
		/// </summary>
		internal static ConnectionInstance CurrentConnectionInstance = null;

		internal System.Net.Sockets.Socket _socket;
		internal IConnection _iConnection = null;
		internal object _ClientReference = null;

		private DataProtocol _DataProtocol;
		/// <summary>
		/// Header length for the chosen protocol, used whenever a header is sent.
		/// </summary>
		private int _HeaderSize;
		/// <summary>
		/// Stays null for the Raw protocol; the receive handler calls Decode only for the four
		/// framed protocols.
		/// </summary>
		private StreamDecoder _DataProcessor;

		/// <summary>
		/// Set by SendIdentification. HandleIdentification checks it, so a received identification
		/// is answered only when this side has not identified itself yet.
		/// </summary>
		private bool identificationSent = false;

		/// <summary>
		/// Timer handle, null when no watchdog timer is running; StopWatchdogTimerIfItIsRunning and
		/// Expired rely on that.
		/// </summary>
		private object _SystemReferenceWatchdogTimer = null;
		/// <summary>
		/// These two flags are set by incoming traffic and cleared at each timer expiry, so Expired
		/// sees only what arrived during the last period.
		/// </summary>
		private bool _WatchdogResponseReceived = false;
		private bool _DataReceived = false;

		private Cynotor.Ng.Connections.Private.IConnectionStopped _itfStopped = null;

		/// <summary>
		/// Copied from the socket at construction, so LocalEndPoint and RemoteEndPoint still answer
		/// after the socket has been closed and set to null.
		/// </summary>
		private System.Net.EndPoint _LocalEndpoint;
		private System.Net.EndPoint _RemoteEndpoint;

		public void Send(byte[] data) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				Send( data, 0, data.Length );
			}
		}

		/// <summary>
		/// Goes through SendV2, which adds the protocol header.
		/// </summary>
		public void Send(byte[] data, int offset, int count) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				SendV2( data, offset, count );
			}
		}

		/// <summary>
		/// Sets Canceled and drops the IConnection callback before anything else, so the completion
		/// handlers and Expired neither report to it nor dispatch more data. Only the
		/// IConnectionStopped interface hears about the cancel, with error false. Clearing
		/// _itfStopped keeps a second Cancel from reporting again.
		/// </summary>
		public void Cancel() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				Canceled = true;
				_iConnection = null;
				if( _itfStopped != null ) {
					_itfStopped.Stopped( this, false, "" );
					_itfStopped = null;
				}

				StopWatchdogTimerIfItIsRunning();
				if( _socket != null ) {
					_socket.Close();
					_socket = null;
				}
			}
		}

		/// <summary>
		/// Only shuts down both directions of the socket. It does not close the socket, set
		/// Canceled or notify anyone; teardown is left to the completion handlers. A
		/// SocketException during shutdown is reported through guard and swallowed.
		/// </summary>
		public void Stop() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				if( _socket != null ) {
					try {
						_socket.Shutdown( System.Net.Sockets.SocketShutdown.Both );
					} catch( System.Net.Sockets.SocketException e ) {
						cynotor.ng.guard.SendMailToProgrammer( "Socket Shutdown Exception({0}): {1} / {2}", GetHashCode(), e.ErrorCode, e.ToString() );
					}
				}
			}
		}

		/// <summary>
		/// Sends the peer a WatchdogDisable message and stops the local timer; any protocol other
		/// than Cynotor throws.
		/// </summary>
		public void DisableWatchdog() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				if( _DataProtocol == DataProtocol.Cynotor ) {
					SendBuffer(DataProtocolHeader.WatchdogDisable);
					StopWatchdogTimerIfItIsRunning();
				} else {
					throw new System.Exception("Only the Cynotor protocol supports watchdogs");
				}
			}
		}

		#region Internal

		/// <summary>
		/// For the Cynotor protocol the watchdog is armed and then disabled again straight away.
		/// Only the Cynotor protocol carries identification, and only outbound connections start
		/// it.
		/// </summary>
		internal ConnectionInstance(System.Net.Sockets.Socket socket, DataProtocol dataprotocol, bool IsInbound, Cynotor.Ng.Connections.Private.IConnectionStopped interfaceStopped, string displayName) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				cynotor.ng.logtrace.FwTraceFunctionParameter( Cynotor.Ng.LogTrace.Activity.TcpConnection, "SocketHashCode", socket.GetHashCode());

				_itfStopped = interfaceStopped;
				if( dataprotocol != DataProtocol.Raw ) {
					_DataProcessor = new StreamDecoder( dataprotocol, this );
				}
				_socket = socket;
				_DataProtocol = dataprotocol;
				_HeaderSize = DataProtocolHeader.Size( _DataProtocol );
				// Turns off Nagle's algorithm, so the small header and watchdog sends go out
				// immediately instead of waiting to be merged.
				_socket.NoDelay = true;
				_LocalEndpoint = socket.LocalEndPoint;
				_RemoteEndpoint = socket.RemoteEndPoint;

				if( _DataProtocol == DataProtocol.Cynotor ) {
					SendWatchdog();
					cynotor.ng.timersv2.Start( 10000, true, this, null, out _SystemReferenceWatchdogTimer );
					DisableWatchdog();
					if( IsInbound == false ) {
						cynotor.ng.logtrace.FwTrace( LogTrace.Activity.TcpConnection, "This is a client connection, let's initiate identification");
						// Only outbound connections start identification, and what they do depends
						// on what has been remembered for this remote endpoint.
						switch(Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.Instance.Get( _RemoteEndpoint )) {
						case Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.SupportedEnum.Unknown:
							cynotor.ng.logtrace.FwTrace( LogTrace.Activity.TcpConnection, "Identification capability: Unknown... start the test");
							// The endpoint is marked NotSupported before the test is sent, and
							// only an IdentificationTestResponse upgrades it to Supported. A peer
							// that never answers therefore stays NotSupported, and later
							// connections to it skip the test.
							Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.Instance.Set( _RemoteEndpoint, Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.SupportedEnum.NotSupported );
							SendIdentificationTest();
							break;
						case Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.SupportedEnum.NotSupported:
							cynotor.ng.logtrace.FwTrace( LogTrace.Activity.TcpConnection, "Identification capability: Not supported... do not initiate identification");
							break;
						case Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.SupportedEnum.Supported:
							cynotor.ng.logtrace.FwTrace( LogTrace.Activity.TcpConnection, "Identification capability: Supported... identify ourselves");
							SendIdentification();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Must follow construction. Receiving starts only if Cancel has not already run, since a
		/// cancelled instance has no socket left.
		/// </summary>
		internal void Start() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				cynotor.ng.logtrace.FwTrace( LogTrace.Activity.TcpConnection, "Start receiving data");
				if( !Canceled ) {
					StartReceivingData();
				}
			}
		}

		internal void SetStopInterface(Cynotor.Ng.Connections.Private.IConnectionStopped interfaceStopped) {
			_itfStopped = interfaceStopped;
		}

		internal void SetRemoteInfo(string remoteInfo) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
			}
		}

		/// <summary>
		/// Set to true on the first teardown and never reset; the handlers check it before
		/// reporting Stopped or dispatching data.
		/// </summary>
		internal bool Canceled {
			get;
			private set;
		}

		/// <summary>
		/// Runs at each watchdog expiry. If anything arrived since the last expiry, the flags are
		/// cleared and a new WatchdogRequest is sent; data without a watchdog response takes the
		/// SendWatchdogAlarm branch, but the connection stays up. If nothing arrived, the timer is
		/// cancelled and the socket closed, and, unless already cancelled, both Stopped callbacks
		/// get error true and "Watchdog time-out". Example: a peer that sends nothing and never
		/// answers the previous request is dropped at this expiry.
		/// </summary>
		void Cynotor.Ng.TimersV2.ITimers.Expired(object SystemReference, object ClientReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				if( _WatchdogResponseReceived || _DataReceived ) {
					if( _DataReceived && ! _WatchdogResponseReceived ) {
						SendWatchdogAlarm();
					} else {
						ResetWatchdogAlarm();
					}
					_DataReceived = false;
					_WatchdogResponseReceived = false;
					SendWatchdog();
				} else {
					ResetWatchdogAlarm();
					// The non-ref Cancel leaves the handle set, so it is cleared by hand to keep
					// StopWatchdogTimerIfItIsRunning from cancelling the timer again.
					cynotor.ng.timersv2.Cancel( _SystemReferenceWatchdogTimer );
					_SystemReferenceWatchdogTimer = null;

					if( _socket != null ) {
						_socket.Close();
						_socket = null;
					}
					if( ! Canceled ) {
						Canceled = true;
						_iConnection.Stopped( this, _ClientReference, true, "Watchdog time-out" );
						if( _itfStopped != null ) {
							_itfStopped.Stopped( this, true, "Watchdog time-out" );
						}
						_iConnection = null;
					}
				}
			}
		}

		private void SendWatchdogAlarm() {
		}

		private void ResetWatchdogAlarm() {
		}

		private void SendIdentificationTest() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				SendBuffer(DataProtocolHeader.IdentificationTest);
			}
		}

		private void SendIdentificationTestResponse() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				SendBuffer(DataProtocolHeader.IdentificationTestResponse);
			}
		}

		/// <summary>
		/// Fills the shared message with this application's host name, name, instance and version,
		/// and encodes it. It then sends the header for the encoded size and the encoded bytes as
		/// two separate sends.
		/// </summary>
		private void SendIdentification() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				_IdentificationMessage.Clear();
				_IdentificationMessage.ieIdentification.Present = true;
				_IdentificationMessage.ieIdentification.sHostName = cynotor.ng.HostName;
				_IdentificationMessage.ieIdentification.sApplication = cynotor.ng.ApplicationName;
				_IdentificationMessage.ieIdentification.sInstance = cynotor.ng.ApplicationInstance;
				_IdentificationMessage.ieIdentification.iInstance = cynotor.ng.ApplicationInstanceNumber;
				_IdentificationMessage.ieIdentification.sVersion = cynotor.ng.ApplicationVersion;
				cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter( Cynotor.Ng.LogTrace.Activity.TcpConnection, "IdentificationMessage", _IdentificationMessage.ToString());
				_IdentificationMessage.Encode();

				SendBuffer(DataProtocolHeader.Identification(_DataProtocol, _IdentificationMessage.EncodedBufferSize), _HeaderSize);
				SendBuffer(_IdentificationMessage.EncodedBuffer, _IdentificationMessage.EncodedBufferSize);
				identificationSent = true;
			}
		}

		private void SendWatchdog() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				SendBuffer(DataProtocolHeader.WatchdogRequest);
			}
		}

		/// <summary>
		/// On failure the connection is torn down with error true and the socket error text,
		/// reported only if it was not already cancelled. In both cases the event args go back to
		/// the pool, so e must not be used after Push.
		/// </summary>
		private void _sendEventArg_Completed(object sender, System.Net.Sockets.SocketAsyncEventArgs e) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				cynotor.ng.logtrace.FwTraceFunctionParameter( Cynotor.Ng.LogTrace.Activity.TcpConnection, "SocketError", e.SocketError);
				if( e.SocketError != System.Net.Sockets.SocketError.Success ) {
					StopWatchdogTimerIfItIsRunning();
					if( !Canceled ) {
						Canceled = true;
						_iConnection.Stopped( this, _ClientReference, true, e.SocketError.ToString() );
						if( _itfStopped != null ) {
							_itfStopped.Stopped( this, true, e.SocketError.ToString() );
						}
						_iConnection = null;
					}
					if(_socket != null ) {
						if( _socket.Connected ) _socket.Close();
						_socket = null;
					}
				}

				SocketAsyncEventArgsPool.Instance.Push(e);
			}
		}

		/// <summary>
		/// Handles three outcomes. If bytes arrived, they are decoded or passed on and the next
		/// receive is posted. Zero bytes with Success means the peer closed its side, reported with
		/// error false and empty text. A socket error is reported with error true and its
		/// SocketError name.
		/// </summary>
		private void _receiveEventArg_Completed(object sender, System.Net.Sockets.SocketAsyncEventArgs e) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				CurrentConnectionInstance = this;

				cynotor.ng.logtrace.FwTraceFunctionParameter( Cynotor.Ng.LogTrace.Activity.TcpConnection, "e.SocketError     ", e.SocketError);

				if( e.SocketError == System.Net.Sockets.SocketError.Success ) {
					cynotor.ng.logtrace.FwTraceFunctionParameter( Cynotor.Ng.LogTrace.Activity.TcpConnection, "e.BytesTransferred", e.BytesTransferred);

					if( e.BytesTransferred > 0 ) {
						// Set even on a cancelled connection, so the watchdog still counts it as
						// activity.
						_DataReceived = true;
						if( Canceled == false ) {
							if( _DataProtocol == DataProtocol.Cynotor || _DataProtocol == DataProtocol.Tpkt || _DataProtocol == DataProtocol.TwoByteLength || _DataProtocol == DataProtocol.ThreeByteLength ) {
								_DataProcessor.Decode(e.Buffer, 0, e.BytesTransferred);
							} else {
								_iConnection.Data(this, _ClientReference, e.Buffer, 0, e.BytesTransferred);
							}
							// Checked again because handling the data can cancel this connection,
							// for example through a callback that calls Cancel; posting another
							// receive then would use a socket that is already closed and null.
							if( Canceled == false ) {
								StartReceivingData();
							} else {
								cynotor.ng.logtrace.FwTrace(LogTrace.Activity.TcpConnection, "Connection canceled as a result of received data");
							}
						} else {
							cynotor.ng.logtrace.FwTrace(LogTrace.Activity.TcpConnection, "Connection already canceled");
						}
					} else {
						StopWatchdogTimerIfItIsRunning();
						if( ! Canceled ) {
							Canceled = true;
							_iConnection.Stopped( this, _ClientReference, false, "" );
							if( _itfStopped != null ) {
								_itfStopped.Stopped( this, false, "" );
							}
							_iConnection = null;
						}
						if(_socket != null ) {
							if( _socket.Connected ) _socket.Close();
							_socket = null;
						}
					}
				} else {
					StopWatchdogTimerIfItIsRunning();
					if( !Canceled ) {
						Canceled = true;
						_iConnection.Stopped( this, _ClientReference, true, e.SocketError.ToString() );
						if( _itfStopped != null ) {
							_itfStopped.Stopped( this, true, e.SocketError.ToString() );
						}
						_iConnection = null;
					}
					if(_socket != null ) {
						if( _socket.Connected ) _socket.Close();
						_socket = null;
					}
				}

				// The args and their buffer return to the pool only after Decode and Data, which
				// are called synchronously with e.Buffer, have finished.
				SocketAsyncEventArgsPool.Instance.Push(e);
				CurrentConnectionInstance = null;
			}
		}

		private void StartReceivingData() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				// Each call takes fresh args with an 8192-byte buffer from the pool. The
				// completion handler posts the next receive, so receives form a chain with one
				// posted after each completion.
				System.Net.Sockets.SocketAsyncEventArgs socketAsyncEventArgsReceive = SocketAsyncEventArgsPool.Instance.Pop(this, LogTrace.Activity.TcpConnection, _receiveEventArg_Completed, 8192);
				// ReceiveAsync returns false when it completed synchronously. In that case the
				// completion event does not fire, so the handler is queued on a pool thread under
				// the shared lock; handling it inline would chain receives on one stack.
				if(!_socket.ReceiveAsync(socketAsyncEventArgsReceive)) {
					SocketAsyncEventArgsPool.Instance.CompletedSynchronously(socketAsyncEventArgsReceive);
				}
			}
		}

		/// <summary>
		/// A peer that sends IdentificationTest speaks identification, so the endpoint is marked
		/// Supported, then gets the test response and this side's identification.
		/// </summary>
		private void HandleIdentificationTest() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.Instance.Set( _RemoteEndpoint, Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.SupportedEnum.Supported );
				SendIdentificationTestResponse();
				SendIdentification();
			}
		}

		/// <summary>
		/// A test response may carry the peer's identification as payload. When count is positive
		/// it is handled first; then the endpoint is marked Supported and this side sends its
		/// identification.
		/// </summary>
		private void HandleIdentificationTestResponse(byte[] data, int offset, int count) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				if( count > 0) {
					HandleIdentification(data, offset, count);
				}
				Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.Instance.Set( _RemoteEndpoint, Cynotor.Ng.Connections.Private.IdentifcationSupportedEndpointList.SupportedEnum.Supported );
				SendIdentification();
			}
		}

		/// <summary>
		/// A message that fails to decode, or lacks the Identification element, is reported through
		/// guard and dropped without further effect on the connection.
		/// </summary>
		private void HandleIdentification( byte[] Data, int Offset, int Count ) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				if(!_IdentificationMessage.Decode( Data, Offset, Count ) ) {
					cynotor.ng.guard.SendMailToProgrammer( "Undecodable IdentificationMessage received from endpoint {0}", _RemoteEndpoint );
					return;
				}
				cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter( Cynotor.Ng.LogTrace.Activity.TcpConnection, "IdentificationMessage", _IdentificationMessage.ToString() );
				if( !_IdentificationMessage.ieIdentification.Present ) {
					cynotor.ng.guard.SendMailToProgrammer( "Missing mandatory IE Identification in IdentificationMessage received from endpoint {0}", _RemoteEndpoint );
					return;
				}
				SetIdentification( _IdentificationMessage );
				if( !identificationSent ) {
					SendIdentification();
				}
			}
		}

		private void SetIdentification( Cynotor.Ng.Connections.Private.IdentificationMessage identification ) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
			}
		}

		private void HandleWatchdogDisable() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				StopWatchdogTimerIfItIsRunning();
			}
		}

		/// <summary>
		/// Answers every WatchdogRequest immediately, whether or not the local timer is running.
		/// </summary>
		private void HandleWatchdogRequest() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				SendBuffer( DataProtocolHeader.WatchdogResponse );
			}
		}

		private void HandleWatchdogResponse() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				_WatchdogResponseReceived = true;
			}
		}

		private void StopWatchdogTimerIfItIsRunning() {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				if( _SystemReferenceWatchdogTimer != null ) {
					// The ref overload clears the handle, so later calls skip the cancel.
					cynotor.ng.timersv2.Cancel( ref _SystemReferenceWatchdogTimer );
				}
				ResetWatchdogAlarm();
			}
		}

		/// <summary>
		/// A decoder error only shuts the socket down through Stop; the teardown and Stopped
		/// callbacks then come from the completion handlers.
		/// </summary>
		void IDataProcessor.Error(string description) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				cynotor.ng.logtrace.Log("Disconnecting remote:{0} because data processor encountered error:{1}" , RemoteEndPoint, description);
				Stop();
			}
		}

		/// <summary>
		/// Entry point for each message the StreamDecoder decodes. Message types not listed are
		/// ignored, nothing is dispatched after cancellation, and only Data messages reach the
		/// IConnection.
		/// </summary>
		void IDataProcessor.Data(DataProtocolHeader.EMessageType messageType, byte[] data, int offset, int count) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				cynotor.ng.logtrace.FwTraceFunctionParameter( LogTrace.Activity.TcpConnection, "messagetype", messageType);
				cynotor.ng.logtrace.FwTraceFunctionParameter( LogTrace.Activity.TcpConnection, "offset     ", offset);
				cynotor.ng.logtrace.FwTraceFunctionParameter( LogTrace.Activity.TcpConnection, "count      ", count);
				if( !Canceled ) {
					switch( messageType ) {
					case DataProtocolHeader.EMessageType.WatchdogDisable: HandleWatchdogDisable(); break;
					case DataProtocolHeader.EMessageType.WatchdogRequest:	HandleWatchdogRequest(); break;
					case DataProtocolHeader.EMessageType.WatchdogResponse: HandleWatchdogResponse(); break;
					case DataProtocolHeader.EMessageType.IdentificationTest: HandleIdentificationTest(); break;
					case DataProtocolHeader.EMessageType.IdentificationTestResponse: HandleIdentificationTestResponse(data, offset, count); break;
					case DataProtocolHeader.EMessageType.Identification: HandleIdentification(data, offset, count); break;
					case DataProtocolHeader.EMessageType.Data: _iConnection.Data(this, _ClientReference, data, offset, count); break;
					}
				} else {
					cynotor.ng.logtrace.FwTrace( LogTrace.Activity.TcpConnection, "Connection was already cancelled.");
				}
			}
		}

		internal void SendBuffer(byte[] data) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				SendBuffer(data, data.Length);
			}
		}

		/// <summary>
		/// With a null socket the data is logged and dropped. When SendAsync returns false it has
		/// finished synchronously without raising Completed, so the handler is run on a pool thread
		/// under the shared synchronization lock.
		/// </summary>
		internal void SendBuffer(byte[] data, int count) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				cynotor.ng.logtrace.FwTraceFunctionParameter( LogTrace.Activity.TcpConnection, "count", count);
				if( _socket != null ) {
					System.Net.Sockets.SocketAsyncEventArgs sendEventArg = SocketAsyncEventArgsPool.Instance.Pop(this, LogTrace.Activity.TcpConnection, _sendEventArg_Completed, data, count);
					if(!_socket.SendAsync(sendEventArg)) {
						cynotor.ng.threadpool.StartThread(string.Empty, (Cynotor.Ng.ThreadPool.ThreadPool.ThreadFunction)delegate() {
							lock(cynotor.ng.synchronization) {
								_sendEventArg_Completed(this, sendEventArg);
							}
						});
					}
				} else {
					cynotor.ng.logtrace.Log( "Huh, someone tries to send data over a non-existing socket" );
				}
			}
		}

		private void SendV1(byte[] data, int offset, int count) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				byte[] sendbuffer = new byte [ count + _HeaderSize];
				System.Buffer.BlockCopy(DataProtocolHeader.Message(_DataProtocol, count), 0, sendbuffer, 0, _HeaderSize);
				System.Buffer.BlockCopy(data, offset, sendbuffer, _HeaderSize, count);
				SendBuffer(sendbuffer, _HeaderSize + count);
			}
		}

		/// <summary>
		/// Frames outgoing application data. For Tpkt, Cynotor, TwoByteLength and ThreeByteLength,
		/// the header for count bytes goes out as its own send, followed by the payload. SendBuffer
		/// takes no offset, so a nonzero offset forces a copy of the slice. Example: Send(buf, 10,
		/// 100) on Tpkt sends a _HeaderSize-byte header announcing 100, then a new 100-byte array
		/// holding buf[10] to buf[109]. With a null socket nothing is sent.
		/// </summary>
		private void SendV2(byte[] data, int offset, int count) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				if( _socket != null ) {
					if( _DataProtocol == DataProtocol.Tpkt || _DataProtocol == DataProtocol.Cynotor || _DataProtocol == DataProtocol.TwoByteLength || _DataProtocol == DataProtocol.ThreeByteLength ) SendBuffer(DataProtocolHeader.Message(_DataProtocol, count), _HeaderSize);
					if(offset > 0) {
						byte[] sendbuffer = new byte [ count ];
						System.Buffer.BlockCopy(data, offset, sendbuffer, 0, count);
						SendBuffer(sendbuffer, count);
					} else {
						SendBuffer(data, count);
					}
				}
			}
		}

		public System.Net.EndPoint LocalEndPoint {
			get{return _LocalEndpoint;}
		}

		public System.Net.EndPoint RemoteEndPoint {
			get{return _RemoteEndpoint;}
		}
		#endregion
	}
}

namespace Cynotor.Ng.Connections.Tcp.Private {
	/// <summary>
	/// Bundles the TCP connection and client singletons into one object, reachable only through
	/// Instance because the constructor is private.
	/// </summary>
	public class Tcp {
		public Cynotor.Ng.Connections.Tcp.Connection connection = ConnectionImplementation.Instance;
		public Cynotor.Ng.Connections.Tcp.Client client = ClientImplementation.Instance;

		private Tcp() {}
		internal static readonly Tcp Instance = new Tcp();
	}
}
