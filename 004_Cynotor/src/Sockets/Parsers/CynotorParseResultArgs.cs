/*
 * Carries one parsed message from a parser's Completed event: its type and, for Data messages, a
 * buffer whose first Size bytes are the payload. The parsers reuse one instance and its buffer, so
 * handlers must copy whatever they keep before returning.
 */
using System;

namespace Cynotor.Sockets.Parsers
{
    internal class CynotorParseResultArgs : EventArgs
    {
        private byte[] buffer;
        private int size;
        private EMessageType eMesType;

        public byte[] Buffer
        {
            get
            {
                return buffer;
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
        }

        public EMessageType MessageType
        {
            get
            {
                return eMesType;
            }

            set
            {
                eMesType = value;
            }
        }

        /// <summary>
        /// The buffer may be longer than size, for example the 8192-byte default buffer holding a
        /// 256-byte payload. Messages without a body pass null and 0.
        /// </summary>
        public void SetBuffer(byte[] buffer, int size)
        {
            this.buffer = buffer;
            this.size = size;
        }
    }
}
