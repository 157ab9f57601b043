namespace Cynotor.Ng.Connections.Vtp
{
	/// <summary>
	/// One of the 255 channels of the tunnel (numbers 1..255; 0 carries control messages). The
	/// protocol owns one object per channel and reuses it, so it is compared by reference.
	/// </summary>
	public class ChannelInfo
	{
		public enum StateEnum
		{
			STATE_FREE,
			STATE_ACTIVE,
			STATE_WAIT_ON_END_REQUESTED,
			STATE_WAIT_ON_END_CANCELLED,
		}

		public enum ChannelTypeEnum
		{
			TYPE_TCP,
			TYPE_RTP,
			TYPE_RTP_VAR_PAYLOAD,
		}

		/// <summary>
		/// What an RTP channel keeps to rebuild the RTP sequence number and timestamp from the
		/// one-byte sequence of the tunnel.
		/// </summary>
		public class RtpInfo
		{
			public byte previousSequence;
			public short emulatedSequence;
			public short previousEmulatedSequence;
			public int emulatedTimestamp;
			public int samplesPerFrame;
			public int payloadSize;
		}

		public ChannelInfo(short channel)
		{
			Channel = channel;
			State = StateEnum.STATE_FREE;
			Type = ChannelTypeEnum.TYPE_TCP;
		}

		public short Channel { get; private set; }
		public StateEnum State { get; set; }
		public ChannelTypeEnum Type { get; set; }
		/// <summary>
		/// The TLS connection the channel runs on.
		/// </summary>
		public object ConnectionReference { get; set; }
		public readonly RtpInfo rtp = new RtpInfo();

		public override string ToString()
		{
			return string.Format("Channel {0}, {1}, {2}", Channel, State, Type);
		}
	}
}
