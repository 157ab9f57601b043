/*
 * Holds a length-prefixed block of bytes for messages. Set stores a caller's array together with
 * how many of its leading bytes count, so a larger buffer can be passed without trimming it.
 * Encode writes only those bytes, and the byte[] conversion trims them on the way out. Decode
 * always copies into a new array, so a decoded field never shares the receive buffer.
 */
using System;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Implements a block of bytes.
    /// Encoding:
    ///    Length (4 bytes, big-endian)
    ///    Bytes
    /// Only the first BufferLength bytes of Value belong to the field.
    /// </summary>
    public class CBinaryField : IField, IClearable
    {
        /// <summary>
        /// Encodes the message and copies the bytes out, because every message encodes into one
        /// shared buffer that the next Encode overwrites.
        /// </summary>
        public static implicit operator CBinaryField(CMessage message)
        {
            message.Encode();

            byte[] aData = new byte[message.EncodedBufferSize];
            Buffer.BlockCopy(message.EncodedBuffer, 0, aData, 0, aData.Length);

            CBinaryField pReturn = new CBinaryField();
            pReturn.Set(aData, aData.Length);
            return (pReturn);
        }
        public static implicit operator byte[](CBinaryField value)
        {
            // The array itself comes back when all of it is in use; otherwise a trimmed copy is
            // made, so a 10-byte array with BufferLength 6 yields a new 6-byte array.
            if (value.Value == null || value.Value.Length == value.BufferLength)
                return (value.Value);

            byte[] aData = new byte[value.BufferLength];
            Buffer.BlockCopy(value.Value, 0, aData, 0, aData.Length);
            return (aData);
        }

        public CBinaryField()
        {
            Clear();
        }

        public override string ToString()
        {
            return BufferLength + " bytes";
        }

        public void Clear()
        {
            Value = Array.Empty<byte>();
        }

        /// <summary>
        /// Keeps the array itself, not a copy.
        /// </summary>
        public void Set(byte[] aData, int iLength)
        {
            m_abValue = aData;
            BufferLength = iLength;
        }

        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            // This is checked before any write, so on false neither the buffer nor iBufferPos
            // changes.
            if (aBuffer.Length < iBufferPos + 4 + BufferLength)
                return (false);

            // Big-endian: a length of 300 (0x12C) goes out as 00 00 01 2C.
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(BufferLength >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(BufferLength >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(BufferLength >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(BufferLength >> (8 * 0)));

            if (BufferLength > 0)
                Buffer.BlockCopy(Value, 0, aBuffer, iBufferPos, BufferLength);
            iBufferPos += BufferLength;

            return (true);
        }

        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            int iLength = aBuffer[iBufferPos + 0] << (8 * 3)
                        | aBuffer[iBufferPos + 1] << (8 * 2)
                        | aBuffer[iBufferPos + 2] << (8 * 1)
                        | aBuffer[iBufferPos + 3] << (8 * 0);

            // A first byte of 0x80 or more makes iLength negative. That, and any length reaching
            // past the buffer's end, fails before the position moves.
            if (iLength < 0 || iLength > aBuffer.Length - iBufferPos - 4)
                return (false);

            iBufferPos += 4;

            byte[] aData = new byte[iLength];
            Buffer.BlockCopy(aBuffer, iBufferPos, aData, 0, iLength);
            iBufferPos += iLength;

            Set(aData, iLength);
            return (true);
        }

        public void EncodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        public void DecodeV2(byte[] Data, ref int Offset, ref int Count)
        {
            throw new NotImplementedException();
        }

        private byte[] m_abValue;

        /// <summary>
        /// Setting Value sets BufferLength to its whole length.
        /// </summary>
        public byte[] Value
        {
            get { return m_abValue; }
            // A null Value gives BufferLength 0, so Encode writes just a zero length.
            set { Set(value, value == null ? 0 : value.Length); }
        }

        /// <summary>
        /// It changes only through Set, which the Value setter also calls.
        /// </summary>
        public int BufferLength { get; private set; }
    }
}
