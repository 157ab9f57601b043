/*
 * Holds the fields of a fixed RTP header plus its payload and converts them to and from the
 * 12-byte big-endian wire layout. Clear sets the defaults the constructor uses. Callers fill the
 * public fields and payload, then call Encode, which writes the header through EncodeHeader and
 * appends the payload. Decode works the other way: it fills every field from a received buffer and
 * copies the bytes after the header into a new payload array.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;
using System.Net.NetworkInformation;

namespace Cynotor.Vccb.Private
{
    internal class RtpHeader
    {
        #region Private enumerations
        /// <summary>
        /// Payloadtype enum
        /// </summary>
        private enum EPayLoadType
        {
            PT_UNKNOWN = -1,
            PT_PCMU = 0,  /* 8kHz, 8 bit samples, variable frame size */
            PT_1016 = 1,  /* 8Hz..8kHz, 14 bit samples, 20ms frame */
            PT_G726_32 = 2,  /* 8kHz, 2 bit samples, packet size 5..7 byte */
            PT_GSM = 3,  /* 8 kHz, 33 Byte/Frame, 20 ms */
            PT_G723 = 4,  /* 8 kHz, 24 Byte/Frame, 30 ms */
            PT_DVI4_8000 = 5,  /* 8 kHz, 4 bit adpcm, 20 ms */
            PT_DVI4_16000 = 6,  /* 16 kHz, 4 bit adpcm, 20 ms */
            PT_LPC = 7,  /* 8 kHz, 8 Byte/Frame, 20 ms */

            PT_PCMA = 8,  /* 8 kHz, 8 bit samples, variable frame size */
            PT_G722 = 9,  /* 16 kHz, 4 bit samples, variable frame size */
            PT_L16_44100_2 = 10, /* 44.1 kHz, 2 channels , 16 bit linear */
            PT_L16_44100_1 = 11, /* 44.1 kHz, 1 channel , 16 bit linear */
            PT_QCELP = 12, /* 8 kHz, 22 Byte/Frame, 20 ms */
            PT_CN = 13, /* comfort noise, see RFC 1890 */
            PT_MPA = 14, /* audio/mpeg, see RFC 2250  */

            PT_G728 = 15,
            PT_DVI4_11025 = 16,
            PT_DVI4_22050 = 17,

            PT_G729 = 18,
            PT_ILBC = 97,
            PT_CYNOTOR_G729 = 118,
            PT_AMR = 114,
            PT_GSM_EFR = 115
        }
        /// <summary>
        /// Rtp header constants.
        /// </summary>
        private enum ERtpHeader
        {
            /// <summary>
            /// Size in bytes of the fixed RTP header; Encode places the payload right after it, and
            /// Decode treats everything past it as payload.
            /// </summary>
            eRtpHeaderSize = 12
        }

        #endregion
        /*----------------------------------------------
         * Variabler
         */
        public int m_iVersion;
        public bool m_bExtension;
        public int m_iContSrcIDCount;
        public bool m_bMarker;
        public int m_iPayLoadType;
        public ushort m_usSequenceNumber;
        public uint m_uiTimestamp;
        public uint m_uiSyncSrcID;
        public bool m_bPadding;

        public byte[]? m_pPayLoad;
        /// <summary>
        /// Number of payload bytes Encode copies. It must not exceed the length of m_pPayLoad, and
        /// m_pPayLoad must be set whenever this is nonzero.
        /// </summary>
        public uint m_uiPayLoadLength;


        public RtpHeader()
        {
            Clear();
        }
        public void Clear()
        {
            // Defaults are RTP version 2, no flags, payload type 18 (G729) and SSRC 1.
            this.m_iVersion = 2;
            this.m_bPadding = false;
            this.m_bExtension = false;
            this.m_iContSrcIDCount = 0;
            this.m_bMarker = false;
            this.m_iPayLoadType = (int)EPayLoadType.PT_G729;
            this.m_usSequenceNumber = 0;
            this.m_uiTimestamp = 0;
            this.m_uiSyncSrcID = 1;
            this.m_pPayLoad = null;
            this.m_uiPayLoadLength = 0;
        }

        public bool Encode(byte[] pBuff, uint uiMaxLength, uint uiLength)
        {
            // The buffer must hold the header plus the payload. For example, a 160-byte payload
            // needs uiMaxLength of at least 172; otherwise nothing is written and false is
            // returned.
            if (uiMaxLength < ((uint)ERtpHeader.eRtpHeaderSize) + this.m_uiPayLoadLength)
            {
                return false;
            }

            this.EncodeHeader(pBuff);               // Encode rtp header

            // With a zero length no copy happens, so a null payload is accepted.
            if (this.m_uiPayLoadLength > (uint)0) // Copy rtp payload
            {
                Buffer.BlockCopy(
                    this.m_pPayLoad!,
                    0,
                    pBuff,
                    (int)ERtpHeader.eRtpHeaderSize,
                    (int)this.m_uiPayLoadLength);
            }
            uiLength = (uint)ERtpHeader.eRtpHeaderSize + this.m_uiPayLoadLength;
            return true;
        }
        public void EncodeHeader(byte[] pBuff)
        {
            int i;
            // Zeroing first matters because byte 1 is built only with OR operations; without it,
            // bits left in the buffer from a previous packet would remain.
            for (i = 0; i < (int)ERtpHeader.eRtpHeaderSize; i++)
            {
                pBuff[i] = 0;
            }

            // Byte 0 packs the version in the top two bits, padding as 0x20, extension as 0x10 and
            // the CSRC count in the low four bits. For example, version 2 with no flags and a
            // count of 0 gives 0x80.
            pBuff[0] = (byte)((this.m_iVersion & 0x03) << 6);

            if (this.m_bPadding)
            {
                pBuff[0] |= 0x20;
            }

            if (this.m_bExtension)
            {
                pBuff[0] |= 0x10;
            }

            pBuff[0] |= (byte)(this.m_iContSrcIDCount & 0x0F);

            if (this.m_bMarker)
            {
                pBuff[1] |= 0x80;
            }

            // Byte 1 holds the marker in its top bit and the payload type in the low seven bits.
            // For example, payload type 18 with the marker set gives 0x92.
            pBuff[1] |= (byte)(this.m_iPayLoadType & 0x7F);

            // Multi-byte fields are written most significant byte first. For example, sequence
            // 0x1234 becomes 0x12, 0x34, and timestamp 0x01020304 becomes 01 02 03 04.
            pBuff[2] = (byte)((this.m_usSequenceNumber >> 8) & 0xFF);
            pBuff[3] = (byte)(this.m_usSequenceNumber & 0xFF);

            pBuff[4] = (byte)((this.m_uiTimestamp >> 24) & 0xFF);
            pBuff[5] = (byte)((this.m_uiTimestamp >> 16) & 0xFF);
            pBuff[6] = (byte)((this.m_uiTimestamp >> 8) & 0xFF);
            pBuff[7] = (byte)(this.m_uiTimestamp & 0xFF);

            pBuff[8] = (byte)((this.m_uiSyncSrcID >> 24) & 0xFF);
            pBuff[9] = (byte)((this.m_uiSyncSrcID >> 16) & 0xFF);
            pBuff[10] = (byte)((this.m_uiSyncSrcID >> 8) & 0xFF);
            pBuff[11] = (byte)(this.m_uiSyncSrcID & 0xFF);
        }

        public bool Decode(byte[] pBuff, uint uiLength)
        {
            // Buffers shorter than the fixed header are rejected before any field is changed.
            if (uiLength < (uint)ERtpHeader.eRtpHeaderSize)
            {
                return false;
            }

            this.m_iVersion = (pBuff[0] >> 6) & 0x03;

            this.m_bPadding = ((pBuff[0] >> 5) & 0x01) == 1;
            this.m_bExtension = ((pBuff[0] >> 4) & 0x01) == 1;

            this.m_iContSrcIDCount = pBuff[0] & 0x0F;

            this.m_bMarker = ((pBuff[1] >> 7) & 0x01) == 1;
            this.m_iPayLoadType = pBuff[1] & 0x7F;

            // Reassembles the big-endian sequence number; bytes 0x12 and 0x34 yield 0x1234.
            this.m_usSequenceNumber = (ushort)(((pBuff[2] << 8) & 0xFF00) + (pBuff[3] & 0xFF));

            this.m_uiTimestamp = ((uint)pBuff[4] << 24) +
                                 ((uint)pBuff[5] << 16) +
                                 ((uint)pBuff[6] << 8) +
                                 (uint)pBuff[7];

            this.m_uiSyncSrcID = ((uint)pBuff[8] << 24) +
                                 ((uint)pBuff[9] << 16) +
                                 ((uint)pBuff[10] << 8) +
                                 (uint)pBuff[11];

            // Every byte from offset 12 up to uiLength becomes the payload, so pBuff must hold at
            // least uiLength bytes. For example, a 172-byte packet yields 160 payload bytes, and
            // exactly 12 bytes yields none with a null payload.
            this.m_uiPayLoadLength = uiLength - (uint)ERtpHeader.eRtpHeaderSize;
            if (this.m_uiPayLoadLength > 0)
            {
                this.m_pPayLoad = new byte[this.m_uiPayLoadLength];
                Buffer.BlockCopy(pBuff, (int)ERtpHeader.eRtpHeaderSize, this.m_pPayLoad, 0, (int)this.m_uiPayLoadLength);
            }
            else
            {
                this.m_pPayLoad = null;
            }

            return true;
        }
    }
}
