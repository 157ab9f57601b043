using System.Linq;
using Cynotor.Vccb;
using Cynotor.Vccb.Session.Call;

namespace Example
{
    /// <summary>
    /// VoIP call commands, and the connection the automatic choice made.
    /// </summary>
    static partial class Program
    {
        /// <summary>The call the call commands act on: the last one started.</summary>
        static Voip _call;

        /// <summary>call number [render device] [capture device]</summary>
        [Command("call")]
        static void Call(string[] a)
        {
            var call = new Voip();
            call.StateChanged += (s, e) => CallStateChanged(call, e);
            call.CCChargeInfo += (s, e) => Print("event CallChargeInfo", e.CurrencySymbol, "setup=" + e.SetupCharge, "tariff=" + e.Tariff);
            ExtensionInterfaceImplementor.Instance.QualityChanged += CallQualityChanged;
            _call = call;
            bool started = call.Start(a[0], a.ElementAtOrDefault(1), a.ElementAtOrDefault(2));
            if (started)
                Print("result call", started);
            else
                Print("result call", started, call.EndCause);
        }

        static void CallStateChanged(Voip call, VoipCallStateChangedEventArgs e)
        {
            if (e.NewState != Voip.StateEnum.Ended)
            {
                Print("event CallStateChanged", e.OldState, e.NewState);
                return;
            }
            ExtensionInterfaceImplementor.Instance.QualityChanged -= CallQualityChanged;
            Print("event CallStateChanged", e.OldState, e.NewState, "cause=" + call.EndCause, "duration=" + call.TotalDuration, "charge=" + call.TotalCharge);
        }

        static void CallQualityChanged(object sender, System.EventArgs e)
        {
            Print("event CallQualityChanged", ExtensionInterfaceImplementor.Instance.CurrentQuality);
        }

        /// <summary>dtmf digits</summary>
        [Command("dtmf")]
        static void Dtmf(string[] a) => _call.Dtmf(a[0], true);

        /// <summary>render device</summary>
        [Command("render")]
        static void Render(string[] a) => _call.ChangeRenderDevice(a[0]);

        /// <summary>capture device</summary>
        [Command("capture")]
        static void Capture(string[] a) => _call.ChangeCaptureDevice(a[0]);

        [Command("hangup")]
        static void Hangup(string[] a) => _call.End();

        /// <summary>
        /// vtptest forceVtp|failDNS|failUDP true|false: a VtpTestParameters switch for the next
        /// automatic choice.
        /// </summary>
        [Command("vtptest")]
        static void VtpTest(string[] a) => typeof(VtpTestParameters).GetField(a[0]).SetValue(null, bool.Parse(a[1]));

        /// <summary>
        /// The connection type in use and the measurements behind the automatic choice.
        /// </summary>
        [Command("connection")]
        static void ConnectionType(string[] a)
        {
            Print("result connection", Connection.ConnectionType);
        }
    }
}
