namespace Cynotor.Sockets
{
    /// <summary>
    /// Type byte of a CynotorAsync frame header; the values are on the wire.
    /// </summary>
    public enum EMessageType : byte
    {
        WatchdogRequest = 1,
        WatchdogResponse = 2,
        Data = 3,
        DisableWatchdog = 4
    }
}
