/*
 * Connects the application's call-audio interface to a native media engine. A call runs in order:
 * Init starts the native environment with this object as its host, and StartCallAudio creates one
 * Media object, binds it to the caller's output interface and starts a repeating timer. From then
 * on, incoming RTP and RTCP packets are pushed into the media object. Outgoing packets, RTCP
 * reports and playout-quality readings come back through the IMedia and ITimers callbacks and go
 * out through the stored output interface. The shared synchronization object is taken both by the
 * native host lock and around outgoing packet delivery.
 */
using NativeAudio;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Cynotor.Ng.Codecs;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;
using Cynotor.Vccb;
using VoipCommonCodeBase.Extendable;
using static cynotor.ng;

namespace VoipCommonCodeBase.Extension
{
    using EAuthentication = Messages.AdditionalCallControlVoipBearerMessage.EncryptionV2.EAuthentication;
    using ECipher = Messages.AdditionalCallControlVoipBearerMessage.EncryptionV2.ECipher;
    using TCodec = VoipCommonCodeBase.Extendable.TCodec;


    public class AudioExtension : Audio, NativeAudio.IEnvironment, NativeAudio.IMedia, ITimers
    {
        /// <summary>
        /// The media object of the running call, or null when there is none; set by StartCallAudio
        /// and cleared by IMediaStopped only when the stopped media matches it.
        /// </summary>
        private Media _Media;
        /// <summary>
        /// Receiver for outgoing packets and call events; every forward to it is skipped while it
        /// is null.
        /// </summary>
        private IMediaOut _MediaOut;
        /// <summary>
        /// Handle of the repeating playout-quality timer; StopCallAudio cancels it when set.
        /// </summary>
        private object _SystemReferencePlayoutQualityTimer;

        bool Audio.Mute
        {
            get
            {
                using (CLogTrace.FunctionEntry(ETracePoints.UNASSIGNED))
                {
                    if (this._Media is { } media)
                    {
                        return media.CaptureMute;
                    }
                    else
                    {
                        // Without a call there is nothing to mute, so the getter reports false.
                        return false;
                    }
                }
            }
            set
            {
                using (CLogTrace.FunctionEntry(ETracePoints.UNASSIGNED))
                {
                    // Setting the value without a call has no effect, and it is not remembered for
                    // the next call.
                    if (this._Media is { } media)
                    {
                        media.CaptureMute = value;
                    }
                }
            }
        }

        void Audio.Init()
        {
            using (CLogTrace.FunctionEntry(ETracePoints.UNASSIGNED, this))
            {
                // Registers this object as the native environment host, so native code calls back
                // into Lock, Unlock, Trace and the setting methods below.
                NativeAudio.Environment.Start(this, null);
            }
        }

        bool Audio.StartCallAudio(IMediaOut captureInterface, ECodec codec, byte payloadType, uint frameSize, uint sampleRate, int dataRate, string renderDeviceId, string captureDeviceId)
        {
            using (CLogTrace.FunctionEntry(ETracePoints.UNASSIGNED, this))
            {

                ((Audio)this).StopCallAudio();

                {
                    this._Media = new Media(this, payloadType, 1, (int)codec, sampleRate, frameSize, (uint)dataRate, 2);
                    this._MediaOut = captureInterface;

                    // Raw device ids are cut down to a known device key before starting; an
                    // unmatched id is passed through as given.
                    var resolvedCaptureDeviceId = ResolveCaptureDeviceId(captureDeviceId);
                    var resolvedRenderDeviceId = ResolveRenderDeviceId(renderDeviceId);


                    if (this._Media is null)
                    {
                        cynotor.ng.logtrace.Log("Error creating media");
                        return false;
                    }

                    this._Media.StartCapture(resolvedCaptureDeviceId);
                    this._Media.StartRender(resolvedRenderDeviceId);
                    // Repeating timer with an interval of 10_000 whose expiry runs ITimers.Expired
                    // on this object to report playout quality.
                    cynotor.ng.timersv2.Start(10_000, true, this, null, out this._SystemReferencePlayoutQualityTimer);
                    return true;
                }
            }

        }



        void Audio.StopCallAudio()
        {
            using (CLogTrace.FunctionEntry(ETracePoints.UNASSIGNED, this))
            {
                // Cancelling takes the handle by ref, so the timer is not cancelled twice.
                if (this._SystemReferencePlayoutQualityTimer is { })
                {
                    cynotor.ng.timersv2.Cancel(ref this._SystemReferencePlayoutQualityTimer);
                }
                if (this._Media is { } ma)
                {
                    // Stop does not clear the fields here; they are cleared in IMediaStopped when
                    // the media reports that it has stopped.
                    ma.Stop();
                }
                else
                {
                    this._MediaOut = null;
                }
            }
        }

