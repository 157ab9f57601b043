using System;

namespace Cynotor.Sockets.Parsers
{
    /// <summary>
    /// The body buffer of a frame longer than the parser's default buffer. It grows as the body
    /// arrives, up to the frame's size, so a header alone does not take the memory it declares.
    /// </summary>
    internal static class FrameBuffer
    {
        internal static void Ensure(ref byte[] buffer, int needed, int frameSize, int minimumSize)
        {
            int current = (buffer == null) ? 0 : buffer.Length;
            if (current >= needed)
            {
                return;
            }

            Array.Resize(ref buffer, Math.Min(frameSize, Math.Max(needed, Math.Max(current * 2, minimumSize))));
        }
    }
}
