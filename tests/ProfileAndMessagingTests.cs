using System.Linq;
using ConnectionServer;
using Xunit;
using static Cynotor.Tests.ExampleTests;

namespace Cynotor.Tests
{
    /// <summary>
    /// The profile, verification, local access, SMS, callback and geo call jobs as a host runs
    /// them: the example as a child process against the stand-in connection server in this
    /// process (ExampleTests).
    /// </summary>
    public class ProfileAndMessagingTests
    {
        /// <summary>
        /// The code the stand-in last "called" or "texted" to the number (Server.Received).
        /// </summary>
        static string Code(Server server, string how, string number)
        {
            // Set inside the lambda on each poll, so after WaitFor succeeds it holds the last
            // matching line.
            string line = null;
            // WaitFor polls up to its default 5 s; on a timeout the assert fails before the Split
            // is reached.
            Assert.True(Framework.WaitFor(() => (line = server.Received.LastOrDefault(l => l.StartsWith($"{how} {number}: code "))) != null));
            // The code is the last space-separated word, so a line such as "Call +31201234567:
            // code X" gives X.
            return line.Split(' ').Last();
        }

        static void SetBalance(Server server, decimal balance)
        {
            lock (cynotor.ng.synchronization)
                server.Data.User("alice").Balance = balance;
        }

        [Fact]
        public void SetsThePhoneNumbers()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            // Numbers go as number:label; the callback echoes what was stored.
            example.Send("setphones +441632960999:Home");
            Assert.Equal("callback SetPhoneNumbers.Success +441632960999:Home", example.Expect("callback SetPhoneNumbers"));
            example.Send("account");
            Assert.Contains(" phones=+441632960999:Home ", example.Expect("result account"));
            example.Send("setphones 999:Home");
            Assert.Equal("callback SetPhoneNumbers.Failed Unable to store the number (error 4)", example.Expect("callback SetPhoneNumbers"));
        }

        [Fact]
        public void RequestsACodeByCallAndVerifiesTheNumberWithIt()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            // This number is refused before any code is sent.
            example.Send("requestcode +31699999999");
            Assert.Equal("callback RequestCode.Failed invalid telephone number", example.Expect("callback RequestCode"));
            example.Send("requestcode +31201234567");
            example.Expect("callback RequestCode.Progress");
            example.Expect("callback RequestCode.Success");
            string code = Code(server, "Call", "+31201234567");