        void Audio.ChangeCallAudioDevices(string renderDeviceId, string captureDeviceId)
        {
            using (CLogTrace.FunctionEntry(ETracePoints.UNASSIGNED, this))
            {



                // Switching devices only makes sense during a call; otherwise the request is
                // dropped.
                if (this._Media is null)
                {
                    return;
                }

                try
                {
                    // A null or empty id leaves that direction on its current device.
                    if (!string.IsNullOrEmpty(renderDeviceId))
                    {
                        var resolvedRenderDeviceId = ResolveRenderDeviceId(renderDeviceId);
                        this._Media.SwitchRenderDevice(resolvedRenderDeviceId);
                    }

                    if (!string.IsNullOrEmpty(captureDeviceId))
                    {
                        var resolvedCaptureDeviceId = ResolveCaptureDeviceId(captureDeviceId);
                        this._Media.SwitchCaptureDevice(resolvedCaptureDeviceId);
                    }
                }
                catch (COMException)
                {
                }
            }
        }

        void Audio.SetPreferredMediaConnection(int connectionIdx)
        {
            using (CLogTrace.FunctionEntry(ETracePoints.UNASSIGNED, this))
            {
                this._Media?.SetPreferredConnection(connectionIdx);
            }
        }

        IEnumerable<TCodec> Audio.GetSupportedCodecs()
        {
            using (CLogTrace.FunctionEntry(ETracePoints.UNASSIGNED, this))
            {
                var decCodecs = Media.GetSupportedCodecs();

                var lstCodecs = new List<TCodec>(decCodecs.Length);
                for (int i = 0; i < decCodecs.Length; ++i)
                {
                    // Null entries in the native list are skipped, so the result can hold fewer
                    // items than the array.
                    if (decCodecs[i] is { })
                    {
                        lstCodecs.Add(new TCodec
                        {
                            Codec = (ECodec)decCodecs[i].Codec,
                            FrameSize = decCodecs[i].FrameSize,
                            DataRate = decCodecs[i].DataRate,
                            SampleRate = decCodecs[i].SampleRate,
                            PayloadType = decCodecs[i].PayloadType,
                            FixedPayloadSize = decCodecs[i].FixedPayloadSize is var val && val != 0 ? (int)val : null,
                        });
                    }
                }
                return lstCodecs;
            }
        }

        /// <summary>
        /// Returns the key of the first render device whose key appears inside the given id, e.g.
        /// an id "xx{k}yy" with a listed key "{k}" resolves to "{k}". Empty input, a failed
        /// enumeration or no match returns the input unchanged.
        /// </summary>
        private static string ResolveRenderDeviceId(string renderDeviceId)
        {
            if (!string.IsNullOrEmpty(renderDeviceId) &&
                Media.GetRenderDevices(out var renderDevices, out var _))
            {
                foreach (var renderDeviceDescription in renderDevices)
                {
                    if (renderDeviceId.Contains(renderDeviceDescription.Key))
                    {
                        return renderDeviceDescription.Key;
                    }
                }
            }

            return renderDeviceId;
        }

        /// <summary>
        /// Same substring match as ResolveRenderDeviceId, but against the capture device list.
        /// </summary>
        private static string ResolveCaptureDeviceId(string captureDeviceId)
        {
            if (!string.IsNullOrEmpty(captureDeviceId) &&
                Media.GetCaptureDevices(out var captureDevices, out var _))
            {
                foreach (var captureDeviceDescription in captureDevices)
                {
                    if (captureDeviceId.Contains(captureDeviceDescription.Key))
                    {
                        return captureDeviceDescription.Key;
                    }
                }
            }

            return captureDeviceId;
        }

        void Audio.SetEncryption(EAuthentication Authentication, ECipher Cipher, byte[] MasterKey, byte[] MasterSalt)
        {
            // Both mappings run before the media is touched, so an unsupported value throws
            // NotSupportedException without changing the SRTP state.
            var auth = Authentication switch
            {
                EAuthentication.NONE => NativeAudio.EAuthentication.NONE,
                EAuthentication.HMAC_SHA1_32 => NativeAudio.EAuthentication.HMAC_SHA1_32,
                EAuthentication.HMAC_SHA1_80 => NativeAudio.EAuthentication.HMAC_SHA1_80,
                _ => throw new NotSupportedException("Unsupported authentication method")
            };

            var cipher = Cipher switch
            {
                ECipher.NULL => NativeAudio.ECipher.NULL,
                ECipher.AES_CM => NativeAudio.ECipher.AES_CM,
                ECipher.F8 => NativeAudio.ECipher.F8,
                _ => throw new NotSupportedException("Unsupported cipher")
            };

            // Expects a running call, since _Media is used here without a null check.
            this._Media.SetSrtp(auth, cipher, MasterKey, MasterSalt);
        }

