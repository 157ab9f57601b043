/*
 * Plain data holder with settable properties for an authentication mode, a cipher, and the master
 * key and salt byte arrays; it has no behavior of its own.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng;
using static Cynotor.Vccb.Session.Call.Voip;

namespace Cynotor.Vccb
{
    class EncryptionInfo
    {
        public Messages.AdditionalCallControlVoipBearerMessage.EncryptionV2.EAuthentication Authentication { get; set; }
        public Messages.AdditionalCallControlVoipBearerMessage.EncryptionV2.ECipher Cipher { get; set; }
        public byte[] MasterKey { get; set; }
        public byte[] MasterSalt { get; set; }
        public EncryptionInfo()
        {

        }
    }
}
