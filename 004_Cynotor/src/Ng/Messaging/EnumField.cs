/*
 * Wraps an enum value as a message field, converting it to an int for the wire and back with
 * Enum.ToObject. Both directions check that four bytes fit before touching the buffer.
 */
using System;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Implements an enum field, sent as its value in a 32 bit signed big-endian integer like
    /// CIntField.
    /// </summary>
    public class CEnumField<T> : IField, IClearable where T : struct, Enum
    {
        public static implicit operator CEnumField<T>(T value)
        {
            CEnumField<T> pReturn = new CEnumField<T>();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator T(CEnumField<T> value)
        {
            return (value.Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public void Clear()
        {
            // default(T) is the zero value, which may not be a named member.
            Value = default(T);
        }

        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            // On false nothing is written and iBufferPos stays put.
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            // Convert.ToInt32 throws OverflowException when an enum's underlying value does not
            // fit in an int.
            int iValue = Convert.ToInt32(Value);

            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iValue >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iValue >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iValue >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iValue >> (8 * 0)));

            return (true);
        }

        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            // For example, 00 00 00 02 gives 2, which in VtpTcpProxyMessage.EMessageType reads as
            // CmdWriteData.
            int iValue = aBuffer[iBufferPos++] << (8 * 3)
                       | aBuffer[iBufferPos++] << (8 * 2)
                       | aBuffer[iBufferPos++] << (8 * 1)
                       | aBuffer[iBufferPos++] << (8 * 0);

            // A number without a named member is kept as it is.
            Value = (T)Enum.ToObject(typeof(T), iValue);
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

        /// <summary>
        /// It holds default(T) until set, even without Clear, since no constructor calls Clear.
        /// </summary>
        public T Value { get; set; }
    }
}
