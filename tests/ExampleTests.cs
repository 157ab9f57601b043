/*
 * Runs the Example program as a child dotnet process against a connection Server started inside
 * the test process, and checks the lines it prints. ExampleProcess starts the child with host,
 * port and connection type as arguments. It gathers stdout and stderr lines into one list from the
 * reader callbacks, and waits for a ready line before returning. Send records how many lines exist
 * and then writes one command; Expect searches only the lines after that mark for a prefix, so
 * each check sees only output since the latest command. StandIn, Example and SignedIn build the
 * server, the child, and a child already logged on, and each test disposes both with using.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ConnectionServer;
using Xunit;

namespace Cynotor.Tests
{
    /// <summary>
    /// The account jobs as a host runs them: the example as a child process, fed commands on its
    /// standard input, against the stand-in connection server running in this process.
    /// </summary>
    public class ExampleTests
    {
        /// <summary>
        /// The example program: Send writes a command, Expect waits for a line it printed since.
        /// </summary>
        internal sealed class ExampleProcess : IDisposable
        {
            /// <summary>
            /// The child process; Dispose ends it with a quit command or, after five seconds, kills
            /// it.
            /// </summary>
            readonly Process _process;
            /// <summary>
            /// Every line the child has printed, in arrival order, with stderr lines prefixed
            /// "stderr "; both reader callbacks and Expect lock on this list.
            /// </summary>
            readonly List<string> _lines = new List<string>();
            /// <summary>
            /// Index into _lines of the first line Expect may match; Send sets it to the line count
            /// just before writing, and it stays 0 until the first Send.
            /// </summary>
            int _mark;

            public ExampleProcess(params string[] args)
            {
                // All three streams are redirected: input carries the commands, and output and
                // error feed the line list, so everything the child prints is captured.
                var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                // Example.dll is looked for next to the test assembly, and dotnet runs it with the
                // given arguments after it.
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
                args.ToList().ForEach(start.ArgumentList.Add);
                // Each child gets a freshly created temporary directory in XDG_DATA_HOME, so
                // anything it looks up under that variable starts from an empty directory in every
                // test.
                start.Environment["XDG_DATA_HOME"] = Directory.CreateTempSubdirectory("cynotor-example-").FullName;
                _process = Process.Start(start);
                // Data handlers run on other threads, hence the lock; a null Data marks the end of
                // the stream and is not added.
                _process.OutputDataReceived += (s, e) => { lock (_lines) if (e.Data != null) _lines.Add(e.Data); };
                // The prefix keeps error output from matching an ordinary Expect, while it still
                // shows up in a failure message.
                _process.ErrorDataReceived += (s, e) => { lock (_lines) if (e.Data != null) _lines.Add("stderr " + e.Data); };
                // Asynchronous reading starts only after both handlers are attached.
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                // The constructor returns only once the child has printed a line starting with
                // ready; with _mark still 0 it searches everything printed so far.
                Expect("ready");
            }

            public void Send(string command)
            {
                // The mark is taken before the command is written, so an answer that arrives
                // before WriteLine returns is still past the mark and can be matched.
                lock (_lines) _mark = _lines.Count;
                _process.StandardInput.WriteLine(command);
                // Flush pushes the command through the redirected pipe at once instead of leaving
                // it buffered.
                _process.StandardInput.Flush();
            }

            /// <summary>
            /// The first line starting with the text printed since the last Send.
            /// </summary>
            public string Expect(string start, int milliseconds = 10000)
            {
                // Matching is by prefix and is not ordered: several Expect calls after one Send
                // all search from the same mark, so they check that each line appeared, not the
                // order in which the lines came.
                string line = null;
                // The lambda stores its match in line as a side effect; WaitFor must report true
                // within the timeout, else the assertion fails and lists every captured line,
                // including those before the mark.
                Assert.True(Framework.WaitFor(() => { lock (_lines) return (line = _lines.Skip(_mark).FirstOrDefault(l => l.StartsWith(start))) != null; }, milliseconds),
                    "No \"" + start + "\" in:\n" + string.Join("\n", _lines));
                return line;
            }

            public void Dispose()
            {
                // If the child has already exited, writing to its input throws IOException, which
                // is ignored so Dispose still waits and disposes.
                try { _process.StandardInput.WriteLine("quit"); }
                catch (IOException) { }
                // Five seconds for a clean exit after quit; a child still running then is killed.
                if (!_process.WaitForExit(5000))
                    _process.Kill();
                _process.Dispose();
            }
        }

        internal static Server StandIn()
        {
            // Framework.EnsureStarted runs before the server is made.
            Framework.EnsureStarted();
            // The server reads its data from data.json beside the test assembly; the two zero
            // arguments are passed as they stand, and the ports in use are read back later from
            // TcpPort and TlsPort.
            var server = new Server(Path.Combine(AppContext.BaseDirectory, "data.json"), 0, 0);
            server.Start();
            return server;
        }

        internal static ExampleProcess Example(Server server, string type = "ssl")
        {
            // Any type other than tcp, including the default ssl, selects the TLS port; the child
            // receives host, port and type as its three arguments.
            return new ExampleProcess("127.0.0.1", (type == "tcp" ? server.TcpPort : server.TlsPort).ToString(), type);
        }

        /// <summary>
        /// For tests that need a signed-in account: it returns only after the account state line,
        /// so the caller's next Send starts from a signed-in client.
        /// </summary>
        internal static ExampleProcess SignedIn(Server server)
        {
            ExampleProcess example = Example(server);
            example.Send("logon alice secret");
            example.Expect("state Account SignedIn");
            return example;
        }

        /// <summary>
        /// Runs the same steps once over TLS and once over plain TCP.
        /// </summary>
        [Theory]
        [InlineData("ssl")]
        [InlineData("tcp")]
        public void StartsAndConnects(string type)
        {
            using Server server = StandIn();
            using ExampleProcess example = Example(server, type);
            // A bare connect with no logon must bring the connection state to Connected, and
            // disconnect must return it to Null.
            example.Send("connect");
            example.Expect("state Connection Connected");
            example.Send("disconnect");
            example.Expect("state Connection Null");
        }

        [Fact]
        public void LogsOnWithTheDigestAndOff()
        {
            using Server server = StandIn();
            using ExampleProcess example = Example(server);
            example.Send("logon alice secret");
            // Assert.Equal on the returned line checks the whole text, not only the prefix Expect
            // matched.
            Assert.Equal("event SignedIn Alice Example", example.Expect("event SignedIn"));
            // These Expects all search from the logon command, so the feature list, the sign-in
            // event and the account state may arrive in any order.
            example.Expect("event SupportedFeaturesChanged voip=True localaccess=True phone2phone=True sms=True callerid=True");
            example.Expect("state Account SignedIn");
            example.Send("account");
            Assert.Equal("result account Alice Example phones=+31612345678:Mobile:verified,+31201234567:Office voipin=+31851234567 country=cNetherlands wxx=100 publicaddress=127.0.0.1",
                example.Expect("result account"));

            example.Send("logoff");
            example.Expect("event SignedOut");
            example.Expect("state Account Null");
            // Because the mark moves with this Send, the Null state checked below must be printed
            // anew after the refusal; the one printed on logoff lies before the mark.
            example.Send("logon alice wrong");
            Assert.Equal("visual MessageBox Sign-in refused | Wrong user name or password", example.Expect("visual MessageBox"));
            example.Expect("state Account Null");
        }

        [Fact]
        public void LogsOnWithAKnownFacebookTokenOnly()
        {
            using Server server = StandIn();
            using ExampleProcess example = Example(server);
            // fblogon takes a token and a numeric id; this token is one the server knows, and it
            // signs in to the same display name as the password logon.
            example.Send("fblogon EAAB-alice 100001");
            Assert.Equal("event SignedIn Alice Example", example.Expect("event SignedIn"));
            example.Send("logoff");
            example.Expect("state Account Null");
            // The same id with a token the server does not know is refused with a message box.
            example.Send("fblogon EAAB-mallory 100001");
            Assert.Equal("visual MessageBox Facebook sign-in refused | The Facebook sign-in was not accepted", example.Expect("visual MessageBox"));
        }

        [Fact]
        public void ContactsAndBalanceArriveAfterLogOn()
        {
            using Server server = StandIn();
            using ExampleProcess example = Example(server);
            example.Send("logon alice secret");
            // Contacts and balance come unasked after the logon command; the balance prefix ends
            // in a space so that 12.5 matches as a whole value and not, say, 12.55.
            example.Expect("contacts AddContact Bert +31687654321 Mobile");
            example.Expect("contacts AddContact Carol +441632960123 Home");
            example.Expect("event BalanceChanged 12.5 ");
            example.Expect("contacts LastContactReceived");
        }

        [Fact]
        public void CreatesAUserAndLogsOnAsIt()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            // No country: refused at once, still signed in.
            example.Send("create bob pw 0");
            Assert.Equal("result create False", example.Expect("result create"));
            // Signed in, so creation signs off and connects again first.
            example.Send("create bob pw 528");
            // With 528 as the country the creation succeeds, and the client then reports a sign-in
            // under the new name.
            example.Expect("callback CreateNewUser.Success");
            Assert.Equal("event SignedIn bob", example.Expect("event SignedIn"));
            // Creating a name that already exists fails through the callback with error 1, a
            // header and a text, separated by vertical bars.
            example.Send("create alice pw 528");
            Assert.Equal("callback CreateNewUser.Failed error 1 | Account not created | The user name alice is taken", example.Expect("callback CreateNewUser.Failed"));
        }

        [Fact]
        public void LabelQueryReturnsTheStandInsLabels()
        {
            using Server server = StandIn();
            using ExampleProcess example = Example(server);
            example.Send("labels");
            // The label query needs no sign-in; both labels come back in one callback line, comma
            // separated, each as three slash-separated numbers and a name.
            Assert.Equal("callback LabelQuery.Success 1/2/100 Softdialer, 1/3/200 Mobile VoIP", example.Expect("callback LabelQuery"));
        }

        [Fact]
        public void ClientSettingsFetchedAtLogOnAreReadBack()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            // They arrive in their own answer, a little after the sign-in.
            Assert.True(Framework.WaitFor(() => { example.Send("setting MaxCallMinutes"); return example.Expect("result setting") == "result setting MaxCallMinutes int 120"; }));
            // The poll above sends again on each pass and each Send moves the mark, so only the
            // newest answer counts; once MaxCallMinutes reads back, the string and bool settings
            // are asked for once each.
            example.Send("setting SupportUrl");
            Assert.Equal("result setting SupportUrl string https://support.example/", example.Expect("result setting"));
            example.Send("setting ShowBalance");
            Assert.Equal("result setting ShowBalance bool True", example.Expect("result setting"));
        }

        /// <summary>
        /// A refused feedback shows the error server's texts, and the client reports which it used.
        /// </summary>
        [Fact]
        public void SendsFeedbackAndReportsTheUseOfTheErrorTextsShown()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            // Feedback naming the signed-in user succeeds; a user name the server does not know is
            // refused.
            example.Send("feedback alice 1 Calls sound fine");
            example.Expect("callback SendFeedback.Success");
            example.Send("feedback nobody 1 Who am I");
            // The failure callback carries the error server's three texts, separated by vertical
            // bars.
            Assert.Equal("callback SendFeedback.Failed Unable to store the feedback form | Feedback not sent | Feedback comes from a known user only",
                example.Expect("callback SendFeedback.Failed"));
            // server.Received is checked in the test process: after showing the refusal, the
            // client sends a Usage report that marks the header and short text as used and the
            // medium and long ones as not.
            Assert.True(Framework.WaitFor(() => server.Received.Contains("Usage alice header=True short=True medium=False long=False")));
        }

        [Fact]
        public void TestsTheConnectionServerAndTheRelayToTheUserServer()
        {
            using Server server = StandIn();
            using ExampleProcess example = Example(server);
            // cstest and relay run over an established connection, and each must print a True
            // result.
            example.Send("connect");
            example.Expect("state Connection Connected");
            example.Send("cstest");
            example.Expect("result cstest True");
            example.Send("relay");
            example.Expect("result relay True");
        }
    }
}
