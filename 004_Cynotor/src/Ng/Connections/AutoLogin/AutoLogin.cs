/*
 * Runs a two-step auto-login exchange over HTTP. Start posts the product number and user name to
 * BaseUrl. The reply handler expects a status digit and a 16-hex-digit nonce, derives id and hash
 * from the nonce and the stored credentials with MD5, and builds an auto-login URL from them.
 * AutoLoginCompleted is raised on each completion under the shared synchronization lock, with any
 * transport error and the URL, which stays empty when the request failed or the reply did not
 * match.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;
using static cynotor.ng;
using System.Text;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.AutoLogin
{
    public class AutoLogin
    {
        /// <summary>
        /// Built from ApplicationName when the object is created; as a public field it can be
        /// changed before Start, and it is also the base of the URL built from the nonce.
        /// </summary>
        public string BaseUrl = String.Format("https://www.{0}.com/mobile/autologin/", ApplicationName);

        public AutoLogin(string username, string passwordhash, uint wxxproductnr)
        {
            _Username = username;
            _PasswordHash = passwordhash;
            _WxxProductNr = wxxproductnr;
        }

        private void CalculateAutoLoginParams(String nonce, out String id, out String hash)
        {
            // idBase joins the nonce, the hex of UHash1 from the MD5 of the lower-cased user name,
            // the stored password hash and the nonce again with dashes. id is the lower-case hex
            // of UHash1 from its MD5, while hash depends on the user name alone.
            String idBase = String.Format("{0}-{1:x}-{2}-{3}", nonce, encryption.md5.Get(_Username.ToLower()).UHash1, _PasswordHash, nonce);
            id = String.Format("{0:x}", encryption.md5.Get(idBase).UHash1);
            hash = String.Format("{0:x}", encryption.md5.Get(_Username.ToLower()).UHash1);
        }

        public void Start()
        {
            using (var logEntryFuncCall = CLogTrace.FwFunctionEntry(Activity.General, null))
            {
                logtrace.FwTrace(Activity.General, "Using URL: {0}", BaseUrl);

                WebClient client = new WebClient();
                client.UploadStringCompleted += NonceRequestCompleted;
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                client.Encoding = Encoding.UTF8;

                client.UploadStringAsync(new Uri(BaseUrl), "POST", String.Format("productnr={0}&user={1}", _WxxProductNr, _Username));
            }
        }

        private void NonceRequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            string autologinUrl = "";

            if (e.Error == null)
            {
                // The pattern is anchored at both ends, so the trimmed reply matches whole or not
                // at all and the loop body runs at most once, for example for
                // [1,"0123456789abcdef"].
                Regex regex = new Regex("^\\[(\\d{1}),\"([A-Fa-f0-9]{16})\"\\]$");
                for (Match nonceMatch = regex.Match(e.Result.Trim()); nonceMatch.Success; nonceMatch = nonceMatch.NextMatch())
                {
                    String respStatus = nonceMatch.Groups[1].Value;
                    String nonceValue = nonceMatch.Groups[2].Value;

                    // Any status other than 1 leaves autologinUrl empty.
                    if (respStatus == "1")
                    {
                        String id;
                        String hash;
                        CalculateAutoLoginParams(nonceValue, out id, out hash);
                        autologinUrl = String.Format("{0}?nonce={1}&id={2}&hash={3}&productnr={4}",
                                                   BaseUrl, nonceValue, id, hash, _WxxProductNr);
                    }
                }
            }

            lock (synchronization)
            {
                using (var logEntryFuncCall = CLogTrace.FwFunctionEntry(Activity.General, null))
                {
                    if (AutoLoginCompleted != null)
                        AutoLoginCompleted(this, new AutoLoginEventArgs(e.Error, autologinUrl));
                }
            }
        }

        public event EventHandler<AutoLoginEventArgs> AutoLoginCompleted;

        public class AutoLoginEventArgs : EventArgs
        {
            public AutoLoginEventArgs(Exception Exception, string AutoLoginUrl)
            {
                this.Exception = Exception;
                this.AutoLoginUrl = AutoLoginUrl;
            }

            public string AutoLoginUrl;
            public Exception Exception;
        }

        private string _Username;
        private string _PasswordHash;
        private UInt32 _WxxProductNr;
    }
}
