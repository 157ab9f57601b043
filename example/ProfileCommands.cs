/*
 * Adds console commands for the account's phone numbers, their verification by code, and the local
 * access check. Each handler turns its words into library values and makes one library call,
 * either on an object built from the shared connection and account or through a static Start given
 * a null and a discarded out value. It prints what the call returns as "result name". The outcome
 * arrives later through a new ProfileCallbacks, which prints each success or failure as a
 * "callback" line. Main runs every handler under the framework's lock and turns any exception into
 * an "error" line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Vccb;
using Cynotor.Vccb.Account.Profile;
using Cynotor.Vccb.Portal.ConnectionServer.LocalAccessServer;
using Cynotor.Vccb.Portal.ConnectionServer.UserServer;
using Cynotor.Vccb.Portal.ConnectionServer.UserServer.VerificationServer;
using Cynotor.Vccb.Session.ConnectionServer;
using Cynotor.Vccb.Session.Profile;
using Cynotor.Vccb.Session.Verification;
using Messages;
using static Cynotor.Ng.Misc.NumberPlan;
using static Messages.VerificationServerMessage.Result;

namespace Example
{
    /// <summary>
    /// Profile commands: the account's numbers, their verification, and the local access check.
    /// </summary>
    static partial class Program
    {
        /// <summary>setphones number:type... (type: Home, Office, Mobile, ...)</summary>
        [Command("setphones")]
        static void SetPhones(string[] a)
        {
            // The list is filled from every word, so "setphones" with no words sends an empty
            // list.
            var list = new PhonenumberList();
            // Each word is split at ':' into number and type: "0301234:Mobile" gives PhoneNr
            // "0301234" and type Mobile, and anything after a second colon is dropped. A word
            // without a colon throws IndexOutOfRangeException. A type name that is not an enum
            // member throws from Enum.Parse, which matches case here. In both cases Main prints
            // the error and nothing is sent.
            list.AddRange(a.Select(n => new PhoneNrInfo { PhoneNr = n.Split(':')[0], PhoneNrType = Enum.Parse<PhoneNrInfo.EPhoneNrType>(n.Split(':')[1]) }));
            // What Start returns is printed at once; whether the numbers were stored comes later
            // through the Success or Failed callback.
            Print("result setphones", new SetPhoneNumbers(vccb.connection, vccb.account).Start(list, new ProfileCallbacks()));
        }

        /// <summary>requestcode number: a code by call to one of the account's numbers.</summary>
        [Command("requestcode")]
        static void RequestCallCode(string[] a) => Print("result requestcode", new RequestCode(vccb.connection, vccb.account, Phone(a[0])).Start(new ProfileCallbacks()));

        /// <summary>verifycode number code</summary>
        [Command("verifycode")]
        static void VerifyCallCode(string[] a) => Print("result verifycode", new VerifyCode(vccb.connection, vccb.account, Phone(a[0])).Start(a[1], new ProfileCallbacks()));

        /// <summary>narrator user number: a code by call, from the verification server.</summary>
        [Command("narrator")]
        static void Narrate(string[] a) => Print("result narrator", Narrator.Start(new ProfileCallbacks(), null, out _, a[0], a[1], (int)vccb.account.WxxProductNr));

        /// <summary>smscode user number: a code by SMS, from the verification server.</summary>
        [Command("smscode")]
        static void SmsVerify(string[] a) => Print("result smscode", Sms.Start(new ProfileCallbacks(), null, out _, a[0], a[1], (int)vccb.account.WxxProductNr));

        /// <summary>validatecode user number code</summary>
        [Command("validatecode")]
        static void Validate(string[] a) => Print("result validatecode", ValidateCode.Start(new ProfileCallbacks(), null, out _, a[0], a[1], (int)vccb.account.WxxProductNr, a[2]));

        /// <summary>addphone user number type (type: Home, Office, Mobile, ...)</summary>
        [Command("addphone")]
        static void AddPhone(string[] a) => Print("result addphone", AddPhoneNr.Start(new ProfileCallbacks(), null, out _, a[0], a[1], Enum.Parse<UserServerMessage.EPhoneNrType>("pnt" + a[2]), Cynotor.Enums.EPlatform.CSharp));

        /// <summary>delphone user number</summary>
        [Command("delphone")]
        static void DeletePhone(string[] a) => Print("result delphone", DeletePhoneNr.Start(new ProfileCallbacks(), null, out _, a[0], a[1]));

        /// <summary>localaccess number [country]: may the number be called through local access? (country: ISO number, the account's by default)</summary>
        [Command("localaccess")]
        static void CheckLocalAccess(string[] a) => Print("result localaccess", CCheckAllowed.Start(new ProfileCallbacks(), null, out _, a[0], Country(a, 1)));

        /// <summary>localrelay number [country]: the same question relayed to the local access server.</summary>
        [Command("localrelay")]
        static void LocalRelay(string[] a)
        {
            // The relayed request is built by hand: its message type, number and country elements
            // are each set with their Present flag.
            var check = new LocalAccessMessage();
            check.ieMessageType.Present = true;
            check.ieMessageType.m_eMessageType = LocalAccessMessage.MessageType.EMessageType.LOCALACCESS_MODULE_CHECK_ALLOWED;
            check.iePhoneNumber.Present = true;
            check.iePhoneNumber.Value = a[0];
            check.ieIsoCountryCode.Present = true;
            // Country takes the word after the number, so "localrelay 0301234" uses the account's
            // country.
            check.ieIsoCountryCode.Value = Country(a, 1);
            // Unlike the other commands, the relay is built from the connection alone, without the
            // account.
            Print("result localrelay", new RelayToLocalAccessServer(vccb.connection).Start(check, new ProfileCallbacks()));
        }

        /// <summary>
        /// The account's entry for the number, or a new one.
        /// </summary>
        static PhoneNrInfo Phone(string number) => vccb.account.PhoneNrs.FirstOrDefault(p => p.PhoneNr == number) ?? new PhoneNrInfo { PhoneNr = number };

        /// <summary>
        /// number:type[:verified],...
        /// </summary>
        static string Numbers(IEnumerable<PhoneNrInfo> numbers) => string.Join(",", numbers.Select(p => p.PhoneNr + ":" + p.PhoneNrType + (p.Verified ? ":verified" : "")));

        /// <summary>
        /// The word at index is parsed as an integer and cast to ECountry without checking that the
        /// value names a member: "localaccess 0301234 49" gives (ECountry)49. A missing word gives
        /// the account's country, and a non-numeric word throws FormatException, which Main prints
        /// as an error.
        /// </summary>
        static ECountry Country(string[] a, int index) => a.Length > index ? (ECountry)int.Parse(a[index]) : vccb.account.eCountry;

        /// <summary>
        /// One stateless class serves every profile command, and a new instance is passed to each
        /// call. The interfaces are implemented explicitly because several share member names such
        /// as Success and Failed.
        /// </summary>
        class ProfileCallbacks : SetPhoneNumbers.ISetPhoneNumbers, RequestCode.IRequestCode, VerifyCode.IVerifyCode, INarrator, ISms, IValidateCode, IAddPhoneNr, IDeletePhoneNr, ICheckAllowed, RelayToLocalAccessServer.IRelayToLocalAccessServer
        {
            /// <summary>
            /// Numbers prints the stored list as number:type pairs, with ":verified" added to
            /// verified ones, e.g. "0301234:Mobile:verified,0307654:Home".
            /// </summary>
            void SetPhoneNumbers.ISetPhoneNumbers.Success(PhonenumberList list) => Print("callback SetPhoneNumbers.Success", Numbers(list));
            void SetPhoneNumbers.ISetPhoneNumbers.Failed(string error) => Print("callback SetPhoneNumbers.Failed", error);
            /// <summary>
            /// Progress is printed as its own line, before Success or Failed.
            /// </summary>
            void RequestCode.IRequestCode.Progress() => Print("callback RequestCode.Progress");
            void RequestCode.IRequestCode.Success() => Print("callback RequestCode.Success");
            void RequestCode.IRequestCode.Failed(string error) => Print("callback RequestCode.Failed", error);
            void VerifyCode.IVerifyCode.Success() => Print("callback VerifyCode.Success");
            void VerifyCode.IVerifyCode.Failed(string error) => Print("callback VerifyCode.Failed", error);
            /// <summary>
            /// The system and client arguments of the verification server callbacks are not
            /// printed.
            /// </summary>
            void INarrator.INarratorSuccess(object system, object client) => Print("callback Narrator.Success");
            void INarrator.INarratorFailed(object system, object client, EResultCode code, string description) => Print("callback Narrator.Failed", code, description);
            /// <summary>
            /// This ISms is the verification server's interface from this file's usings, not the
            /// messaging one in MessagingCommands.cs. It prints as VerificationSms to keep the two
            /// apart in the output.
            /// </summary>
            void ISms.ISmsSuccess(object system, object client) => Print("callback VerificationSms.Success");
            void ISms.ISmsFailed(object system, object client, Sms.EError error, EResultCode code, string description) => Print("callback VerificationSms.Failed", error, code, description);
            void IValidateCode.IValidateCodeSuccess(object system, object client) => Print("callback ValidateCode.Success");
            void IValidateCode.IValidateCodeFailed(object system, object client, ValidateCode.EError error, string description) => Print("callback ValidateCode.Failed", error, description);
            /// <summary>
            /// The flag prints as "verified=True" or "verified=False".
            /// </summary>
            void IAddPhoneNr.IAddPhoneNrSuccess(object system, object client, string number, bool verified) => Print("callback AddPhoneNr.Success", number, "verified=" + verified);
            void IAddPhoneNr.IAddPhoneNrFailed(object system, object client, string description, int error) => Print("callback AddPhoneNr.Failed", error, description);
            void IDeletePhoneNr.IDeletePhoneNrSuccess(object system, object client) => Print("callback DeletePhoneNr.Success");
            void IDeletePhoneNr.IDeletePhoneNrFailed(object system, object client, string description) => Print("callback DeletePhoneNr.Failed", description);
            /// <summary>
            /// The check reports only a bool and has no failure callback, so a refused request and
            /// a disallowed number look the same here.
            /// </summary>
            void ICheckAllowed.IResult(bool allowed) => Print("callback CheckAllowed.Result", allowed);
            /// <summary>
            /// The reply is the local access server's message, and only its allowed element is
            /// printed.
            /// </summary>
            void RelayToLocalAccessServer.IRelayToLocalAccessServer.Success(LocalAccessMessage reply) => Print("callback RelayToLocalAccessServer.Success", "allowed=" + reply.ieLocalAccessAllowed.Allowed.Value);
            void RelayToLocalAccessServer.IRelayToLocalAccessServer.Failed(string error) => Print("callback RelayToLocalAccessServer.Failed", error);
        }
    }
}