        void NativeAudio.IEnvironment.Lock()
        {
            // Must be paired with Unlock from the native side; it uses the same monitor that
            // guards outgoing packet delivery.
            Monitor.Enter(synchronization);
        }

        void NativeAudio.IEnvironment.PopIndent()
        {
            logtrace.indent.Pop();
        }

        void NativeAudio.IEnvironment.PushIndent()
        {
            logtrace.indent.Push();
        }

        void NativeAudio.IEnvironment.Trace(string format, object[] args)
        {
            cynotor.ng.logtrace.Trace(format, args);
        }

        void NativeAudio.IEnvironment.Unlock()
        {
            Monitor.Exit(synchronization);
        }

        bool NativeAudio.IEnvironment.GetSetting(string key, out string value)
        {
            // No settings are stored, so every lookup reports a miss with an empty value.
            value = "";
            return false;
        }

        void NativeAudio.IEnvironment.SetSetting(string key, string value)
        {

        }

        void Audio.RtpDataReceived(int connectionIdx, byte[] data, int dataLength)
        {
            // Packets that arrive while no call is running are dropped.
            this._Media?.UdpDataIn(connectionIdx, data, (uint)dataLength);
        }

        void Audio.RtcpDataReceived(int connectionIdx, byte[] data, int dataLength)
        {
            // RTCP goes through the same UdpDataIn entry point as RTP, with the same connection
            // index.
            this._Media?.UdpDataIn(connectionIdx, data, (uint)dataLength);
        }

        void Audio.RtcpSetFastMode(int connectionIdx, uint numberOfPackets)
        {
            this._Media?.RtcpSetFastMode(connectionIdx, numberOfPackets);
        }

        void NativeAudio.IMedia.IMediaRtpDataOut(Media media, byte[] rtpData)
        {
            // Holding the shared lock keeps delivery serialized with the other code that takes
            // this monitor, including native Lock and Unlock.
            lock (cynotor.ng.synchronization)
            {
                this._MediaOut?.RtpDataOut(rtpData, rtpData.Length);
            }
        }

        void NativeAudio.IMedia.IMediaRtcpDataOut(Media media, int connectionIdx, byte[] rtcpData)
        {
            lock (cynotor.ng.synchronization)
            {
                this._MediaOut?.RtcpDataOut(connectionIdx, rtcpData, rtcpData.Length);
            }
        }

        void NativeAudio.IMedia.IMediaStopped(Media media, EStopSource source, EStopReason reason, string description)
        {
            using (CLogTrace.FunctionEntry(ETracePoints.UNASSIGNED))
            {
                cynotor.ng.logtrace.TraceFunctionParameter(ETracePoints.UNASSIGNED, "Description", description);
                // Only the current media may clear the fields; a late stop from a replaced media
                // leaves the new call untouched.
                if (this._Media == media)
                {
                    // The output is told about every stop except one the user asked for with no
                    // reason, e.g. source USER with reason NONE stays silent.
                    if ((source != EStopSource.USER) || (reason != EStopReason.NONE))
                    {
                        this._MediaOut?.Stopped(source, reason, description);
                    }

                    this._Media = null;
                    this._MediaOut = null;
                }

                // Disposed in every case, whether or not it was the current media.
                media.Dispose();
            }
        }

        void NativeAudio.IMedia.IMediaRtcpSent(Media media, int connectionIdx, TRtcpData data)
        {
            this._MediaOut?.RtcpSent(connectionIdx, data);
        }

        void NativeAudio.IMedia.IMediaRtcpReceived(Media media, int connectionIdx, TRtcpData data)
        {
            this._MediaOut?.RtcpReceived(connectionIdx, data);
        }

        void ITimers.Expired(object systemReference, object clientReference)
        {
            // Each tick polls the native playout quality and forwards it; ticks without media do
            // nothing, and COM errors from the poll are ignored.
            if (this._Media is { } media)
            {
                try
                {
                    var quality = media.GetPlayoutQuality();
                    this._MediaOut?.PlayoutQuality(quality);
                }
                catch (COMException)
                {
                }
            }
        }

        public static bool UseEchoCanceler = true;
    }
}
