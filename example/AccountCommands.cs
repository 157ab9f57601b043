/*
 * Console commands for the account side of the library, each a static method tagged with Command
 * and a name that takes the words typed after that name as its arguments. Connect and disconnect
 * drive the shared connection, and logon and logoff drive the shared account. Create, labels and
 * feedback start a request, print what its Start returns, and report the outcome later through a
 * Callbacks object. Setting, account, cstest and relay print what they read straight away.
 */
using System.Linq;
using Cynotor.Vccb;
using Cynotor.Vccb.Labels;
using Cynotor.Vccb.Session;
using Cynotor.Vccb.Session.Account;
using Outbound = Cynotor.Vccb.Session.Outbound.ConnectionServer;

namespace Example
{
    /// <summary>
    /// Connection and account commands.
    /// </summary>
    static partial class Program
    {
        /// <summary>
        /// Starts the shared connection object; the words after the command are ignored.
        /// </summary>
        [Command("connect")]
        static void Connect(string[] a) => vccb.connection.Start();

        /// <summary>
        /// Cancels whatever the shared connection is doing; no arguments are read.
        /// </summary>
        [Command("disconnect")]
        static void Disconnect(string[] a) => vccb.connection.Cancel();

        /// <summary>logon user password</summary>
        [Command("logon")]
        static void Logon(string[] a) => vccb.account.Logon(a[0], cynotor.ng.encryption.md5.Get(a[1]).Hash.ToLower());

        /// <summary>fblogon token userid</summary>
        [Command("fblogon")]
        static void FacebookLogon(string[] a) => vccb.account.FacebookLogon(a[0], a[1]);

        [Command("cancellogon")]
        static void CancelLogon(string[] a) => vccb.account.CancelLogon();

        [Command("logoff")]
        static void Logoff(string[] a) => vccb.account.Logoff();

        /// <summary>What the account holds now.</summary>
        [Command("account")]
        static void Account(string[] a)
        {
            CAccount account = vccb.account;
            // Prints each field as a labelled key=value word, so the output can be matched by
            // name.
            Print("result account", account.DisplayName, "phones=" + Numbers(account.PhoneNrs),
                "voipin=" + account.VoipInPhoneNr, "country=" + account.eCountry, "wxx=" + account.WxxProductNr, "publicaddress=" + account.PublicAddress);
        }

        /// <summary>create user password country [email]</summary>
        [Command("create")]
        static void Create(string[] a)
        {
            // Country must parse as an integer, or int.Parse throws; the email is optional, so
            // "create bob pw 31" sends an empty address.
            var user = new NewUser { _Username = a[0], _Password = a[1], _Country = int.Parse(a[2]), _EmailAddress = a.Length > 3 ? a[3] : "", _Description = "" };
            // Print shows what Start returns straight away; success or failure arrives later
            // through the Callbacks methods.
            Print("result create", new CreateNewUser().Start(user, new Callbacks()));
        }

        /// <summary>
        /// Like create, the label list itself comes later through ILabelQuery.Success.
        /// </summary>
        [Command("labels")]
        static void Labels(string[] a) => Print("result labels", new LabelQuery().Start(new Callbacks()));

        /// <summary>feedback user issuetype text...</summary>
        [Command("feedback")]
        static void Feedback(string[] a) => Print("result feedback", new SendFeedback(vccb.connection).Start(a[0], int.Parse(a[1]), string.Join(" ", a.Skip(2)), new Callbacks()));

        /// <summary>setting key: the client setting as a string, an integer or a bool.</summary>
        [Command("setting")]
        static void Setting(string[] a)
        {
            // Tries string, then int, then bool, and prints only the first lookup that returns
            // true; "none" is printed only when all three return false.
            if (vccb.account.getClientSetting(a[0], out string text))
                Print("result setting", a[0], "string", text);
            else if (vccb.account.getClientSetting(a[0], out int number))
                Print("result setting", a[0], "int", number);
            else if (vccb.account.getClientSetting(a[0], out bool flag))
                Print("result setting", a[0], "bool", flag);
            else
                Print("result setting", a[0], "none");
        }

        [Command("cstest")]
        static void ConnectionServerTest(string[] a) => Print("result cstest", Outbound.Test.Start());

        [Command("relay")]
        static void RelayToUserServer(string[] a) => Print("result relay", Outbound.RelayToUserServer.Start());

        /// <summary>
        /// Each command passes a new instance, and the methods are explicit interface
        /// implementations, so only the request objects can call them.
        /// </summary>
        class Callbacks : CreateNewUser.ICreateNewUser, LabelQuery.ILabelQuery, SendFeedback.ISendFeedback
        {
            void CreateNewUser.ICreateNewUser.Success() => Print("callback CreateNewUser.Success");
            /// <summary>
            /// After a "|" separator, appends what ErrorTexts gives for an empty title and content.
            /// </summary>
            void CreateNewUser.ICreateNewUser.Failed(string error) => Print("callback CreateNewUser.Failed", error, "|", ErrorTexts("", ""));
            /// <summary>
            /// Each label prints as Product/Brand/WxxProduct Description, joined with ", "; an
            /// empty list prints nothing after the event name.
            /// </summary>
            void LabelQuery.ILabelQuery.Success(LabelList labels) => Print("callback LabelQuery.Success", string.Join(", ", labels.Select(l => $"{l.Product}/{l.Brand}/{l.WxxProduct} {l.Description}")));
            void LabelQuery.ILabelQuery.Failed(string error) => Print("callback LabelQuery.Failed", error, "|", ErrorTexts("", ""));
            void SendFeedback.ISendFeedback.Success() => Print("callback SendFeedback.Success");
            void SendFeedback.ISendFeedback.Failed(string error) => Print("callback SendFeedback.Failed", error, "|", ErrorTexts("", ""));
        }
    }
}
