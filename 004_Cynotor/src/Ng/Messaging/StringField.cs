/*
 * Encodes text as a four-byte big-endian length, then the UTF-8 bytes, then a terminating zero
 * byte, with the length counting that zero. Decode validates the header and terminator before
 * building Value. CPasswordField keeps the same wire format and only changes ToString.
 */
using System;
using System.Text;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Implements a string field. A C string is stored with a 4 byte header identifying the number of bytes including terminating
    /// '\0' null char.
    /// Encoding: 
    ///    Length (4 bytes)
    ///    Text   (including terminating '\0')
    /// </summary>
    public class CStringField : IField, IClearable
    {
        public static implicit operator CStringField(string value)
        {
            CStringField pReturn = new CStringField();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator string(CStringField value)
        {
            return (value.Value);
        }

        public CStringField()
        {
        }

        public CStringField(string value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value ?? string.Empty;
        }

        /// <summary>
        /// Shared by Encode and Decode. GetBytes emits no byte-order mark, and invalid byte
        /// sequences decode to the replacement character rather than throwing.
        /// </summary>
        private UTF8Encoding _encoding = new UTF8Encoding();


        public void Clear()
        {
           Value = string.Empty;
        }

        /// <summary>
        /// A null Value is set to an empty string on the field itself before encoding. For example,
        /// "abc" encodes to 8 bytes, 00 00 00 04 61 62 63 00, and an empty string encodes to 00 00
        /// 00 01 00.
        /// </summary>
        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
           if (Value == null) Value = string.Empty;

            byte[] pByteArray = _encoding.GetBytes(Value);

            // 32-bit length + string + null char
            if (aBuffer.Length < iBufferPos + 4 + pByteArray.Length + 1)
                return (false);

            // The header counts UTF-8 bytes, not characters, plus one for the zero byte; "é" is
            // two bytes, so its header holds 3.
            Buffer.SetByte(aBuffer, iBufferPos + 0, (byte)((pByteArray.Length + 1) >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos + 1, (byte)((pByteArray.Length + 1) >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos + 2, (byte)((pByteArray.Length + 1) >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos + 3, (byte)((pByteArray.Length + 1) >> (8 * 0)));
            iBufferPos += 4;

            // String
            Buffer.BlockCopy(pByteArray, 0, aBuffer, iBufferPos, pByteArray.Length);
            iBufferPos += pByteArray.Length;

            // Null terminating char
            Buffer.SetByte(aBuffer, iBufferPos, 0);
            iBufferPos += 1;

            return (true);
        }

        /// <summary>
        /// The position moves past the four header bytes before the length is checked, so a false
        /// result after that point leaves iBufferPos four bytes further on.
        /// </summary>
        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            int iLength = aBuffer[iBufferPos + 0] << (8 * 3)
                        | aBuffer[iBufferPos + 1] << (8 * 2)
                        | aBuffer[iBufferPos + 2] << (8 * 1)
                        | aBuffer[iBufferPos + 3] << (8 * 0);
            iBufferPos += 4;

            // A header with its top bit set reads as negative and is rejected. Zero is rejected
            // too, because a valid string carries at least its terminating zero byte.
            if (iLength < 0)
                return (false);
            else if (iLength == 0)
            {
                return (false);
            }
            else if (iLength > aBuffer.Length - iBufferPos)
                return (false);
            else if (aBuffer[iBufferPos + iLength - 1] != 0)
                return (false);
            else
            {
                // Only the final byte is checked for zero, so zero bytes inside the text stay in
                // Value; adding the full length also skips the terminator.
                Value = _encoding.GetString(aBuffer, iBufferPos, iLength - 1);
                iBufferPos += iLength;
            }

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
        public string Value { get; set; }
    }

    /// <summary>
    /// Same encoding as CStringField. Only ToString differs, returning a fixed mask instead of the
    /// text.
    /// </summary>
    public class CPasswordField : CStringField
    {
        public static implicit operator CPasswordField(string value)
        {
            CPasswordField pReturn = new CPasswordField();
            pReturn.Value = value;
            return (pReturn);
        }
        public static implicit operator string(CPasswordField value)
        {
            return (value.Value);
        }
        public override string ToString()
        {
            return "*****";
        }
    }
}
