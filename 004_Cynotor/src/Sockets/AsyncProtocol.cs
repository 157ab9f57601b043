namespace Cynotor.Sockets
{
    /// <summary>
    /// Framing of a CynotorAsyncConnection: CynotorAsync has a 5-byte header (4-byte big-endian
    /// length, 1 type byte) and a watchdog, OldCynotorAsync a 4-byte length only, RawTcp none.
    /// </summary>
    public enum AsyncProtocol
    {
        CynotorAsync,
        OldCynotorAsync,
        RawTcp
    }
}
