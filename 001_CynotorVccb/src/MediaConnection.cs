/*
 * Manages the audio media paths of one call over up to two remote endpoints, each carried either
 * by a UdpConnection (TCP or SSL control connection) or by a VTP media channel. StartMediaLink
 * fills or updates the endpoint slots and starts their transports; received packets flow through
 * UdpMediaLink_UdpDataReceived or IMedia.RtpData into MediaDataReceived, while outgoing traffic
 * goes through SendMediaData. Audio is sent on every endpoint until one is preferred; RTCP loss
 * figures from RtcpSent and RtcpReceived, together with receive timing, then choose, drop or reset
 * the preferred endpoint, which is mirrored to the audio extension by index. Transport failures
 * clear slots and raise Disconnected once none remain.
 */
using System;
using Cynotor.Ng.Connections.Vtp;
using Cynotor.Ng;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections;
using static Cynotor.Vccb.Session.Call.Voip;
using System.Linq;
using System.Net;

namespace Cynotor.Vccb
{
    class MediaConnection : Cynotor.Ng.Connections.Vtp.IMedia
    {
        /////////////////////////////////////////////////////////////////////////// MediaEndPoint
        public class MediaEndPoint
        {
            public string RtpIP { get; set; }
            public int RtpPort { get; set; }
            public string RtcpIP { get; set; }
            public int RtcpPort { get; set; }
            /// <summary>
            /// Slot index of this endpoint in MediaEndPoints; error handlers use it to clear the
            /// slot, and it is passed to the audio extension as the preferred connection.
            /// </summary>
            internal int ConnectionIdx { get; set; }
            /// <summary>
            /// Built anew on each access; IPAddress.Parse throws if RtpIP is not a valid address,
            /// so RtpIP must be valid before any comparison or logging.
            /// </summary>
            public IPEndPoint RtpEndpoint { get { return new IPEndPoint(IPAddress.Parse(RtpIP), RtpPort); } }
            /// <summary>
            /// Null when RtcpIP does not parse, in which case UdpConnection opens no RTCP socket
            /// and drops RTCP sends.
            /// </summary>
            public IPEndPoint RtcpEndpoint { get { return IPAddress.TryParse(RtcpIP, out var ip) ? new IPEndPoint(ip, RtcpPort) : null; } }
            internal object SystemReferenceVTP;
            internal UdpConnection UdpConnection;
            /// <summary>
            /// While true, SendMediaData passes only every 25th frame; it is cleared by the first
            /// received audio packet and set false for VTP from the start.
            /// </summary>
            public bool DdosDetectionPreventionActive { get; set; } = true;
            public uint DdosDetectionPreventionFrameCounter { get; set; }
            /// <summary>
            /// -1 means no RTCP figure yet; DetermineEndPointsToUse makes no choice while any
            /// present endpoint still has a negative rate.
            /// </summary>
            public int RxLossRate { get; set; } = -1;
            public int TxLossRate { get; set; } = -1;
            /// <summary>
            /// Zero means nothing received yet, which disables both receive timeout checks for this
            /// endpoint.
            /// </summary>
            public long LastRxTimeMs { get; set; }
        }

        public bool MediaConnectionUp { get; private set; }
        /// <summary>
        /// Fixed two slots: StartMediaLink gives up once both hold an endpoint, and empty slots are
        /// null everywhere else.
        /// </summary>
        private MediaEndPoint[] MediaEndPoints { get; } = new MediaEndPoint[2];
        private EndPoint RtpEndPoint;
        private EndPoint RtcpEndPoint;
        private TAudio AudioParams;
        internal event EventHandler Disconnected;
        internal delegate void MediaDataReceivedEventHandler(object sender, MediaDataReceivedEventArgs e);
        internal event MediaDataReceivedEventHandler MediaDataReceived;
        /// <summary>
        /// Null means no preference, so audio is sent on every endpoint.
        /// </summary>
        private MediaEndPoint PreferedMediaEndPoint { get; set; }
        private void SetPreferedMediaEndPoint(MediaEndPoint mediaEndPoint)
        {
            PreferedMediaEndPoint = mediaEndPoint;

            // The audio extension gets the slot index, or -1 when the preference is cleared.
            vccb.extensions.audio.SetPreferredMediaConnection(mediaEndPoint?.ConnectionIdx ?? -1);
        }

