/*
 * Splits a TCP byte stream into framed messages. Each frame has a 5-byte header, whose first four
 * bytes are a big-endian payload length and whose fifth byte is the message type, followed by the
 * payload for Data messages. Parse accepts any chunking of the stream, because header and body
 * progress stay in cursors between calls. Each finished message is raised through Completed with a
 * shared CynotorParseResultArgs. Payloads up to 8192 bytes are collected in a fixed buffer and
 * larger ones in longBuffer, up to a 1 GiB limit.
 */
using System;
using System.Net;

namespace Cynotor.Sockets.Parsers
{
    internal sealed class CynotorProtocol
    {
        #region Private fields

        private const int defaultBufferSize = 1024 * 8;
        private const int headerSize = 5;
        /// <summary>
        /// Largest accepted payload is 1 GiB; a larger or negative length makes Parse return false.
        /// </summary>
        private const int maxDataLimit = 1024*1024*1024;
        #endregion

        #region Private fields

        byte[] headerBuffer = new byte[headerSize];
        byte[] defaultBuffer = new byte[defaultBufferSize];

        /// <summary>
        /// Used only for payloads above defaultBufferSize. Reset drops it after each such frame, so
        /// the array handed to Completed is not written again.
        /// </summary>
        byte[] longBuffer = null;

        /// <summary>
        /// Counts the header bytes received so far, from 0 to 5; it stays at 5 while a Data body is
        /// being read.
        /// </summary>
        private int headerCursor;
        private int dataCursor;
        private int wantedDataSize;

        private CynotorParseResultArgs result = new CynotorParseResultArgs();

        #endregion

        #region Constructor

        public CynotorProtocol()
        {
            Reset();
        }

        /// <summary>
        /// Prepares for the next frame; called after each complete Data frame.
        /// </summary>
        private void Reset()
        {
            headerCursor = 0;
            dataCursor = 0;
            wantedDataSize = 0;

            longBuffer = null;
        }
        #endregion

        #region Events

        public event EventHandler<CynotorParseResultArgs> Completed;

        #endregion        

        #region Parse logic

