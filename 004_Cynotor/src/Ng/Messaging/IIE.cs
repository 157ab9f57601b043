namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// An information element: a CIE or a CIEArray. On the wire it is identified by IEHashBytes
    /// (the MD5 of its class name); Decode reads exactly iSize bytes.
    /// </summary>
    public interface IIE
    {
        bool Present { get; }
        byte[] IEHashBytes { get; }
        long IEHashNumber { get; }
        string Name { get; }
        bool Encode(ref byte[] aBuffer, ref int iBufferPos);
        bool Decode(ref byte[] aBuffer, ref int iBufferPos, int iSize);
    }
}