        internal class MediaDataReceivedEventArgs : EventArgs
        {
            public MediaDataReceivedEventArgs(int connectionIdx, bool audioData, byte[] payload, int payloadLength)
            {
                ConnectionIdx = connectionIdx;
                AudioData = audioData;
                Payload = payload;
                PayloadLength = payloadLength;
            }
            public int ConnectionIdx { get; private set; }
            public bool AudioData { get; private set; }
            public byte[] Payload { get; private set; }
            public int PayloadLength { get; private set; }
        }

        /// <summary>
        /// Milliseconds since system start; timestamps are only compared as differences, and zero
        /// is reserved as the not-set marker.
        /// </summary>
        private static long GetNowMs() => Environment.TickCount64;

        /// <summary>
        /// Loss percentage above which an endpoint is unusable; exactly 20 still counts as usable.
        /// </summary>
        private const int LossThreshold = 20;
        private const long PreferredNoDataTimeoutMs = 1000L;
        private const long NonPreferredReturnTimeoutMs = 10000L;
        private const long RtcpReliableTimeMs = 15000L;
        /// <summary>
        /// Zero means no restart since StartMediaLink or CancelMediaLink, which lifts the
        /// RtcpReliableTimeMs hold-off in DetermineEndPointsToUse.
        /// </summary>
        private long RestartSendingOnAllEndpointsTimeMs;

        /////////////////////////////////////////////////////////////////////////// private methods
        private MediaEndPoint GetEndPoint(int connectionIdx)
        {
            // Returns null for indexes outside the two slots as well as for empty slots.
            if (connectionIdx < 0 || connectionIdx >= MediaEndPoints.Length)
            {
                return null;
            }
            return MediaEndPoints[connectionIdx];
        }

