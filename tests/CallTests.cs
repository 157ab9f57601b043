using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ConnectionServer;
using Xunit;
using ExampleProcess = Cynotor.Tests.ExampleTests.ExampleProcess;

namespace Cynotor.Tests
{
    /// <summary>
    /// VoIP calls and the automatic connection choice as a host runs them: the example as a child
    /// process, the stand-in connection server (and the VTP proxy, the RTP probe echo) in this
    /// process.
    /// </summary>
    public class CallTests
    {
        /// <summary>
        /// The client's RTP probe (Private/TestRtp.cs) finds the echo by two names: they are pointed
        /// at 127.0.0.1 in /etc/hosts when missing (the tests run as root).
        /// </summary>
        static CallTests()
        {
            string hosts = File.ReadAllText("/etc/hosts");
            string missing = string.Concat(new[] { "icmp1.rtpprobe.example", "icmp2.rtpprobe.example" }
                .Where(name => !Regex.IsMatch(hosts, @"^127\.0\.0\.1\s+" + Regex.Escape(name) + @"\s*$", RegexOptions.Multiline))
                .Select(name => "127.0.0.1 " + name + "\n"));
            if (missing != "")
                File.AppendAllText("/etc/hosts", (hosts == "" || hosts.EndsWith('\n') ? "" : "\n") + missing);
        }

        /// <summary>
        /// The audio extension reports the playout quality every 10 s of a call.
        /// </summary>
        const int QualityInterval = 15000;

        static VtpProxy.Proxy Proxy(Server server)
        {
            var connectionServer = new IPEndPoint(IPAddress.Loopback, server.TcpPort);
            var proxy = new VtpProxy.Proxy(connectionServer, new IPEndPoint(IPAddress.Loopback, VtpProxy.Proxy.Port));
            proxy.Start();
            return proxy;
        }

        static ExampleProcess SignedIn(string user, string password, params string[] args)
        {
            var example = new ExampleProcess(args);
            example.Send("logon " + user + " " + password);
            example.Expect("state Account SignedIn");
            return example;
        }

        /// <summary>
        /// Calls +31 from alice's account: ringing, connected with the charges, RTP through the
        /// engine stand-in both ways (the playout quality tells what came back); returns the
        /// quality.
        /// </summary>
        static int CallAndHearTheEcho(ExampleProcess example)
        {
            example.Send("call +31687654321");
            example.Expect("event CallStateChanged Dialing Ringing");
            example.Expect("event CallStateChanged Ringing Connected");
            Assert.Equal("event CallChargeInfo € setup=0.05 tariff=0.1", example.Expect("event CallChargeInfo"));
            return int.Parse(example.Expect("event CallQualityChanged", QualityInterval).Split(' ')[2]);
        }

        [Fact]
        public void CallOverTlsWithDirectUdpMediaIsChargedAndInvoiced()
        {
            using Server server = ExampleTests.StandIn();
            using ExampleProcess example = SignedIn("alice", "secret", "127.0.0.1", server.TlsPort.ToString(), "ssl");
            Assert.True(CallAndHearTheEcho(example) > 1);
            example.Send("dtmf 12#");
            Assert.True(Framework.WaitFor(() => server.Received.Any(r => r.StartsWith("Dtmf ") && r.EndsWith(" 12#"))));

            example.Send("hangup");
            string[] ended = example.Expect("event CallStateChanged Ended Ended cause=NormalLocal").Split(' ', '=');
            decimal duration = decimal.Parse(ended[7]), charge = decimal.Parse(ended[9]) / 1000000;
            Assert.True(duration > 0);
            Assert.Equal(Math.Round(0.05m + 0.10m * duration / 60, 6), charge);
            example.Expect("storage Store Voip Ended");
            // The balance goes in hundred-thousandths.
            Assert.Equal("event BalanceChanged " + Math.Truncate((12.5m - charge) * 100000) / 100000 + " €", example.Expect("event BalanceChanged"));
        }

        [Fact]
        public void CallRefusedForItsBalanceEndsWithThatCause()
        {
            using Server server = ExampleTests.StandIn();
            using ExampleProcess example = SignedIn("bert", "letmein", "127.0.0.1", server.TlsPort.ToString(), "ssl");
            example.Send("call +441632960123");
            example.Expect("event CallStateChanged Dialing Ended cause=BalanceTooLow");
            example.Expect("storage Store Voip Ended");
        }

        [Fact]
        public void CallOverTheVtpTunnelHearsTheEcho()
        {
            using Server server = ExampleTests.StandIn();
            using VtpProxy.Proxy proxy = Proxy(server);
            using ExampleProcess example = SignedIn("alice", "secret", "127.0.0.1", server.TcpPort.ToString(), "vtp", "127.0.0.1");
            Assert.True(CallAndHearTheEcho(example) > 1);
            example.Send("hangup");
            example.Expect("event CallStateChanged Ended Ended cause=NormalLocal");
        }

        [Theory]
        [InlineData(false, "Ssl")]
        [InlineData(true, "Vtp")]
        public void AutomaticChoiceTakesTlsWhenTheProbeEchoesElseVtp(bool failUdp, string chosen)
        {
            using Server server = ExampleTests.StandIn();
            using VtpProxy.Proxy proxy = Proxy(server);
            using var probe = new UdpEcho(UdpEcho.ProbePort);
            // TLS goes to the port given, the tunnel's relay to the stand-in's TCP port.
            using var example = new ExampleProcess("127.0.0.1", (failUdp ? server.TcpPort : server.TlsPort).ToString(), "auto", "127.0.0.1");
            example.Send("vtptest failUDP " + failUdp);
            example.Send("connect");
            example.Expect("state Connection Testing");
            example.Expect("state Connection Connected");
            example.Send("connection");
            Assert.Equal("result connection " + chosen, example.Expect("result connection"));
        }
    }
}
