/*
 * Makes a List of fields into one field by writing its count and then each element in order.
 * Decode rebuilds the list from new elements.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Implements a list of fields of one type.
    /// Encoding:
    ///    Count (4 bytes, big-endian)
    ///    Each field in its own encoding
    /// </summary>
    public class CFieldArray<T> : List<T>, IField, IClearable where T : IField, new()
    {
        public override string ToString()
        {
            // Each element shows through its own ToString; an empty array gives [].
            return "[" + string.Join(", ", this) + "]";
        }

        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            // Only the count's four bytes are checked here; each element checks its own room.
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Count >> (8 * 3)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Count >> (8 * 2)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Count >> (8 * 1)));
            Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Count >> (8 * 0)));

            // When an element fails, false comes back with the count and earlier elements already
            // written and iBufferPos past them.
            foreach (T field in this)
            {
                if (!field.Encode(ref aBuffer, ref iBufferPos))
                    return (false);
            }

            return (true);
        }

        public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if (aBuffer.Length < iBufferPos + 4)
                return (false);

            int iCount = aBuffer[iBufferPos++] << (8 * 3)
                       | aBuffer[iBufferPos++] << (8 * 2)
                       | aBuffer[iBufferPos++] << (8 * 1)
                       | aBuffer[iBufferPos++] << (8 * 0);

            // Every field takes at least one byte.
            if (iCount < 0 || iCount > aBuffer.Length - iBufferPos)
                return (false);

            // Old elements are dropped first, so a reused array holds only what was decoded.
            base.Clear();
            for (int i = 0; i < iCount; i++)
            {
                T field = new T();
                // On failure the list keeps the elements decoded so far.
                if (!field.Decode(ref aBuffer, ref iBufferPos))
                    return (false);
                Add(field);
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
    }
}
