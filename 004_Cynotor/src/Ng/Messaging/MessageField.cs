using System;
using System.Text;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Implements a message carried inside a field.
    /// Encoding:
    ///    Length (4 bytes, big-endian)
    ///    The encoded message
    /// Decode keeps a copy of the bytes and decodes them into a new T the first time Value is
    /// read, so a decoded message never lands in a message that was assigned before (such as an
    /// Instance). Bytes that were never read are encoded back as they came.
    /// </summary>
    public class CMessageField<T> : IField, IClearable, IToStringable where T : CMessage, new()
    {
        private T m_cValue;
        private byte[] m_abEncoded;

        public static implicit operator CMessageField<T>(T value)
        {
            CMessageField<T> pReturn = new CMessageField<T>();
            pReturn.Value = value;
            return (pReturn);
        }

        public T Value
        {
            get
            {
                if (m_cValue == null)
                {
                    m_cValue = new T();
                    if (m_abEncoded != null)
                        m_cValue.Decode(m_abEncoded, m_abEncoded.Length);
                }
                m_abEncoded = null;
                return (m_cValue);
            }
            set
            {
                m_cValue = value;
                m_abEncoded = null;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            ((IToStringable)Value).ToString(ref sb);
            return sb.ToString();
        }

        void IToStringable.ToString(ref StringBuilder sb)
        {
            sb.Append("\r\n").Append(ToStringIndenter1.Indent);
            ((IToStringable)Value).ToString(ref sb);
        }

        /// <summary>
        /// Lets go of the message rather than clearing it, as it may be shared.
        /// </summary>
        public void Clear()
        {
            m_cValue = null;
            m_abEncoded = null;
        }

        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            int iLengthPos = iBufferPos;
            iBufferPos += 4;

            if (m_abEncoded != null)
            {
                if (aBuffer.Length < iBufferPos + m_abEncoded.Length)
                    return (false);

                Buffer.BlockCopy(m_abEncoded, 0, aBuffer, iBufferPos, m_abEncoded.Length);
                iBufferPos += m_abEncoded.Length;
            }
            else
            {
                // The message grows aBuffer itself when it runs out of room.
                Value.PreEncode();
                Value.Encode(ref aBuffer, ref iBufferPos);
                Value.PostEncode();
            }

            int iLength = iBufferPos - iLengthPos - 4;
            Buffer.SetByte(aBuffer, iLengthPos + 0, (byte)(iLength >> (8 * 3)));
            Buffer.SetByte(aBuffer, iLengthPos + 1, (byte)(iLength >> (8 * 2)));
            Buffer.SetByte(aBuffer, iLengthPos + 2, (byte)(iLength >> (8 * 1)));
            Buffer.SetByte(aBuffer, iLengthPos + 3, (byte)(iLength >> (8 * 0)));

            return (true);
        }

        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            CBinaryField cEncoded = new CBinaryField();
            if (!cEncoded.Decode(ref aBuffer, ref iBufferPos))
                return (false);

            m_cValue = null;
            m_abEncoded = cEncoded.Value;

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
    }
}
