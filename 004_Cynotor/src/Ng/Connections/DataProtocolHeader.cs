namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Frame headers of the data protocols. Cynotor: 4-byte big-endian payload length, then one
    /// message-type byte. Tpkt: version 3, a reserved byte, 2-byte big-endian length that counts
    /// the header too. TwoByteLength/ThreeByteLength: the big-endian payload length alone. Raw: no
    /// header.
    /// </summary>
    public static class DataProtocolHeader
    {
        public enum EMessageType : byte
        {
            WatchdogRequest = 1,
            WatchdogResponse = 2,
            Data = 3,
            WatchdogDisable = 4,
            IdentificationTest = 5,
            IdentificationTestResponse = 6,
            Identification = 7
        }

        public static readonly byte[] WatchdogRequest = Cynotor(EMessageType.WatchdogRequest, 0);
        public static readonly byte[] WatchdogResponse = Cynotor(EMessageType.WatchdogResponse, 0);
        public static readonly byte[] WatchdogDisable = Cynotor(EMessageType.WatchdogDisable, 0);
        public static readonly byte[] IdentificationTest = Cynotor(EMessageType.IdentificationTest, 0);
        public static readonly byte[] IdentificationTestResponse = Cynotor(EMessageType.IdentificationTestResponse, 0);

        public static int Size(DataProtocol dataProtocol)
        {
            switch (dataProtocol)
            {
                case DataProtocol.Cynotor: return 5;
                case DataProtocol.Tpkt: return 4;
                case DataProtocol.TwoByteLength: return 2;
                case DataProtocol.ThreeByteLength: return 3;
                default: return 0;
            }
        }

        /// <summary>
        /// Header of a data frame with the given payload length.
        /// </summary>
        public static byte[] Message(DataProtocol dataProtocol, int payloadLength)
        {
            switch (dataProtocol)
            {
                case DataProtocol.Cynotor:
                    return Cynotor(EMessageType.Data, payloadLength);
                case DataProtocol.Tpkt:
                    int length = payloadLength + 4;
                    return new byte[] { 3, 0, (byte)(length >> 8), (byte)length };
                case DataProtocol.TwoByteLength:
                    return new byte[] { (byte)(payloadLength >> 8), (byte)payloadLength };
                case DataProtocol.ThreeByteLength:
                    return new byte[] { (byte)(payloadLength >> 16), (byte)(payloadLength >> 8), (byte)payloadLength };
                default:
                    return new byte[0];
            }
        }

        /// <summary>
        /// Header of an identification frame; only the Cynotor protocol carries one.
        /// </summary>
        public static byte[] Identification(DataProtocol dataProtocol, int bodyLength)
        {
            return Cynotor(EMessageType.Identification, bodyLength);
        }

        private static byte[] Cynotor(EMessageType messageType, int payloadLength)
        {
            return new byte[] { (byte)(payloadLength >> 24), (byte)(payloadLength >> 16), (byte)(payloadLength >> 8), (byte)payloadLength, (byte)messageType };
        }
    }
}
