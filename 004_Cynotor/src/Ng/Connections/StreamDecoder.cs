/*
 * Reassembles frames from stream reads. Each call appends the new bytes to an internal buffer,
 * then walks it reading headers through PayloadLength and hands every complete payload to the sink
 * with its message type. Any partial frame is then moved to the start of the buffer for the next
 * call. Raw streams skip all of this, and a bad header empties the buffer and reports an error.
 */
using System;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Cuts a received byte stream into frames of the data protocol. A frame split over several
    /// reads is kept until it is whole; each whole frame goes to the sink once. Raw data is
    /// passed on as it comes.
    /// </summary>
    internal class StreamDecoder
    {
        /// <summary>
        /// 16 MiB (16,777,216 bytes); a larger declared length is taken as a bad header, not grown
        /// into.
        /// </summary>
        private const int MaxPayload = 16 * 1024 * 1024;

        private readonly DataProtocol _DataProtocol;
        private readonly IDataProcessor _Sink;
        private readonly int _HeaderSize;
        private byte[] _Buffer = new byte[8192];
        private int _Count;

        internal StreamDecoder(DataProtocol dataProtocol, IDataProcessor sink)
        {
            _DataProtocol = dataProtocol;
            _Sink = sink;
            _HeaderSize = DataProtocolHeader.Size(dataProtocol);
        }

        internal void Decode(byte[] data, int offset, int count)
        {
            if (_DataProtocol == DataProtocol.Raw)
            {
                _Sink.Data(DataProtocolHeader.EMessageType.Data, data, offset, count);
                return;
            }

            // Grows to at least double: with 3000 bytes buffered and 6000 new, 9000 > 8192 gives
            // Math.Max(16384, 9000) = 16384.
            if (_Count + count > _Buffer.Length)
                Array.Resize(ref _Buffer, Math.Max(_Buffer.Length * 2, _Count + count));
            Buffer.BlockCopy(data, offset, _Buffer, _Count, count);
            _Count += count;

            int position = 0;
            while (_Count - position >= _HeaderSize)
            {
                DataProtocolHeader.EMessageType messageType;
                int payloadLength = PayloadLength(position, out messageType);
                // Frames already delivered in this call stay delivered; the rest is dropped, since
                // after a bad header the frame boundaries are lost.
                if (payloadLength < 0 || payloadLength > MaxPayload)
                {
                    _Count = 0;
                    _Sink.Error(string.Format("Invalid {0} frame header", _DataProtocol));
                    return;
                }
                if (_Count - position < _HeaderSize + payloadLength)
                    break;

                // The sink gets a slice of the internal buffer, which later calls shift and
                // overwrite, so the payload is valid only during this call.
                _Sink.Data(messageType, _Buffer, position + _HeaderSize, payloadLength);
                position += _HeaderSize + payloadLength;
            }

            Buffer.BlockCopy(_Buffer, position, _Buffer, 0, _Count - position);
            _Count -= position;
        }

        /// <summary>
        /// Payload length of the frame at position, or -1 when its header is not valid.
        /// </summary>
        private int PayloadLength(int position, out DataProtocolHeader.EMessageType messageType)
        {
            byte[] b = _Buffer;
            messageType = DataProtocolHeader.EMessageType.Data;
            switch (_DataProtocol)
            {
                case DataProtocol.Cynotor:
                    messageType = (DataProtocolHeader.EMessageType)b[position + 4];
                    if (!Enum.IsDefined(typeof(DataProtocolHeader.EMessageType), messageType))
                        return -1;
                    // Bytes 00 00 01 00 give 256; a first byte of 0x80 or more makes the int
                    // negative, which the caller rejects.
                    return (b[position] << 24) | (b[position + 1] << 16) | (b[position + 2] << 8) | b[position + 3];
                case DataProtocol.Tpkt:
                    if (b[position] != 3)
                        return -1;
                    // The TPKT length counts its own 4 header bytes: 00 0A gives 10 − 4 = 6, and a
                    // length below 4 turns negative and is rejected.
                    return ((b[position + 2] << 8) | b[position + 3]) - 4;
                case DataProtocol.TwoByteLength:
                    return (b[position] << 8) | b[position + 1];
                default:
                    // Only ThreeByteLength reaches here, since Raw returns early in Decode.
                    return (b[position] << 16) | (b[position + 1] << 8) | b[position + 2];
            }
        }
    }
}