            // Picks a six-digit code that surely differs from the real one: 000001 when the real
            // code is 000000, else 000000.
            example.Send("verifycode +31201234567 " + (code == "000000" ? "000001" : "000000"));
            Assert.Equal("callback VerifyCode.Failed verification code incorrect", example.Expect("callback VerifyCode"));
            example.Send("verifycode +31201234567 " + code);
            example.Expect("callback VerifyCode.Success");
            example.Send("account");
            // After a successful verification the account lists the number with its label and a
            // verified mark.
            Assert.Contains("+31201234567:Office:verified", example.Expect("result account"));
        }

        [Fact]
        public void VerifiesThroughTheVerificationServer()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            // An SMS code to a fixed-line number is refused as not mobile.
            example.Send("smscode alice +31201234567");
            Assert.Equal("callback VerificationSms.Failed eNotMobileNumber rcSmsNotMobileNumber NotMobileNumber: +31201234567", example.Expect("callback VerificationSms"));
            example.Send("narrator alice +31699999999");
            Assert.Equal("callback Narrator.Failed rcAccountCliInvalidNumber InvalidPhoneNumber: +31699999999", example.Expect("callback Narrator"));
            example.Send("narrator alice +31201234567");
            example.Expect("callback Narrator.Success");
            string code = Code(server, "Call", "+31201234567");

            // The "x" prefix makes the code wrong while keeping the real digits.
            example.Send("validatecode alice +31201234567 x" + code);
            Assert.Equal("callback ValidateCode.Failed eInvalidCode IncorrectCode: +31201234567", example.Expect("callback ValidateCode"));
            example.Send("validatecode alice +31201234567 " + code);
            example.Expect("callback ValidateCode.Success");
        }

        [Fact]
        public void AddsAndDeletesNumbersOnTheUserServer()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            example.Send("addphone alice +31687650000 Mobile");
            Assert.Equal("callback AddPhoneNr.Success +31687650000 verified=False", example.Expect("callback AddPhoneNr"));
            example.Send("addphone alice 999 Mobile");
            Assert.Equal("callback AddPhoneNr.Failed 1 Not a phone number: 999", example.Expect("callback AddPhoneNr"));
            example.Send("delphone alice +31687650000");
            example.Expect("callback DeletePhoneNr.Success");
            // Once deleted, the number no longer belongs to alice, so a second delete fails.
            example.Send("delphone alice +31687650000");
            Assert.Equal("callback DeletePhoneNr.Failed Not a number of alice: +31687650000", example.Expect("callback DeletePhoneNr"));
        }

        [Fact]
        public void ChecksWhetherLocalAccessIsAllowed()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            example.Send("localaccess 0201234567");
            Assert.Equal("callback CheckAllowed.Result True", example.Expect("callback CheckAllowed"));
        }

        [Fact]
        public void RelaysToTheLocalAccessServerAndReportsItsReply()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            example.Send("localrelay +31201234567");
            Assert.Equal("callback RelayToLocalAccessServer.Success allowed=True", example.Expect("callback RelayToLocalAccessServer"));
        }

        [Fact]
        public void SendsAnSmsChargedToTheBalance()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            example.Send("sms +31687654321 See you at eight");
            example.Expect("storage Store Sms SendingSmsRequest");
            example.Expect("callback Sms.Success NoError");
            // The call tests start alice at 12.5, so this message took 0.09.
            example.Expect("event BalanceChanged 12.41 ");

            // At 0.05 the balance is below the 0.15 that the +44 message costs.
            SetBalance(server, 0.05m);
            example.Send("sms +441632960123 Hello");
            Assert.Equal("callback Sms.Failed BalanceTooLow The message costs 0.15 EUR, the balance is 0.05 EUR", example.Expect("callback Sms"));
            // The refusal is written back to stored record 0 as the enum's integer value.
            Assert.Equal("storage Update 0 " + (int)Cynotor.Vccb.Session.Messaging.Sms.SmsResultEnum.BalanceTooLow, example.Expect("storage Update"));
        }

        [Fact]
        public void CallsBackUntilEndedOrTheBalanceRunsOut()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            // Charge info comes first for both legs, then the A side's states, then the B side's
            // states, in this order.
            example.Send("callback +31612345678 +441632960123");
            example.Expect("callback Callback.ChargeInfo a=0.01+0.05/min b=0.02+0.2/min ");
            foreach (string state in new[] { "ASideDialing", "ASideRinging", "ASideConnected", "BSideDialing", "BSideRinging", "BSideConnected" })
                example.Expect("callback Callback.StateChanged " + state);
            example.Send("endcallback");
            example.Expect("callback Callback.StateChanged Ended NormalLocal");
            example.Expect("storage Store Callback Ended");
            Assert.True(Framework.WaitFor(() => server.Received.Contains("Phone2Phone.MESSAGE_TYPE_CALL_RELEASE_REQ")));

            // Enough for the setup only: released by the stand-in once both are connected.
            SetBalance(server, 0.03m);
            // The setup charges a=0.01 and b=0.02 use up exactly the 0.03, so nothing is left for
            // the per-minute rates and the balance ends at 0.
            example.Send("callback +31612345678 +441632960123");
            example.Expect("callback Callback.StateChanged BSideConnected");
            example.Expect("callback Callback.StateChanged Ended BalanceTooLow");
            example.Expect("event BalanceChanged 0 ");
        }

        [Fact]
        public void GeoCallDialsTheGeoNumberForTheTarget()
        {
            using Server server = StandIn();
            using ExampleProcess example = SignedIn(server);
            example.Send("geocall +31612345678 +441632960123 Carol");
            Assert.Equal("misc StartPhoneCallTask Carol +31852960123", example.Expect("misc StartPhoneCallTask"));
            example.Expect("callback GeoCall.StateChanged Ended NoError");
            // An invalid target ends the geo call with InvalidNumber, and it is still stored.
            example.Send("geocall +31612345678 999 Nobody");
            example.Expect("callback GeoCall.StateChanged Ended InvalidNumber");
            example.Expect("storage Store GeoCall Ended");
        }

        [Fact]
        public void JobsStartedBeforeLogOnAreRefusedAndLeaveTheLogOffWorking()
        {
            using Server server = StandIn();
            using ExampleProcess example = ExampleTests.Example(server);
            // Before logon each of these jobs returns False at once instead of starting.
            foreach (string command in new[] { "geocall +31612345678 +441632960123 Carol", "callback +31612345678 +441632960123", "requestcode +31201234567", "verifycode +31201234567 123456" })
            {
                example.Send(command);
                // The result line begins with the command's first word, such as "result geocall
                // False".
                Assert.StartsWith("result " + command.Split(' ')[0] + " False", example.Expect("result "));
            }
            // An SMS before logon yields no message (Null) and NoError rather than False.
            example.Send("sms +31612345678 Hello");
            Assert.Equal("result sms Null NoError", example.Expect("result "));
            // Logging on and off afterwards shows that the refused jobs left nothing that blocks
            // them.
            example.Send("logon alice secret");
            example.Expect("state Account SignedIn");
            example.Send("logoff");
            example.Expect("event SignedOut");
        }
    }
}