        /// <summary>
        /// Returns false when size is not positive, when nothing is subscribed to Completed, or
        /// when a Data header carries an out-of-range length. True means the chunk was consumed and
        /// any partial state was saved for the next call. Only the first size bytes of buffer are
        /// read.
        /// </summary>
        public bool Parse(byte[] buffer, int size)
        {
            if (size <= 0)
            {
                return false;
            }

            if (Completed == null)
            {
                return false;
            }
            
            int cursor = 0;

            while (true)
            {
                // Header handling
                while (headerCursor < headerSize)
                {                    
                    // There are too few bytes to finish the header, so the parser keeps what
                    // arrived and waits. For example, 3 bytes with headerCursor 0 leave
                    // headerCursor at 3, and the next call copies the missing 2 bytes first.
                    if (size - cursor < headerSize - headerCursor)
                    {
                        Buffer.BlockCopy(buffer, cursor, headerBuffer, headerCursor, size - cursor);

                        headerCursor += size - cursor;
                        return true;
                    }
                    else
                    {                        
                        // Fill header buffer
                        int iCopySize = headerSize - headerCursor;
                        Buffer.BlockCopy(buffer, cursor, headerBuffer, headerCursor, iCopySize);

                        cursor += iCopySize;
                        headerCursor += iCopySize;

                        // The fifth byte selects the type. Types other than Data carry no body, so
                        // they are reported at once with a null buffer, and headerCursor returns
                        // to 0 so the loop reads the next header.
                        result.MessageType = (EMessageType)headerBuffer[4];

                        switch (result.MessageType)
                        {
                            case EMessageType.WatchdogRequest:
                                result.SetBuffer(null, 0);
                                if (Completed != null) Completed(this, result);
                                headerCursor = 0;
                                break;
                            case EMessageType.WatchdogResponse:
                                result.SetBuffer(null, 0);
                                if (Completed != null) Completed(this, result);
                                headerCursor = 0;
                                break;
                            case EMessageType.DisableWatchdog:
                                result.SetBuffer(null, 0);
                                if (Completed != null) Completed(this, result);
                                headerCursor = 0;
                                break;
                            case EMessageType.Data:
                                // Parse Header
                                wantedDataSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(headerBuffer, 0));

                                // Data length security limit (1 gig)
                                if ((wantedDataSize < 0) || (wantedDataSize > maxDataLimit))
                                {
                                    // Too much data, drop
                                    return false;
                                }

                                // Init whatever buffer we should do
                                if (wantedDataSize > defaultBufferSize)
                                {
                                    // The length comes from bytes 0 to 3 in network order; for
                                    // example, 00 00 01 00 is 256, which fits defaultBuffer. Only
                                    // lengths over 8192 reach this call, which receives the first
                                    // fill need (at most 16384), the full length and a 16384 step.
                                    FrameBuffer.Ensure(ref longBuffer, Math.Min(wantedDataSize, defaultBufferSize * 2), wantedDataSize, defaultBufferSize * 2);
                                }
                                // Leaving headerCursor at 5 ends the header loop and sends control
                                // to body handling.
                                break;
                            default:
                                result.SetBuffer(null, 0);
                                if (Completed != null) Completed(this, result);
                                headerCursor = 0;
                                break;
                        }                                                                        
                    }
                }

                // The chunk ended exactly after a header or frame, so any body starts in the next
                // call.
                if (size == cursor)
                {
                    return true;
                }

                // Body handling 

                if (size - cursor < wantedDataSize - dataCursor)
                {
                    // We did not receive a full frame

                    if (wantedDataSize > defaultBufferSize)
                    {
                        // For a partial body over 8192 bytes, Ensure is called with the number of
                        // bytes held after this copy before the copy is made.
                        FrameBuffer.Ensure(ref longBuffer, dataCursor + size - cursor, wantedDataSize, defaultBufferSize * 2);
                        Buffer.BlockCopy(buffer, cursor, longBuffer, dataCursor, size - cursor);
                        dataCursor += size - cursor;
                        return true;
                    }
                    else
                    {
                        // A partial body that fits within 8192 bytes is copied straight into
                        // defaultBuffer at dataCursor.
                        Buffer.BlockCopy(buffer, cursor, defaultBuffer, dataCursor, size - cursor);
                        dataCursor += size - cursor;
                        return true;
                    }
                }
                else
                {
                    // We did receive a full frame                                

                    if (wantedDataSize > defaultBufferSize)
                    {
                        // The remaining bytes of the frame are wantedDataSize minus dataCursor.
                        // Anything past them stays in buffer, and the outer loop parses it as the
                        // next header. For example, a 300-byte chunk that ends a frame with 100
                        // bytes moves cursor to 100 and leaves 200 bytes for the loop.
                        int iCopySize = wantedDataSize - dataCursor;
                        FrameBuffer.Ensure(ref longBuffer, wantedDataSize, wantedDataSize, defaultBufferSize * 2);
                        Buffer.BlockCopy(buffer, cursor, longBuffer, dataCursor, iCopySize);

                        result.SetBuffer(longBuffer, wantedDataSize);
                        if (Completed != null) Completed(this, result);
                        cursor += iCopySize;

                        Reset();
                    }
                    else
                    {
                        int iCopySize = wantedDataSize - dataCursor;
                        Buffer.BlockCopy(buffer, cursor, defaultBuffer, dataCursor, iCopySize);

                        // defaultBuffer is handed out and then reused by later frames, so a
                        // handler must copy the payload before the next Parse call.
                        result.SetBuffer(defaultBuffer, wantedDataSize);
                        if (Completed != null) Completed(this, result);
                        cursor += iCopySize;

                        Reset();
                    }                    
                }                
            }            
        }        
        
        #endregion
    }
}
