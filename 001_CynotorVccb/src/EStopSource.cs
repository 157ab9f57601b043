/*
 * Which audio side stopped, capture or render, reported through IMediaOut.Stopped.
 */
namespace Cynotor.Vccb;

public enum EStopSource
{
    Unknown,
    Capture,
    Render
}
