/*
 * Multiplexes a control stream and up to 255 numbered sessions (channels 1 to 255) over one proxy
 * connection, framing every outgoing unit with a leading header byte and parsing incoming bytes by
 * the same rule. The tx methods claim a free channel, send a control message with header 0 and
 * mark the channel active. The proxy's replies come back through rxDecodeFromProxy, which buffers
 * partial input, splits it into frames and hands control frames to handleProxyMessage, TCP channel
 * frames to handleSessionMessage and RTP frames straight to the context. Channel states and the
 * channelsInUse count are shared by both paths: start calls raise the count, proxy end, refusal
 * and failure replies lower it, and the context is told when it reaches zero. Message objects and
 * both buffers are single reused instances with no locking, so every call reads and overwrites the
 * same objects.
 */
using System;
using System.Linq;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp
{
	/// <summary>
	/// Holds all per-connection protocol state; the VtpPrivate context receives every event decoded
	/// from the proxy.
	/// </summary>
	public class VtpClientProtocol
	{
		/// <summary>
		/// Header byte 0 marks a control frame; channel numbers start at 1 so they never collide
		/// with it.
		/// </summary>
		private const short VTP_MESSAGE = 0;
		/// <summary>
		/// Largest piece sendMessage passes to Send in one call, and the starting size of both
		/// buffers; bigger frames are split.
		/// </summary>
		private const int MAX_LENGTH = 16384;

		private VtpPrivate context;
		/// <summary>
		/// Index i holds channel number i+1, so valid channel numbers are 1 to 255, the nonzero
		/// values a header byte can carry.
		/// </summary>
		private ChannelInfo[] channels = new ChannelInfo[255];
		/// <summary>
		/// Index where getFreeChannel starts its round-robin search; it is left on the channel last
		/// handed out.
		/// </summary>
		private short huntId = 0;
		/// <summary>
		/// Channels claimed by a start call and not yet released by a proxy reply;
		/// proxyConnectionLost resets it to zero.
		/// </summary>
		private int channelsInUse = 0;

		/// <summary>
		/// Reused for every outgoing control message; each sender clears it before filling it.
		/// </summary>
		VtpClientMessage txMessage = new VtpClientMessage();
		/// <summary>
		/// Decode target for control frames; its content holds only until the next control frame is
		/// decoded.
		/// </summary>
		VtpClientMessage rxMessage = new VtpClientMessage();

		/// <summary>
		/// Shared by sendSessionData and sendEndPointDataAck, both of which clear it before filling
		/// it.
		/// </summary>
		VtpSessionMessage txSessionMessage = new VtpSessionMessage();
		VtpSessionMessage rxSessionMessage = new VtpSessionMessage();

		/// <summary>
		/// Shared by sendMessage and both RTP send methods; sendMessage replaces it with a larger
		/// array when a frame does not fit.
		/// </summary>
		byte[] sendBuffer = new byte[MAX_LENGTH];
		/// <summary>
		/// Received bytes not yet consumed, with bytesInBuffer counting the valid prefix; it grows
		/// to fit input and is set to null when a control frame consumes it exactly.
		/// </summary>
		byte[] recvBuffer = new byte[MAX_LENGTH];
		int bytesInBuffer = 0;

		public VtpClientProtocol(VtpPrivate context)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				this.context = context;

				// Channel numbers are offset by one so that 0 stays reserved for VTP_MESSAGE.
				for (short i = 0; i < channels.Count(); i++)
				{
					channels[i] = new ChannelInfo((short)(i + 1));
				}
			}
		}

		/// <summary>
		/// Frees every channel without notifying the context per channel and without calling
		/// noMoreActiveSessions.
		/// </summary>
		public void proxyConnectionLost()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Setting state of {0} channels", channels.Count());

                for (int i=0; i < channels.Count(); i++)
				{
					channels[i].State = ChannelInfo.StateEnum.STATE_FREE;
				}
				channelsInUse = 0;
				// Bytes of the lost connection must not prefix the next one's stream.
				clearByteByffer();
			}
		}

		/// <summary>
		/// Only resets the count; the array keeps its size and old content, which later writes
		/// overwrite.
		/// </summary>
		void clearByteByffer()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				bytesInBuffer = 0;
			}
		}

		/// <summary>
		/// Maps a 1-based channel number to its entry, e.g. 1 gives channels[0] and 255 gives
		/// channels[254]; 0, negatives and values above 255 are logged and give null.
		/// </summary>
		ChannelInfo getChannel(int channel)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				if (channel < 1 || channel > channels.Length)
				{
                    cynotor.ng.logtrace.Log("Invalid channel number {0}", channel);
					return null;
				}

				return channels[channel - 1];
			}
		}

		public bool sessionsActive()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// True while any claimed channel still waits for the proxy to release it.
				return channelsInUse > 0;
			}
		}

		/// <summary>
		/// Acknowledges a TCP session frame by its full framed size, header and length field
		/// included, so a 100-byte message is acked as 105. It is sent with the channel's own
		/// number as header.
		/// </summary>
		void sendEndPointDataAck(ChannelInfo channel, int size)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				txSessionMessage.Clear();

				txSessionMessage.ieMessageType.Present = true;
				txSessionMessage.ieMessageType.m_eMessageType = VtpSessionMessage.MessageType.EMessageType.EndPointDataAck;

				txSessionMessage.ieEndPointAckSize.Present = true;
				txSessionMessage.ieEndPointAckSize.size = size;

				sendMessage(txSessionMessage, channel.Channel, channel.ConnectionReference);
			}
		}

		/// <summary>
		/// Appends length bytes of input to the pending buffer, then parses one frame from its
		/// start; if bytes remain after it, they are moved to the front and the method calls itself
		/// with length 0 to parse the next, so one call can process many frames. An incomplete
		/// frame stays buffered until more input arrives. The first byte picks the framing: 0 is a
		/// control frame, any other value is a channel number whose type decides the layout.
		/// </summary>
		public void rxDecodeFromProxy(object connectionReference, byte[] buffer, int length)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "length       ", length);

                if (length > 0)
				{
					// Grows to exactly the needed size and keeps the pending bytes; e.g. a
					// 16384-byte array with 16000 pending and 1000 arriving becomes a 17000-byte
					// array.
					if (recvBuffer == null || recvBuffer.Length < bytesInBuffer + length)
					{
						byte[] grown = new byte[bytesInBuffer + length];

						if (recvBuffer != null)
						{
							Buffer.BlockCopy(recvBuffer, 0, grown, 0, bytesInBuffer);
						}

						recvBuffer = grown;
					}

					Buffer.BlockCopy(buffer, 0, recvBuffer, bytesInBuffer, length);

					bytesInBuffer += length;
				}

				// Also reached from the recursive calls with length 0, which only parse what is
				// already buffered.
				if (bytesInBuffer > 0)
				{
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "recvBuffer[0]", recvBuffer[0]);

					if (recvBuffer[0] == VTP_MESSAGE)
					{
						using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
						{
							// Control frame: 1 header byte, a 4-byte length, then the encoded
							// message; nothing happens until the length field and then the whole
							// message have arrived.
							if (bytesInBuffer >= 1 + 4)
							{
								// The length is read at offset 1 and passed through
								// IpAddress.ReverseEndiannessIfNeccessary; sendMessage writes it
								// most significant byte first.
								uint messageLength = IpAddress.ReverseEndiannessIfNeccessary(BitConverter.ToUInt32(recvBuffer, 1));

								// Summed as long so a very large length cannot overflow the
								// comparison.
								if (bytesInBuffer >= 1 + 4 + (long)messageLength)
								{
									// The message is handled before the leftover shift because the
									// recursive call reuses both rxMessage and recvBuffer; a frame
									// that fails to decode is still consumed so the stream stays
									// aligned.
									if (rxMessage.Decode(recvBuffer, 1 + 4, (int)messageLength))
									{
                                        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Received VTP Message:\n{0}", new object[] { rxMessage.ToString() } );

                                        handleProxyMessage(connectionReference, rxMessage);
									}

									// E.g. 30 bytes buffered with a 20-byte message: the frame
									// spans 25 bytes and the last 5 move to the front before
									// parsing again.
									if (bytesInBuffer > 1 + 4 + (long)messageLength)
									{
										byte[] remains = new byte[bytesInBuffer - (1 + 4 + messageLength)];

										Buffer.BlockCopy(recvBuffer, 1 + 4 + (int)messageLength, remains, 0, remains.Count());

										clearByteByffer();

										Buffer.BlockCopy(remains, 0, recvBuffer, 0, remains.Count());

										bytesInBuffer = remains.Count();
										rxDecodeFromProxy(connectionReference, null, 0);
									}
									else
									{
										// Frame consumed exactly: the buffer is dropped and the
										// growth step allocates a new one on the next input.
										recvBuffer = null;
										bytesInBuffer = 0;
									}
								}
							}
						}
					}
					else
					{
						ChannelInfo channel = getChannel((int)recvBuffer[0]);
                        cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(Activity.Vtp, "channel      ", channel);

						// Bytes on a free channel cannot be framed, so all pending input,
						// including any frames behind them, is discarded.
						if (channel.State == ChannelInfo.StateEnum.STATE_FREE)
						{
							using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
							{
                                cynotor.ng.logtrace.Log("Received message on free channel. Weird.");
								clearByteByffer();
							}
						}
						else
						{
							switch (channel.Type)
							{
								case ChannelInfo.ChannelTypeEnum.TYPE_TCP:
									{
										using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
										{
											// TCP session frames use the control frame layout,
											// with the channel number as header and a session
											// message as body.
											if (bytesInBuffer >= 1 + 4)
											{
												uint messageLength = IpAddress.ReverseEndiannessIfNeccessary(BitConverter.ToUInt32(recvBuffer, 1));

												if (bytesInBuffer >= 1 + 4 + (long)messageLength)
												{
													// The ack goes out before decoding, so the proxy is
													// acknowledged even for a frame that fails to
													// decode.
													sendEndPointDataAck(channel, 1 + 4 + (int)messageLength);

													if (rxSessionMessage.Decode(recvBuffer, 1 + 4, (int)messageLength))
													{
                                                        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Received VTP Session Message:\n{0}", new object[] { rxSessionMessage.ToString() });

                                                        handleSessionMessage(channel, rxSessionMessage);
													}

													if (bytesInBuffer > 1 + 4 + (long)messageLength)
													{
														byte[] remains = new byte[bytesInBuffer - (1 + 4 + messageLength)];

														Buffer.BlockCopy(recvBuffer, 1 + 4 + (int)messageLength, remains, 0, remains.Count());

														clearByteByffer();

														Buffer.BlockCopy(remains, 0, recvBuffer, 0, remains.Count());

														bytesInBuffer = remains.Count();
														rxDecodeFromProxy(connectionReference, null, 0);
													}
													else
													{
														clearByteByffer();
													}
												}
											}
										}

										break;
									}

								case ChannelInfo.ChannelTypeEnum.TYPE_RTP:
									{
										// Fixed-size RTP frame: channel byte, one sequence byte,
										// then exactly the payloadSize set at session start; e.g.
										// payloadSize 160 needs 162 bytes.
										if (bytesInBuffer >= 2 + channel.rtp.payloadSize)
										{
											byte sequence = recvBuffer[1];
											// The one-byte sequence becomes a running count. E.g.
											// previous 250 and new 3 give -247, below -128, so the
											// wrap branch yields 3+256-250 = 9; a step back from
											// 10 to 5 gives -5, taken as 5.
											short sequenceDiff = (short)(sequence - channel.rtp.previousSequence);

											// check for a wrapped synchroPacket
											if (sequenceDiff < -128)
											{
												sequenceDiff = (short)(sequence + 256 - channel.rtp.previousSequence);
											}

											// check for a "Crazy" packet (synchroPacket missed)
											if (sequenceDiff < 0) sequenceDiff = (short)(-sequenceDiff);

											// emulatedSequence only moves forward, and the
											// timestamp advances samplesPerFrame per step, e.g. 9
											// steps at 160 samples add 1440.
											channel.rtp.emulatedSequence += sequenceDiff;
											channel.rtp.previousSequence = sequence;

											int emulatedSequenceDiff = channel.rtp.emulatedSequence - channel.rtp.previousEmulatedSequence;
											channel.rtp.emulatedTimestamp += channel.rtp.samplesPerFrame * emulatedSequenceDiff;
											channel.rtp.previousEmulatedSequence = channel.rtp.emulatedSequence;

											// The payload starts at offset 2 of recvBuffer, which
											// is shifted and overwritten after the context
											// returns.
											context.vtpSessionRtpData(channel, recvBuffer, 2, channel.rtp.payloadSize, channel.rtp.emulatedSequence, channel.rtp.emulatedTimestamp);

											if (bytesInBuffer > 2 + channel.rtp.payloadSize)
											{
												byte[] remains = new byte[bytesInBuffer - (channel.rtp.payloadSize + 2)];

												Buffer.BlockCopy(recvBuffer, channel.rtp.payloadSize + 2, remains, 0, remains.Count());

												clearByteByffer();

												Buffer.BlockCopy(remains, 0, recvBuffer, 0, remains.Count());

												bytesInBuffer = remains.Count();
												rxDecodeFromProxy(connectionReference, null, 0);
											}
											else
											{
												clearByteByffer();
											}
										}

										break;
									}

								case ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD:
									{
										if (bytesInBuffer >= 4)
										{
											// Variable-size RTP frame: channel byte, sequence
											// byte, a 2-byte length with the high byte first, then
											// the payload; e.g. bytes 0x01 0x40 give 320, so the
											// frame needs 324 bytes.
											int rtpSize = ((recvBuffer[2] & 0xFF) << 8) + (recvBuffer[3] & 0xFF);

											if (bytesInBuffer >= rtpSize + 4)
											{
												byte sequence = recvBuffer[1];
												// Same sequence and timestamp emulation as the
												// fixed-size case.
												short sequenceDiff = (short)(sequence - channel.rtp.previousSequence);

												// check for a wrapped synchroPacket
												if (sequenceDiff < -128)
												{
													sequenceDiff = (short)(sequence + 256 - channel.rtp.previousSequence);
												}

												// check for a "Crazy" packet (synchroPacket missed)
												if (sequenceDiff < 0) sequenceDiff = (short)(-sequenceDiff);

												channel.rtp.emulatedSequence += sequenceDiff;
												channel.rtp.previousSequence = sequence;

												int emulatedSequenceDiff = channel.rtp.emulatedSequence - channel.rtp.previousEmulatedSequence;
												channel.rtp.emulatedTimestamp += channel.rtp.samplesPerFrame * emulatedSequenceDiff;
												channel.rtp.previousEmulatedSequence = channel.rtp.emulatedSequence;

												// The payload starts after the 4-byte header and is
												// rtpSize bytes long.
												context.vtpSessionRtpData(channel, recvBuffer, 4, rtpSize, channel.rtp.emulatedSequence, channel.rtp.emulatedTimestamp);

												if (bytesInBuffer > rtpSize + 4)
												{
													byte[] remains = new byte[bytesInBuffer - (rtpSize + 4)];

													Buffer.BlockCopy(recvBuffer, rtpSize + 4, remains, 0, remains.Count());

													clearByteByffer();

													Buffer.BlockCopy(remains, 0, recvBuffer, 0, remains.Count());

													bytesInBuffer = remains.Count();
													rxDecodeFromProxy(connectionReference, null, 0);
												}
												else
												{
													clearByteByffer();
												}
											}
										}

										break;
									}
							}
						}
					}
				}
				else
				{
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "No bytes in buffer");
				}
			}
		}

		/// <summary>
		/// Called once for each proxy reply that releases a claimed channel; the context hears
		/// noMoreActiveSessions only on the step that reaches zero.
		/// </summary>
		void decrementAndNotifyLast()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				channelsInUse--;

				if (channelsInUse == 0)
				{
					context.noMoreActiveSessions();
				}
				else
				{
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "{0} active channels remaining", channelsInUse);
                }
			}
		}

		/// <summary>
		/// Acts on a decoded control message. Messages naming a channel are looked up by session
		/// number and dropped when the number is out of range, and each branch then reacts
		/// according to the channel's state.
		/// </summary>
		void handleProxyMessage(object connectionReference, VtpClientMessage message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				if (message.ieMessageType.Present == true)
				{
					switch (message.ieMessageType.m_eMessageType.Value)
					{
						case VtpClientMessage.MessageType.EMessageType.EndSession:
							{
								if (message.ieSessionNumber.Present == true)
								{
									ChannelInfo channel = getChannel(message.ieSessionNumber.sessionNumber.Value);

									if (channel == null)
									{
										break;
									}

									// Active means the proxy ended the session, so the context is
									// told and EndSession is echoed back; WAIT_ON_END_REQUESTED
									// means this side already sent EndSession, so the context is
									// told but nothing is sent; WAIT_ON_END_CANCELLED only
									// releases the count.
									switch (channel.State)
									{
										case ChannelInfo.StateEnum.STATE_ACTIVE:
										case ChannelInfo.StateEnum.STATE_WAIT_ON_END_REQUESTED:
											// Defaults used when no reason IE is present; the same
											// code and text are echoed back to the proxy.
											int reasonCode = 0;
											string reason = "Proxy issued or forwarded end session";

											if (message.ieEndSessionReason.Present == true)
											{
												reasonCode = message.ieEndSessionReason.reasonCode.Value;
												reason = message.ieEndSessionReason.reason.Value;
											}

											context.vtpSessionEndedFromProxy(channel, reasonCode, reason);

											// The count drops before the echo is sent, so
											// noMoreActiveSessions can run before the EndSession
											// answer goes out.
											decrementAndNotifyLast();

											if (channel.State == ChannelInfo.StateEnum.STATE_ACTIVE)
											{
												txMessage.Clear();

												txMessage.ieMessageType.Present = true;
												txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.EndSession;

												txMessage.ieSessionNumber.Present = true;
												txMessage.ieSessionNumber.sessionNumber = channel.Channel;

												txMessage.ieEndSessionReason.Present = true;
												txMessage.ieEndSessionReason.reasonCode = reasonCode;
												txMessage.ieEndSessionReason.reason = reason;

												sendMessage(txMessage, VTP_MESSAGE, connectionReference);
											}

											break;

										case ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED:
											decrementAndNotifyLast();
											break;
									}

									// In every state, even a channel already free, the channel is
									// freed and vtpSessionEnded is called.
									channel.State = ChannelInfo.StateEnum.STATE_FREE;
									context.vtpSessionEnded(channel, "");
								}
								else
								{
                                    cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
								}

								break;
							}

						case VtpClientMessage.MessageType.EMessageType.SessionRefused:
							{
								if (message.ieSessionNumber.Present == true)
								{
									ChannelInfo channel = getChannel(message.ieSessionNumber.sessionNumber.Value);

									if (channel == null)
									{
										break;
									}

									// Only an active or stop-requested channel reports the refusal
									// to the context; a cancelled one just releases its count, and
									// in every state the channel is freed.
									switch (channel.State)
									{
										case ChannelInfo.StateEnum.STATE_ACTIVE:
										case ChannelInfo.StateEnum.STATE_WAIT_ON_END_REQUESTED:
											context.vtpSessionRefused(channel);
											decrementAndNotifyLast();
											break;

										case ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED:
											decrementAndNotifyLast();
											break;
									}
									channel.State = ChannelInfo.StateEnum.STATE_FREE;
								}
								else
								{
                                    cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
								}

								break;
							}

						case VtpClientMessage.MessageType.EMessageType.VtpTcpConnectionFailed:
							{
								if (message.ieSessionNumber.Present == true)
								{
									ChannelInfo channel = getChannel(message.ieSessionNumber.sessionNumber.Value);

									if (channel == null)
									{
										break;
									}

									switch (channel.State)
									{
										case ChannelInfo.StateEnum.STATE_ACTIVE:
										case ChannelInfo.StateEnum.STATE_WAIT_ON_END_REQUESTED:
											// The proxy's reason is passed on when present,
											// otherwise -1 with a fixed text.
											if (message.ieEndSessionReason.Present == true)
											{
												context.vtpSessionConnectFailed(channel, message.ieEndSessionReason.reasonCode.Value, message.ieEndSessionReason.reason.Value);
											}
											else
											{
												context.vtpSessionConnectFailed(channel, -1, "A connection could not be established");
											}

											decrementAndNotifyLast();
											break;

										case ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED:
											decrementAndNotifyLast();
											break;
									}
									channel.State = ChannelInfo.StateEnum.STATE_FREE;
								}
								else
								{
                                    cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
								}

								break;
							}

						case VtpClientMessage.MessageType.EMessageType.VtpTcpConnectionEstablished:
							{
								if (message.ieSessionNumber.Present == true)
								{
									ChannelInfo channel = getChannel(message.ieSessionNumber.sessionNumber.Value);

									if (channel == null)
									{
										break;
									}

									// Only notifies the context and leaves the channel state
									// unchanged; free and cancelled channels are ignored.
									switch (channel.State)
									{
										case ChannelInfo.StateEnum.STATE_ACTIVE:
										case ChannelInfo.StateEnum.STATE_WAIT_ON_END_REQUESTED:
											context.vtpSessionConnected(channel);
											break;
									}
								}
								else
								{
                                    cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
								}

								break;
							}

						case VtpClientMessage.MessageType.EMessageType.StopRequest:
							{
								if (message.ieSessionNumber.Present == true)
								{
									ChannelInfo channel = getChannel(message.ieSessionNumber.sessionNumber.Value);

									if (channel == null)
									{
										break;
									}

									// Same rule as establishment: active or stop-requested
									// channels notify the context and nothing changes state.
									switch (channel.State)
									{
										case ChannelInfo.StateEnum.STATE_ACTIVE:
										case ChannelInfo.StateEnum.STATE_WAIT_ON_END_REQUESTED:
											context.vtpSessionStopRequest(channel);
											break;
									}
								}
								else
								{
                                    cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
								}

								break;
							}

						case VtpClientMessage.MessageType.EMessageType.EchoDataResponse:
							{
								if (message.ieEchoData.Present == true)
								{
									context.echoDataResponse(message.ieEchoData.payload.Value, message.ieEchoData.payload.BufferLength);
								}
								else
								{
                                    cynotor.ng.logtrace.Log("Missing IE: EchoData");
								}

								break;
							}

						case VtpClientMessage.MessageType.EMessageType.PreferredWanUpdate:
							{
								if (message.iePreferredWan.Present == true)
								{
									context.reportPreferredWanUpdate(message.iePreferredWan.preferredWan.Value);
								}
								else
								{
                                    cynotor.ng.logtrace.Log("Missing IE: PreeferredWan");
								}

								break;
							}

						// Carries no IEs and is passed straight to the context.
						case VtpClientMessage.MessageType.EMessageType.ShutdownRequest:
							context.reportShutdownRequested();
							break;
					}
				}
				else
				{
                    cynotor.ng.logtrace.Log("Missing IE: MessageType");
				}
			}
		}

		/// <summary>
		/// Only EndPointData is acted on; other session message types, and messages without a type,
		/// are dropped without logging.
		/// </summary>
		void handleSessionMessage(ChannelInfo channel, VtpSessionMessage message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				if (message.ieMessageType.Present == true)
				{
					switch (message.ieMessageType.m_eMessageType.Value)
					{
						case VtpSessionMessage.MessageType.EMessageType.EndPointData:
							{
								if (message.ieEndPointData.Present == true)
								{
									context.sessionData(channel, message.ieEndPointData.binData.Value, message.ieEndPointData.binData.BufferLength);
								}
								else
								{
                                    cynotor.ng.logtrace.Log("Missing IE: EndPointData");
								}
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Frames an encoded message as one header byte, a 4-byte length written most significant
		/// byte first, and the message body, then writes it to the connection.
		/// </summary>
		void sendMessage(CMessage message, short vtpHeader, object connectionReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				message.Encode();

				int size = 5 + message.EncodedBufferSize;
				int payloadsize;

				// Doubles from the current size until the frame fits, e.g. 16384 with a 40000-byte
				// frame becomes 65536; the buffer never shrinks.
				if (size > sendBuffer.Count())
				{
					int tempsize = sendBuffer.Count();

					while (tempsize < size)
					{
						tempsize = tempsize * 2;
					}

					sendBuffer = new byte[tempsize];
				}

				payloadsize = message.EncodedBufferSize;

				sendBuffer[0] = (byte)vtpHeader;
				sendBuffer[1] = (byte)(payloadsize >>> 24);
				sendBuffer[2] = (byte)(payloadsize >>> 16);
				sendBuffer[3] = (byte)(payloadsize >>> 8);
				sendBuffer[4] = (byte)payloadsize;

				Array.Copy(message.EncodedBuffer, 0, sendBuffer, 5, payloadsize);

				cynotor.ng.logtrace.FwTrace(Activity.Vtp, "VTP Header {0}", new object[] { vtpHeader } );
				cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Message ({0} bytes)\n{1}", new object[] {payloadsize, message.ToString() } );

				// Frames above MAX_LENGTH go out in MAX_LENGTH pieces; e.g. 40000 bytes are sent
				// as 16384, 16384 and 7232 from offsets 0, 16384 and 32768.
				if (size > VtpClientProtocol.MAX_LENGTH)
				{
					int bytecount = 0;

					while (bytecount < size)
					{
						if (bytecount + VtpClientProtocol.MAX_LENGTH < size)
						{
							cynotor.ng.connections.ssl.connection.Send(connectionReference, sendBuffer, bytecount, VtpClientProtocol.MAX_LENGTH);
							bytecount = bytecount + VtpClientProtocol.MAX_LENGTH;
						}
						else
						{
							cynotor.ng.connections.ssl.connection.Send(connectionReference, sendBuffer, bytecount, (size - bytecount));
							bytecount = size;
						}
					}
				}
				else
				{
					cynotor.ng.connections.ssl.connection.Send(connectionReference, sendBuffer, 0, size);
				}
			}
		}

		/// <summary>
		/// channelReference must be a ChannelInfo; the message is encoded here and its bytes are
		/// then wrapped again as endpoint data by sendSessionData.
		/// </summary>
		public void sendSessionMessage(object channelReference, CMessage message, bool encryptionRequred)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Send SessionMessage on Channel: {0}\n{1}", new object[] { ((ChannelInfo)channelReference).Channel, message.ToString() });

                message.Encode();

				sendSessionData(channelReference, message.EncodedBuffer, message.EncodedBufferSize, encryptionRequred);
			}
		}

		/// <summary>
		/// Sends only on active TCP channels, otherwise logs and returns. The data is wrapped in an
		/// EndPointData or EncryptedEndPointData session message and framed with the channel's
		/// number as header.
		/// </summary>
		public void sendSessionData(object channelReference, byte[] buffer, int length, bool encryptionRequred)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				ChannelInfo channel = (ChannelInfo)channelReference;

                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Channel    = {0}", channel.Channel);
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Encryption = {0}", encryptionRequred);
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Length     = {0}", length);

                if (channel.State != ChannelInfo.StateEnum.STATE_ACTIVE)
				{
                    cynotor.ng.logtrace.Log("Trying to send message on a channel that is not active");
					return;
				}

				if (channel.Type != ChannelInfo.ChannelTypeEnum.TYPE_TCP)
				{
                    cynotor.ng.logtrace.Log("Trying to send message on a channel that isnt meant for signaling");
					return;
				}

				txSessionMessage.Clear();

				txSessionMessage.ieMessageType.Present = true;
				txSessionMessage.ieMessageType.m_eMessageType = encryptionRequred ? VtpSessionMessage.MessageType.EMessageType.EncryptedEndPointData : VtpSessionMessage.MessageType.EMessageType.EndPointData;

				txSessionMessage.ieEndPointData.Present = true;
				// Copied: the data may lie in the shared buffer the session message is encoded into
				// (the connection server's messages do).
				byte[] copy = new byte[length];
				Buffer.BlockCopy(buffer, 0, copy, 0, length);
				txSessionMessage.ieEndPointData.binData.Set(copy, length);

				sendMessage(txSessionMessage, channel.Channel, channel.ConnectionReference);
			}
		}

		/// <summary>
		/// Round-robin search from huntId, wrapping at 255; the loop checks the start entry plus up
		/// to 255 more, so every entry is seen before giving up. huntId stays on the returned
		/// entry, which the caller marks active, so the next search moves past it.
		/// </summary>
		ChannelInfo getFreeChannel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				short count = 255;

				// Hunt for a free channel
				while (channels[huntId].State != ChannelInfo.StateEnum.STATE_FREE && count > 0)
				{
					count--;
					huntId++;

					if (huntId == channels.Count()) huntId = 0;
				}

				if (channels[huntId].State != ChannelInfo.StateEnum.STATE_FREE)
				{
                    cynotor.ng.logtrace.Log("All channels in use");
					return null;
				}

                cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(Activity.Vtp, "channel", channels[huntId]);

                return channels[huntId];
			}
		}

		/// <summary>
		/// Sends a ClientIdentification control message; it claims no channel.
		/// </summary>
		public void txIdentify(object connectionReference, int majorVersion, int minorVersion, int build, string description)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				txMessage.Clear();
				txMessage.ieMessageType.Present = true;
				txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.ClientIdentification;
				txMessage.ieClientIdentification.Present = true;
				txMessage.ieClientIdentification.majorVersion = majorVersion;
				txMessage.ieClientIdentification.minorVersion = minorVersion;
				txMessage.ieClientIdentification.build = build;
				txMessage.ieClientIdentification.description = description;

				sendMessage(txMessage, VTP_MESSAGE, connectionReference);
			}
		}

		/// <summary>
		/// Claims a free channel, counts it, asks the proxy for a PasServerSession on it and marks
		/// it active TCP; returns null when all 255 are busy.
		/// </summary>
		public ChannelInfo txPasServerSessionStart(object connectionReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				ChannelInfo channel = getFreeChannel();

				if (channel != null)
				{
					channelsInUse++;

					txMessage.Clear();
					txMessage.ieMessageType.Present = true;
					txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.PasServerSessionRequest;

					txMessage.ieSessionNumber.Present = true;
					txMessage.ieSessionNumber.sessionNumber = channel.Channel;

					sendMessage(txMessage, VTP_MESSAGE, connectionReference);

					// The stored connection reference is what later sends, stops and acks on this
					// channel use.
					channel.State = ChannelInfo.StateEnum.STATE_ACTIVE;
					channel.Type = ChannelInfo.ChannelTypeEnum.TYPE_TCP;
					channel.ConnectionReference = connectionReference;

					return channel;
				}

				return null;
			}
		}

		/// <summary>
		/// Both public stop calls send EndSession; cancelling only sets a different wait state, so
		/// the proxy's reply frees the channel without reporting a proxy-side end or refusal to the
		/// context.
		/// </summary>
		public void txCancelSession(object channelReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				txStopSession(channelReference, true);
			}
		}

		public void txStopSession(object channelReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				txStopSession(channelReference, false);
			}
		}

		/// <summary>
		/// Only an active channel can be stopped; it stays claimed in a wait state until the
		/// proxy's EndSession, refusal or failure reply frees it and releases the count.
		/// </summary>
		void txStopSession(object channelReference, bool cancelled)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				ChannelInfo channel = (ChannelInfo)channelReference;

				if (channel.State != ChannelInfo.StateEnum.STATE_ACTIVE)
				{
                    cynotor.ng.logtrace.Log("Channel {0} is not active", channel.Channel);
					return;
				}

				channel.State = cancelled ? ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED : ChannelInfo.StateEnum.STATE_WAIT_ON_END_REQUESTED;

				txMessage.Clear();
				txMessage.ieMessageType.Present = true;
				txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.EndSession;

				txMessage.ieSessionNumber.Present = true;
				txMessage.ieSessionNumber.sessionNumber = channel.Channel;

				sendMessage(txMessage, VTP_MESSAGE, channel.ConnectionReference);
			}
		}

		/// <summary>
		/// The proxy's EchoDataResponse comes back through handleProxyMessage to
		/// context.echoDataResponse.
		/// </summary>
		public void txEchoRequest(object connectionReference, byte[] data, int length)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				txMessage.Clear();
				txMessage.ieMessageType.Present = true;
				txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.EchoDataRequest;

				txMessage.ieEchoData.Present = true;
				txMessage.ieEchoData.payload.Set(data, length);

				sendMessage(txMessage, VTP_MESSAGE, connectionReference);
			}
		}

		/// <summary>
		/// Claims a channel and sends the request type matching the channel type; only the
		/// variable-payload type adds session info, with fixed values.
		/// </summary>
		public ChannelInfo txSessionStart(object connectionReference, string address, uint port, ChannelInfo.ChannelTypeEnum type)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				ChannelInfo channel = getFreeChannel();

				if (channel != null)
				{
					channelsInUse++;

					txMessage.Clear();
					txMessage.ieMessageType.Present = true;

					switch (type)
					{
						case ChannelInfo.ChannelTypeEnum.TYPE_TCP:
							txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.VtpTcpSessionRequest;
							break;


						case ChannelInfo.ChannelTypeEnum.TYPE_RTP:
							txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.UdpRtpSessionRequest;
							break;

						case ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD:
							txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.UdpRtpVarPayloadSessionRequest;
							break;
					}


					txMessage.ieSessionNumber.Present = true;
					txMessage.ieSessionNumber.sessionNumber = channel.Channel;

					txMessage.ieDestinationAddress.Present = true;
					txMessage.ieDestinationAddress.address = address;
					txMessage.ieDestinationAddress.port = (int)port;

					if (type == ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD)
					{
						txMessage.ieRtpVarPayloadSessionInfo.Present = true;
						txMessage.ieRtpVarPayloadSessionInfo.payloadType = 114;
						// default to 20ms
						txMessage.ieRtpVarPayloadSessionInfo.samplesPerFrame = 160;
					}

					sendMessage(txMessage, VTP_MESSAGE, connectionReference);

					channel.State = ChannelInfo.StateEnum.STATE_ACTIVE;
					channel.Type = type;
					channel.ConnectionReference = connectionReference;

					return channel;
				}

				return null;
			}
		}

		/// <summary>
		/// Opens a fixed-size RTP channel. The payload size stored here sets how many bytes each
		/// received frame must have and the exact length txRtpSendData accepts; sequence and
		/// timestamp emulation start from zero.
		/// </summary>
		public ChannelInfo txSessionStartRtpRequest(object connectionReference, string address, int port, byte payloadType, int samplesPerFrame, int payloadSize)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				ChannelInfo channel = getFreeChannel();

				if (channel != null)
				{
					channelsInUse++;

					txMessage.Clear();
					txMessage.ieMessageType.Present = true;
					txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.UdpRtpSessionRequest;

					txMessage.ieSessionNumber.Present = true;
					txMessage.ieSessionNumber.sessionNumber = channel.Channel;

					txMessage.ieDestinationAddress.Present = true;
					txMessage.ieDestinationAddress.address = address;
					txMessage.ieDestinationAddress.port = port;

					txMessage.ieRtpSessionInfo.Present = true;
					txMessage.ieRtpSessionInfo.payloadType = payloadType;
					txMessage.ieRtpSessionInfo.frameSize = samplesPerFrame;
					txMessage.ieRtpSessionInfo.payloadSize = payloadSize;

					sendMessage(txMessage, VTP_MESSAGE, connectionReference);

					channel.State = ChannelInfo.StateEnum.STATE_ACTIVE;
					channel.Type = ChannelInfo.ChannelTypeEnum.TYPE_RTP;
					channel.ConnectionReference = connectionReference;

					channel.rtp.previousSequence = 0;
					channel.rtp.emulatedSequence = 0;
					channel.rtp.payloadSize = payloadSize;
					channel.rtp.samplesPerFrame = samplesPerFrame;
					channel.rtp.previousEmulatedSequence = 0;
					channel.rtp.emulatedTimestamp = 0;

					return channel;
				}

				return null;
			}
		}

		/// <summary>
		/// Like the fixed-size request, but no payload size is stored because each received frame
		/// carries its own length.
		/// </summary>
		public ChannelInfo txSessionStartRtpVarPayloadSessionRequest(object connectionReference, string address, int port, byte payloadType, int samplesPerFrame)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				ChannelInfo channel = getFreeChannel();

				if (channel != null)
				{
					channelsInUse++;

					txMessage.Clear();
					txMessage.ieMessageType.Present = true;
					txMessage.ieMessageType.m_eMessageType = VtpClientMessage.MessageType.EMessageType.UdpRtpVarPayloadSessionRequest;

					txMessage.ieSessionNumber.Present = true;
					txMessage.ieSessionNumber.sessionNumber = channel.Channel;

					txMessage.ieDestinationAddress.Present = true;
					txMessage.ieDestinationAddress.address = address;
					txMessage.ieDestinationAddress.port = port;

					txMessage.ieRtpVarPayloadSessionInfo.Present = true;
					txMessage.ieRtpVarPayloadSessionInfo.payloadType = payloadType;
					txMessage.ieRtpVarPayloadSessionInfo.samplesPerFrame = samplesPerFrame;

					sendMessage(txMessage, VTP_MESSAGE, connectionReference);

					channel.State = ChannelInfo.StateEnum.STATE_ACTIVE;
					channel.Type = ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD;
					channel.ConnectionReference = connectionReference;

					channel.rtp.previousSequence = 0;
					channel.rtp.emulatedSequence = 0;
					channel.rtp.samplesPerFrame = samplesPerFrame;
					channel.rtp.previousEmulatedSequence = 0;
					channel.rtp.emulatedTimestamp = 0;

					return channel;
				}

				return null;
			}
		}

		/// <summary>
		/// Sends one payload on an active fixed-size RTP channel; length must equal the channel's
		/// payloadSize. The frame is the channel byte followed by the payload, length+1 bytes in
		/// all.
		/// </summary>
		public void txRtpSendData(ChannelInfo channel, byte[] buffer, int offset, int length)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				if (channel.State != ChannelInfo.StateEnum.STATE_ACTIVE)
				{
                    cynotor.ng.logtrace.Log("Trying to send Rtp data on inactive channel: {0}", channel.Channel);
					return;
				}

				if (channel.Type != ChannelInfo.ChannelTypeEnum.TYPE_RTP)
				{
                    cynotor.ng.logtrace.Log("Trying to send Rtp data on non Rtp channel: {0} (is {1})", channel.Channel, channel.Type);
					return;
				}

				if (channel.rtp.payloadSize != length)
				{
                    cynotor.ng.logtrace.Log("Trying to send {0} bytes over Rtp channel with fixed length ({1} bytes)", length, channel.rtp.payloadSize);
					return;
				}

				for (int i = 0; i < 100; i++) sendBuffer[i] = 0;

				sendBuffer[0] = (byte)channel.Channel;
				Array.Copy(buffer, offset, sendBuffer, 1, length);

				// Traces as hex the bytes before offset, the payload, and then the framed bytes
				// about to be sent.
				string bef = BitConverter.ToString(buffer, 0, offset);
				string aft = BitConverter.ToString(buffer, offset, length);
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, bef + " " + aft);
                string sendB = BitConverter.ToString(sendBuffer, 0, length + 1);
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, sendB);

                cynotor.ng.connections.ssl.connection.Send(channel.ConnectionReference, sendBuffer, 0, length + 1);
			}
		}

		/// <summary>
		/// Sends one payload on an active variable-size RTP channel: channel byte, two length bytes
		/// with the low byte first, then the payload, length+3 bytes in all.
		/// </summary>
		public void txRtpVarPayloadSendData(ChannelInfo channel, byte[] buffer, int offset, int length)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				if (channel.State != ChannelInfo.StateEnum.STATE_ACTIVE)
				{
                    cynotor.ng.logtrace.Log("Trying to send RtpVarPayload on inactive channel: {0}", channel.Channel);
					return;
				}

				if (channel.Type != ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD)
				{
                    cynotor.ng.logtrace.Log("Trying to send RtpVarPayload on non RtpVarPayload channel: {0} (is {1})", channel.Channel, channel.Type);
					return;
				}

				sendBuffer[0] = (byte)channel.Channel;
				sendBuffer[1] = (byte)(length);
				sendBuffer[2] = (byte)(length >>> 8);

				Array.Copy(buffer, offset, sendBuffer, 3, length);

				cynotor.ng.connections.ssl.connection.Send(channel.ConnectionReference, sendBuffer, 0, length + 3);
			}
		}
	}
}
