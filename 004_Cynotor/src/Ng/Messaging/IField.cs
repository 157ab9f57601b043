namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// A field of an information element. Encode and Decode work at iBufferPos and move it past
    /// the field; they return false when the buffer is too short.
    /// </summary>
    public interface IField
    {
        bool Encode(ref byte[] aBuffer, ref int iBufferPos);
        bool Decode(ref byte[] aBuffer, ref int iBufferPos);
        void EncodeV2(byte[] Data, ref int Offset, ref int Count);
        void DecodeV2(byte[] Data, ref int Offset, ref int Count);
    }
}
