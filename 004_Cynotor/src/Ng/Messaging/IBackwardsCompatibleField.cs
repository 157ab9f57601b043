namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// A field marked [BackwardsCompatible] is written in its old layout inside the version 0
    /// block of its element, and in its own layout after that block.
    /// </summary>
    public interface IBackwardsCompatibleField
    {
        bool EncodeBackwardsCompatible(ref byte[] Buffer, ref int BufferPos);
        bool DecodeBackwardsCompatible(ref byte[] Buffer, ref int BufferPos);
    }
}
