using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cynotor.Vccb;

namespace Example
{
    /// <summary>
    /// Marks a command of the example: a static void method taking the words after the command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    class CommandAttribute : Attribute
    {
        public CommandAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>
    /// The library's host as a console program: Example address port [tcp|ssl|vtp|auto [vtp proxy]]
    /// (auto or nothing: the automatic choice; vtp proxy: the proxy's IPv4 address). It starts the
    /// framework and the library, then reads one command per line from standard input and makes
    /// the command's one library call under the framework's lock. Everything the library reports
    /// is printed as one line: "state X value", "event Name values", "callback Session.Member
    /// values", "result command value", "error command text", or the host interface and member
    /// ("visual MessageBox ...", "contacts AddContact ...").
    /// </summary>
    static partial class Program
    {
        /// <summary>
        /// The commands, name to handler: every method marked [Command] in this class, so a file of
        /// commands adds them.
        /// </summary>
        static readonly Dictionary<string, Action<string[]>> Commands = typeof(Program)
            .GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            .Where(m => m.GetCustomAttribute<CommandAttribute>() != null)
            .ToDictionary(m => m.GetCustomAttribute<CommandAttribute>().Name, m => m.CreateDelegate<Action<string[]>>());

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example address port [tcp|ssl|vtp|auto [vtp proxy]]");
                return 1;
            }
            // SendFeedback takes the application type from this name.
            cynotor.ng.Init("softdialer", "1", 1, 0, 0);
            var host = new Host();
            lock (cynotor.ng.synchronization)
            {
                vccb.extensions.audio = new VoipCommonCodeBase.Extension.AudioExtension();
                vccb.Start(args[0], host, host, host, host, host, true, cynotor.ng.ApplicationName, 1, 0, 0);
                Connection.ConnectionTypeEnum? type = args.Length > 2 && args[2] != "auto" ? Enum.Parse<Connection.ConnectionTypeEnum>(args[2], true) : null;
                vccb.connection.SetConnectionParameters(args[0], int.Parse(args[1]), type, args.ElementAtOrDefault(3), null, null);
                vccb.state.ConnectionStateChanged += (s, e) => Print("state Connection", vccb.state.ConnectionState);
                vccb.state.AccountStateChanged += (s, e) => Print("state Account", vccb.state.AccountState);
                vccb.account.SigningInEvent += (s, e) => Print("event SigningIn");
                vccb.account.SignedInEvent += (s, e) => Print("event SignedIn", vccb.account.DisplayName);
                vccb.account.SignedOut += (s, e) => Print("event SignedOut");
                vccb.account.SupportedFeaturesChanged += (s, e) => Print("event SupportedFeaturesChanged", "voip=" + e.VoipCall, "localaccess=" + e.LocalAccess, "phone2phone=" + e.Phone2Phone, "sms=" + e.SMS, "callerid=" + e.CallerId);
                vccb.account.BalanceChangedEvt += balance => Print("event BalanceChanged", balance, vccb.account.CurrencySymbol);
            }
            Print("ready");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == "quit")
                    break;
                if (!Commands.TryGetValue(words[0], out Action<string[]> command))
                {
                    Print("error", words[0], "unknown command; commands:", string.Join(" ", Commands.Keys.Order()));
                    continue;
                }
                try
                {
                    lock (cynotor.ng.synchronization)
                        command(words.Skip(1).ToArray());
                }
                catch (Exception e)
                {
                    Print("error", words[0], e.Message);
                }
            }
            cynotor.ng.Exit();
            return 0;
        }

        internal static void Print(params object[] parts)
        {
            Console.WriteLine(string.Join(" ", parts));
        }

        /// <summary>
        /// The header and short text as the host shows them: the error server's, when the message
        /// being handled carries them, else the given ones.
        /// </summary>
        internal static string ErrorTexts(string header, string text)
        {
            return ErrorServerInfo.Instance.GetHeader(header) + " | " + ErrorServerInfo.Instance.GetShortText(text);
        }
    }
}
