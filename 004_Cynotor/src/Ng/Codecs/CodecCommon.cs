/*
 * Lists the codecs the library knows and gives two stateless switch lookups keyed by them: the RTP
 * payload type number, and the payload bytes one 20 ms frame takes. Both fall back to 0 for any
 * codec they do not list. So for payload type the caller cannot tell an unlisted codec from PCMU,
 * and for frame size it cannot tell one from a codec with no fixed size.
 */
using System;

namespace Cynotor.Ng.Codecs
{
    [global::System.Reflection.ObfuscationAttribute(Exclude = false, Feature = "renaming")]
    public enum ECodec
    {
        /// <summary>
        /// Only G711A has an explicit value and each later member is one more than the one before,
        /// so G711U is 2 and G722_1 is 36; inserting a member shifts every later number.
        /// </summary>
        G711A = 1,
        G711U,
        G723,
        G726,
        G729a,
        GsmFr,
        iLBC,
        G722,
        Silk_8khz,
        Silk_12khz,
        Silk_16khz,
        AMR_OA_12K2,
        AMR_OA_10K2,
        AMR_OA_7K95,
        AMR_OA_7K4,
        AMR_OA_6K7,
        AMR_OA_5K9,
        AMR_OA_5K15,
        AMR_OA_4K75,
        GsmEfr,
        AMR_BE_12K2,
        AMR_BE_10K2,
        AMR_BE_7K95,
        AMR_BE_7K4,
        AMR_BE_6K7,
        AMR_BE_5K9,
        AMR_BE_5K15,
        AMR_BE_4K75,
        T38,
        OPUS,
        AMR_NB_OA,
        AMR_NB_BE,
        AMR_WB_OA,
        AMR_WB_BE,
        SILK,
        G722_1
    };

    public class Codecs
    {
        /// <summary>
        /// Numbers below 96 come from the fixed RTP audio profile range and 96 and up lie in the
        /// dynamic range. iLBC and Silk_16khz both return 98, and every AMR rate returns 114, so
        /// the number alone does not identify the codec or its rate.
        /// </summary>
        public static Byte GetRtpPayloadType(ECodec eCodec)
        {
            switch (eCodec)
            {
                case ECodec.G711A:
                    return (byte)8;
                case ECodec.G711U:
                    return (byte)0;
                case ECodec.G723:
                    return (byte)4;
                case ECodec.G729a:
                    return (byte)18;
                case ECodec.GsmFr:
                    return (byte)3;
                case ECodec.iLBC:
                    return (byte)98;
                case ECodec.G722:
                    return (byte)9;
                case ECodec.G726:
                    return (byte)2;
                case ECodec.Silk_8khz:
                    return (byte)96;
                case ECodec.Silk_12khz:
                    return (byte)97;
                case ECodec.Silk_16khz:
                    return (byte)98;
				case ECodec.AMR_OA_12K2:
					return (byte)114;
				case ECodec.AMR_OA_10K2:
					return (byte)114;
				case ECodec.AMR_OA_7K95:
					return (byte)114;
				case ECodec.AMR_OA_7K4:
					return (byte)114;
				case ECodec.AMR_OA_6K7:
					return (byte)114;
				case ECodec.AMR_OA_5K9:
					return (byte)114;
				case ECodec.AMR_OA_5K15:
					return (byte)114;
				case ECodec.AMR_OA_4K75:
					return (byte)114;
				case ECodec.GsmEfr:
					return (byte)115;
				case ECodec.AMR_BE_12K2:
					return (byte)114;
				case ECodec.AMR_BE_10K2:
					return (byte)114;
				case ECodec.AMR_BE_7K95:
					return (byte)114;
				case ECodec.AMR_BE_7K4:
					return (byte)114;
				case ECodec.AMR_BE_6K7:
					return (byte)114;
				case ECodec.AMR_BE_5K9:
					return (byte)114;
				case ECodec.AMR_BE_5K15:
					return (byte)114;
				case ECodec.AMR_BE_4K75:
					return (byte)114;
                // Reached by T38, OPUS, the AMR_NB and AMR_WB entries, SILK, G722_1 and any
                // integer cast outside the enum; all of them get 0.
                default:
                    return 0; /*force it to pcmu*/
            }
        }

        /// <summary>
        /// Size is rate times 20 ms: G711A sends 8000 one-byte samples per second, so 8000 × 0.020
        /// = 160 bytes, and G729a at 8 kbit/s gives 8000 × 0.020 / 8 = 20 bytes.
        /// </summary>
        public static UInt32 GetCodecPayloadSize20msFrame(ECodec eCodec)
        {
            switch (eCodec)
            {
                case ECodec.G711A:
                    return 160;
                case ECodec.G711U:
					return 160;
                case ECodec.G723:
					return 16;
                case ECodec.G729a:
					return 20;
                case ECodec.GsmFr:
					return 33;
                case ECodec.iLBC:
					return 38;
				case ECodec.G722:
					return 160;
				case ECodec.G726:
					return 80;
				// No fixed frame size, so 0, the same value the default case gives unlisted
				// codecs.
				case ECodec.Silk_8khz:
					return 0; //dynamic
				case ECodec.Silk_12khz:
					return 0; //dynamic
				case ECodec.Silk_16khz:
					return 0; //dynamic
				// Each AMR_OA size is one byte more than the matching AMR_BE size below, for
				// example 33 for AMR_OA_12K2 against 32 for AMR_BE_12K2.
				case ECodec.AMR_OA_12K2:
					return 33;
				case ECodec.AMR_OA_10K2:
					return 28;
				case ECodec.AMR_OA_7K95:
					return 22;
				case ECodec.AMR_OA_7K4:
					return 21;
				case ECodec.AMR_OA_6K7:
					return 19;
				case ECodec.AMR_OA_5K9:
					return 17;
				case ECodec.AMR_OA_5K15:
					return 15;
				case ECodec.AMR_OA_4K75:
					return 14;
				case ECodec.GsmEfr:
					return 32;
				case ECodec.AMR_BE_12K2:
					return 32;
				case ECodec.AMR_BE_10K2:
					return 27;
				case ECodec.AMR_BE_7K95:
					return 21;
				case ECodec.AMR_BE_7K4:
					return 20;
				case ECodec.AMR_BE_6K7:
					return 18;
				case ECodec.AMR_BE_5K9:
					return 16;
				case ECodec.AMR_BE_5K15:
					return 14;
				case ECodec.AMR_BE_4K75:
					return 13;
                default:
                    return 0;
            }
        }
    }
}
