/*
 * Why capture or rendering stopped, passed with EStopSource to IMediaOut.Stopped.
 */
namespace Cynotor.Vccb;

public enum EStopReason
{
    Unknown,
    NoAccess,
    Unavailable
}