        /// <summary>
        /// Forgets the loss figures of every endpoint and drops the preference, so audio goes to
        /// all endpoints again and a new choice waits for fresh RTCP from each.
        /// </summary>
        private void RestartSendingOnAllEndPoints(string reason)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0))
            {
                global::cynotor.ng.logtrace.Trace(0, reason);
                for (var i = 0; i < MediaEndPoints.Length; ++i)
                {
                    var mep = MediaEndPoints[i];
                    if (mep != null)
                    {
                        mep.RxLossRate = -1;
                        mep.TxLossRate = -1;
                        vccb.extensions.audio.RtcpSetFastMode(i, 5);
                    }
                }
                SetPreferedMediaEndPoint(null);
                // Starts the RtcpReliableTimeMs window during which DetermineEndPointsToUse picks
                // no new preferred endpoint.
                RestartSendingOnAllEndpointsTimeMs = GetNowMs();
            }
        }

        /// <summary>
        /// Called on each new RTCP figure; it first checks whether the preferred endpoint has gone
        /// bad, then, if nothing is preferred, picks the present endpoint with the lowest combined
        /// loss.
        /// </summary>
        private void DetermineEndPointsToUse(MediaEndPoint mediaEndPoint)
        {
            if (mediaEndPoint == null)
            {
                return;
            }
            if (mediaEndPoint.RxLossRate > LossThreshold || mediaEndPoint.TxLossRate > LossThreshold)
            {
                // Do not use this endpoint as it has a too high packet loss

                if (mediaEndPoint == PreferedMediaEndPoint)
                {
                    // With a single endpoint there is nothing to fall back to, so a lossy sole
                    // endpoint stays preferred.
                    if (MediaEndPoints.Count<MediaEndPoint>(m => m != null) > 1)
                    {
                        RestartSendingOnAllEndPoints($"Preferred endpoint {mediaEndPoint.RtpEndpoint} is not usable anymore, rxLoss={mediaEndPoint.RxLossRate}% txLoss={mediaEndPoint.TxLossRate}%");
                        return;
                    }
                    // Don't stop transmission if there is only this one endpoint that is not good,
                    // go on with this one endpoint
                }
            }
            if (PreferedMediaEndPoint != null)
            {
                // Already have a good preferred endpoint, don't switch
                return;
            }
            // Do not determine another final endpoint decision for a specified timeout,
            // to allow new decision after RTCP has reliably measured after restart.
            if (RestartSendingOnAllEndpointsTimeMs > 0 && GetNowMs() - RestartSendingOnAllEndpointsTimeMs < MediaConnection.RtcpReliableTimeMs)
            {
                return;
            }

            // See if we have enough information
            MediaEndPoint bestAvailableEndPoint = null;
            // Starts at int.MaxValue so the first usable endpoint always wins the comparison
            // below.
            var loss = int.MaxValue;
            foreach (MediaEndPoint mep in MediaEndPoints)
            {
                if (mep != null)
                {
                    // Any endpoint still without both figures aborts the choice until its RTCP
                    // arrives.
                    if (mep.RxLossRate < 0 || mep.TxLossRate < 0)
                    {
                        return;
                    }
                    if (mep.RxLossRate <= LossThreshold && mep.TxLossRate <= LossThreshold)
                    {
                        var sum = mep.RxLossRate + mep.TxLossRate;
                        // Strict comparison keeps the lower slot on ties; for example rx 5 plus tx
                        // 10 gives 15 and rx 0 plus tx 3 gives 3, so the second endpoint wins.
                        if (sum < loss)
                        {
                            loss = sum;
                            bestAvailableEndPoint = mep;
                        }
                    }
                }
            }

            // Null here means every present endpoint exceeded the threshold, so sending on all
            // endpoints continues.
            if (bestAvailableEndPoint != null)
            {
                // Settle with this endpoint by setting it as the preferred endpoint
                SetPreferedMediaEndPoint(bestAvailableEndPoint);
            }
        }

        /// <summary>
        /// Records the receive time used by both timeouts, and restarts the selection when a
        /// non-preferred endpoint starts delivering again after a long silence.
        /// </summary>
        private void MarkEndPointReceivedData(MediaEndPoint mediaEndPoint)
        {
            if (mediaEndPoint == null)
            {
                return;
            }
            var now = GetNowMs();
            // For example, with the last receive at 5000 ms and now at 16000 ms, 16000 exceeds
            // 5000 + 10000 and a restart follows; an endpoint that never received (time 0) does
            // not trigger this.
            if (PreferedMediaEndPoint != null && mediaEndPoint != PreferedMediaEndPoint && mediaEndPoint.LastRxTimeMs > 0 && now > mediaEndPoint.LastRxTimeMs + NonPreferredReturnTimeoutMs)
            {
                RestartSendingOnAllEndPoints($"Data received again on non-preferred endpoint {mediaEndPoint.RtpEndpoint} after timeout");
            }

            mediaEndPoint.LastRxTimeMs = now;
        }


        /////////////////////////////////////////////////////////////////////////// public methods
        public void StartMediaLink(MediaEndPoint[] mediaEndPoints, TAudio audioParams)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0))
            {
                RestartSendingOnAllEndpointsTimeMs = 0;

                // Each passed endpoint is matched to an existing slot by RTP address and port, or
                // else placed in the first empty slot.
                foreach (var mep in mediaEndPoints)
                {
                    int findIndex = -1;
                    int findFreePlace = -1;
                    MediaEndPoint oldMep = null;
                    for (var i = 0; i < MediaEndPoints.Length; i++)
                    {

                        if (MediaEndPoints[i] != null)
                        {
                            // Only the RTP endpoint identifies a slot; a changed RTCP address
                            // updates the existing slot instead of creating a new one.
                            if (MediaEndPoints[i].RtpEndpoint.Equals(mep.RtpEndpoint))
                            {
                                findIndex = i;
                                oldMep = MediaEndPoints[i];
                            }
                        }
                        else if (findFreePlace == -1)
                        {
                            findFreePlace = i;
                        }
                    }

                    bool changed;
                    if (oldMep == null)
                    {
                        // With both slots taken by other addresses, the method returns here,
                        // skipping any remaining entries, the AudioParams update and the
                        // preference selection below.
                        if (findFreePlace == -1) { return; }
                        global::cynotor.ng.logtrace.Trace(0, $"Create new media endpoint to {mep.RtpEndpoint}");
                        // The passed object itself becomes the slot entry, so its counters and
                        // loss rates start from the values it was given.
                        oldMep = mep;
                        MediaEndPoints[findFreePlace] = oldMep;
                        findIndex = findFreePlace;
                        // Renew preference again from the beginning
                        SetPreferedMediaEndPoint(null);
                        changed = true;
                    }
                    else
                    {
                        // A known endpoint is restarted when its RTCP endpoint differs, or, on
                        // VTP, when any audio parameter differs from the previous call's
                        // AudioParams.
                        if (!mep.RtpEndpoint.Equals(oldMep.RtpEndpoint) || !Equals(mep.RtcpEndpoint, oldMep.RtcpEndpoint) || (Connection.ConnectionType == Connection.ConnectionTypeEnum.Vtp && (audioParams.SampleRate != AudioParams.SampleRate || audioParams.FrameSize != AudioParams.FrameSize || audioParams.PayloadType != AudioParams.PayloadType || audioParams.FixedPayloadSize != AudioParams.FixedPayloadSize)))
                        {
                            global::cynotor.ng.logtrace.Trace(0, $"Update media endpoint to {mep.RtpEndpoint}");
                            // Copying into the existing object keeps its loss rates, receive time
                            // and DDoS counter across the restart.
                            oldMep.RtpIP = mep.RtpIP;
                            oldMep.RtpPort = mep.RtpPort;
                            oldMep.RtcpIP = mep.RtcpIP;
                            oldMep.RtcpPort = mep.RtcpPort;
                            changed = true;
                        }
                        else
                        {
                            global::cynotor.ng.logtrace.Trace(0, $"Media Connection to {mep.RtpEndpoint} has not changed");
                            changed = false;
                        }
                    }

                    if (changed)
                    {
                        // Set before the transport starts so callbacks from the new connection
                        // report the right slot.
                        oldMep.ConnectionIdx = findIndex;
                        if (oldMep.UdpConnection != null)
                        {
                            oldMep.UdpConnection.Cancel();
                            oldMep.UdpConnection = null;
                        }
                        // The old transport is stopped first so that only one transport per slot
                        // sends and receives.
                        if (oldMep.SystemReferenceVTP != null)
                        {
                            global::cynotor.ng.connections.vtp.media.Cancel(ref oldMep.SystemReferenceVTP);
                        }
                        switch (Connection.ConnectionType)
                        {
                            case Connection.ConnectionTypeEnum.Tcp:
                            case Connection.ConnectionTypeEnum.Ssl:
                                // UDP media starts throttled to one frame in 25 until the remote
                                // side is heard from, and the counter restarts so the first frame
                                // passes.
                                oldMep.DdosDetectionPreventionActive = true;
                                oldMep.DdosDetectionPreventionFrameCounter = 0;
                                oldMep.UdpConnection = new UdpConnection(oldMep.RtpEndpoint, oldMep.RtcpEndpoint, oldMep, findIndex);
                                oldMep.UdpConnection.UdpDataReceived += this.UdpMediaLink_UdpDataReceived;
                                oldMep.UdpConnection.UdpError += this.UdpMediaLink_UdpError;
                                oldMep.UdpConnection.Start();
                                MediaConnectionUp = true;
                                break;
                            case Connection.ConnectionTypeEnum.Vtp:
                                // VTP media is sent unthrottled from the start.
                                oldMep.DdosDetectionPreventionActive = false;
                                // Frame length in samples, for example 8000 times 20 divided by
                                // 1000 gives 160.
                                var audioFrameLength = (int)(audioParams.SampleRate * audioParams.FrameSize / 1000);
                                global::cynotor.ng.connections.vtp.media.Start(vccb.connection.GetVtpClient(), this, oldMep, out oldMep.SystemReferenceVTP, oldMep.RtpIP, oldMep.RtpPort, audioParams.PayloadType, audioFrameLength, audioParams.FixedPayloadSize);
                                MediaConnectionUp = true;
                                break;
                        }
                    }
                }
                // Stored after the loop so the comparisons above see the previous parameters.
                AudioParams = audioParams;

                // Select endpoint on init if there is only one endpoint
                if (MediaEndPoints.Count(m => m != null) == 1)
                {
                    SetPreferedMediaEndPoint(MediaEndPoints.First(m => m != null));
                }
                else
                {
                    SetPreferedMediaEndPoint(null);
                    // Every slot index is put into RTCP fast mode, including empty ones.
                    for (var i = 0; i < MediaEndPoints.Length; ++i)
                    {
                        vccb.extensions.audio.RtcpSetFastMode(i, 5);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a UdpConnection thread after it has cancelled itself; under the global lock it
        /// frees the endpoint's slot and either signals full disconnection or drops the preference
        /// so audio reaches the remaining endpoint.
        /// </summary>
        private void UdpMediaLink_UdpError(object sender, EventArgs e)
        {
            lock (global::cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0))
                {
                    if (sender is UdpConnection udpClient)
                    {
                        if (udpClient.ClientReference is MediaEndPoint mediaEndpoint)
                        {
                            MediaEndPoints[mediaEndpoint.ConnectionIdx] = null;
                            if (!MediaEndPoints.Any(m => m != null))
                            {
                                MediaConnectionUp = false;
                                SetPreferedMediaEndPoint(null);
                                Disconnected?.Invoke(this, EventArgs.Empty);
                            }
                            else if (PreferedMediaEndPoint == mediaEndpoint)
                            {
                                SetPreferedMediaEndPoint(null);
                            }
                        }
                    }
                }
            }
        }

        private void UdpMediaLink_UdpDataReceived(object sender, MediaDataReceivedEventArgs e)
        {
            // Only audio packets of at least 12 bytes, the fixed RTP header size, count as proof
            // that the endpoint is alive; RTCP and short packets are still forwarded below.
            if (e.AudioData && e.PayloadLength >= 12)
            {
                if (sender is UdpConnection udpClient)
                {
                    if (udpClient.ClientReference is MediaEndPoint mediaEndpoint)
                    {
                        mediaEndpoint.DdosDetectionPreventionActive = false;
                        MarkEndPointReceivedData(mediaEndpoint);
                    }
                }
            }
            MediaDataReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Stops every transport, empties both slots and resets preference and restart time;
        /// Disconnected is not raised here.
        /// </summary>
        public void CancelMediaLink()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0))
            {
                for (var i = 0; i < MediaEndPoints.Length; i++)
                {
                    if (MediaEndPoints[i]?.UdpConnection != null)
                    {
                        MediaEndPoints[i].UdpConnection.Cancel();
                        MediaEndPoints[i].UdpConnection = null;
                    }
                    if (MediaEndPoints[i]?.SystemReferenceVTP != null)
                    {
                        global::cynotor.ng.connections.vtp.media.Cancel(ref MediaEndPoints[i].SystemReferenceVTP);
                    }
                    // Slots are cleared even when they held no transport.
                    MediaEndPoints[i] = null;
                }
                SetPreferedMediaEndPoint(null);
                RestartSendingOnAllEndpointsTimeMs = 0;
                MediaConnectionUp = false;
            }
		}

        /// <summary>
        /// The packet loss of an RTCP report sent for a slot becomes its TxLossRate and immediately
        /// feeds the endpoint choice.
        /// </summary>
        public void RtcpSent(int connectionIdx, NativeAudio.TRtcpData data)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0))
            {
                var mediaEndpoint = GetEndPoint(connectionIdx);
                if (mediaEndpoint != null)
                {
                    mediaEndpoint.TxLossRate = (int)data.PacketLoss;
                    DetermineEndPointsToUse(mediaEndpoint);
                }
                global::cynotor.ng.logtrace.Trace(0, $"Sent RTCP for {MediaEndPoints[connectionIdx]?.RtpEndpoint}");
                global::cynotor.ng.logtrace.Trace(0, $"  Packet Loss = {data.PacketLoss}%");
                global::cynotor.ng.logtrace.Trace(0, $"  Round Trip  = {data.RoundTripDelay}ms");
            }
        }

        /// <summary>
        /// The packet loss of an RTCP report received for a slot becomes its RxLossRate; together
        /// with RtcpSent this supplies both figures DetermineEndPointsToUse waits for.
        /// </summary>
        public void RtcpReceived(int connectionIdx, NativeAudio.TRtcpData data)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0))
            {
                var mediaEndpoint = GetEndPoint(connectionIdx);
                if (mediaEndpoint != null)
                {
                    mediaEndpoint.RxLossRate = (int)data.PacketLoss;
                    DetermineEndPointsToUse(mediaEndpoint);
                }
                global::cynotor.ng.logtrace.Trace(0, $"Received RTCP for {MediaEndPoints[connectionIdx]?.RtpEndpoint}");
                global::cynotor.ng.logtrace.Trace(0, $"  Packet Loss = {data.PacketLoss}%");
                global::cynotor.ng.logtrace.Trace(0, $"  Round Trip  = {data.RoundTripDelay}ms");
            }
        }

        /// <summary>
        /// Sends on one endpoint through whichever transport it has; a null endpoint, such as an
        /// empty slot during broadcast, is skipped.
        /// </summary>
        private void SendMediaData(MediaEndPoint mep, bool audio, byte[] data, int count)
        {
            if (mep == null)
            {
                return;
            }
            if (mep.DdosDetectionPreventionActive)
            {
                // The counter is incremented before the check, so with prevention active frames 0,
                // 25, 50 and so on pass and the 24 frames between are dropped.
                if ((mep.DdosDetectionPreventionFrameCounter++ % 25) != 0)
                {
                    return;
                }
            }
            if (mep.SystemReferenceVTP != null)
            {
                if (audio)
                {
                    // VTP carries only the payload, so the 12-byte RTP header is skipped;
                    // non-audio data is not sent over VTP.
                    global::cynotor.ng.connections.vtp.media.Send(mep.SystemReferenceVTP, data, 12, count - 12);
                }
            }
            else if (mep.UdpConnection != null)
            {
                if (audio)
                {
                    // Both send calls copy the data and queue it for the UdpConnection send
                    // thread.
                    mep.UdpConnection.SendRtp(data, 0, count);
                }
                else
                {
                    mep.UdpConnection.SendRtcp(data, 0, count);
                }
            }
        }

        /// <summary>
        /// Audio follows the preference, while RTCP always goes to the slot named by connectionIdx.
        /// </summary>
        public void SendMediaData(int connectionIdx, bool audio, byte[] data, int count)
        {
            if (audio)
            {
                var preferedMep = PreferedMediaEndPoint;
                var now = GetNowMs();
                // For example, with the last receive at 10000 ms, sending at 11001 ms exceeds the
                // 1000 ms limit and falls back to all endpoints; a preferred endpoint that never
                // received is not timed out.
                if (preferedMep != null && preferedMep.LastRxTimeMs > 0 && now > preferedMep.LastRxTimeMs + PreferredNoDataTimeoutMs)
                {
                    RestartSendingOnAllEndPoints($"No data received on preferred endpoint {preferedMep.RtpEndpoint} for over {PreferredNoDataTimeoutMs} ms");
                    preferedMep = null;
                }
                if (preferedMep != null)
                {
                    SendMediaData(preferedMep, audio, data, count);
                }
                else
                {
                    // Transmit on all endpoints while none is preferred
                    foreach (var mep in MediaEndPoints)
                    {
                        SendMediaData(mep, audio, data, count);
                    }
                }
            }
            else
            {

                // Out-of-range indexes are ignored for RTCP sends.
                if (connectionIdx < 0 || connectionIdx >= MediaEndPoints.Length)
                {
                    return;
                }
                SendMediaData(MediaEndPoints[connectionIdx], audio, data, count);
            }
        }

        /// <summary>
        /// VTP delivers only the RTP payload plus sequence number and timestamp, so a full RTP
        /// packet is rebuilt before it is passed on like UDP data.
        /// </summary>
        void Cynotor.Ng.Connections.Vtp.IMedia.RtpData(object systemReference, object clientReference, byte[] data, int offset, int count, short sequenceNumber, int timestamp)
        {
            if (MediaDataReceived != null)
            {
                if (clientReference is MediaEndPoint mep)
                {
                    if (mep.DdosDetectionPreventionActive)
                    {
                        mep.DdosDetectionPreventionActive = false;
                    }
                    MarkEndPointReceivedData(mep);

                    // RTP headers must be recreated for jitter buffer
                    var newData = new byte[count + 12];
                    // 0x80 sets RTP version 2 with no padding, no extension and no contributing
                    // sources.
                    newData[0] = 0x80;
                    // Marker bit left clear; the payload type and SSRC come from the AudioParams
                    // stored by StartMediaLink, and sequence number and timestamp are written
                    // big-endian.
                    newData[1] = AudioParams.PayloadType;
                    newData[2] = (byte)(sequenceNumber >> 8);
                    newData[3] = (byte)(sequenceNumber);
                    newData[4] = (byte)(timestamp >> 24);
                    newData[5] = (byte)(timestamp >> 16);
                    newData[6] = (byte)(timestamp >> 8);
                    newData[7] = (byte)(timestamp >> 0);
                    newData[8] = (byte)(AudioParams.Ssrc >> 24);
                    newData[9] = (byte)(AudioParams.Ssrc >> 16);
                    newData[10] = (byte)(AudioParams.Ssrc >> 8);
                    newData[11] = (byte)(AudioParams.Ssrc >> 0);

                    // The payload follows the 12 header bytes, so the event length is count + 12.
                    System.Buffer.BlockCopy(data, offset, newData, 12, count);
                    MediaDataReceived(this, new MediaDataReceivedEventArgs(mep.ConnectionIdx, true, newData, count + 12));
                }
            }
        }

        /// <summary>
        /// VTP counterpart of UdpMediaLink_UdpError: the channel reference is dropped and the slot
        /// freed with the same disconnection or preference handling.
        /// </summary>
        void Cynotor.Ng.Connections.Vtp.IMedia.Failed(object systemReference, object clientReference, string description)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0))
            {
                if (clientReference is MediaEndPoint mep)
                {
                    mep.SystemReferenceVTP = null;
                    MediaEndPoints[mep.ConnectionIdx] = null;
                    if (!MediaEndPoints.Any(m => m != null))
                    {
                        MediaConnectionUp = false;
                        SetPreferedMediaEndPoint(null);
                        Disconnected?.Invoke(this, EventArgs.Empty);
                    }
                    else if (PreferedMediaEndPoint == mep)
                    {
                        SetPreferedMediaEndPoint(null);
                    }
                }
            }
        }

    }
}
