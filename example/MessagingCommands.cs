using System.Linq;
using Cynotor.Vccb;
using Cynotor.Vccb.Session.Call;
using Cynotor.Vccb.Session.Messaging;

namespace Example
{
    /// <summary>
    /// SMS, callback (phone to phone) and geo call commands.
    /// </summary>
    static partial class Program
    {
        /// <summary>The callback running, for endcallback.</summary>
        static Callback _callback;

        /// <summary>sms number text...</summary>
        [Command("sms")]
        static void SendSms(string[] a)
        {
            var sms = new Sms(vccb.connection, vccb.account);
            sms.Start(null, a[0], string.Join(" ", a.Skip(1)), new MessagingCallbacks());
            Print("result sms", sms.CurrentState, sms.SmsResult);
        }

        /// <summary>callback anumber bnumber: the service calls both and connects them.</summary>
        [Command("callback")]
        static void StartCallback(string[] a)
        {
            _callback = new Callback(vccb.connection, vccb.account);
            _callback.StateChanged += (s, e) => Print("callback Callback.StateChanged", e.NewState, e.NewState == Callback.StateEnum.Ended ? e.Session.EndCause : "");
            _callback.ChargeInfo += (s, e) => Print("callback Callback.ChargeInfo", $"a={e.ASide.SetupCharge}+{e.ASide.Tariff}/min", $"b={e.BSide.SetupCharge}+{e.BSide.Tariff}/min", e.CurrencySymbol);
            Print("result callback", _callback.Start(a[0], a[1]), _callback.EndCause);
        }

        [Command("endcallback")]
        static void EndCallback(string[] a) => _callback.End();

        /// <summary>geocall anumber bnumber name [country]: a number to dial for the target (country: ISO number, the account's by default).</summary>
        [Command("geocall")]
        static void StartGeoCall(string[] a)
        {
            var call = new GeoCall(vccb.connection, vccb.account);
            call.StateChanged += (s, e) => Print("callback GeoCall.StateChanged", call.CurrentState, call.ResponseError);
            Print("result geocall", call.Start(a[0], a[1], a[2], a.Length > 3 ? int.Parse(a[3]) : (int)vccb.account.eCountry));
        }

        class MessagingCallbacks : ISms
        {
            void ISms.Success(object client, Sms.SmsResultEnum result) => Print("callback Sms.Success", result);
            void ISms.Failed(object client, string description, Sms.SmsResultEnum result) => Print("callback Sms.Failed", result, description);
        }
    }
}
