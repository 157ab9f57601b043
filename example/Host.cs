/*
 * An in-memory host for the library that serves five host interfaces from one object. Device
 * identity and languages are fixed values. The storage, visual and contacts calls only print what
 * they receive. The VTP settings live in fields for this run only, with -1 meaning not set yet.
 * Set methods store the list or dictionary they are given, and the matching Get methods return
 * that same object.
 */
using System;
using System.Collections.Generic;
using Cynotor.Enums;
using Cynotor.Ng.Connections.Vtp;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Vccb;
using Cynotor.Vccb.Session.Call;
using Cynotor.Vccb.Session.Messaging;
using Messages;

namespace Example
{
    /// <summary>
    /// The host's side of the library, in memory: each member prints what it is given and hands
    /// back what it was told. Error texts are shown as the error server gives them
    /// (ErrorServerInfo), with the library's own text as the default.
    /// </summary>
    class Host : IMisc, IStorage, IVisual, IContacts, ISettings
    {
        // IMisc
        public UserAccountMessage.ConnectionType.EConnectionType GetConnectionType(out string description) { description = "Ethernet"; return default; }
        /// <summary>
        /// The device id, manufacturer and model are constants, so every run reports the same
        /// device.
        /// </summary>
        public string GetDeviceId() => "example-device";
        public string GetDeviceManufacturer() => "Example";
        public string GetDeviceModel() => "Console";
        public string GetOsVersion() => Environment.OSVersion.VersionString;
        public void UpdateTileLogon() => Program.Print("misc UpdateTileLogon");
        public void UpdateTileLogoff() => Program.Print("misc UpdateTileLogoff");
        /// <summary>
        /// Both languages are "en", and languageType is the enum's zero value.
        /// </summary>
        public void GetLanguages(out UserAccountMessage.Language.ELanguageType languageType, out string appLanguage, out string deviceLanguage) { languageType = default; appLanguage = "en"; deviceLanguage = "en"; }
        public EPlatform Platform => EPlatform.CSharp;
        public void StartPhoneCallTask(string displayname, string number) => Program.Print("misc StartPhoneCallTask", displayname, number);

        // IStorage
        public void Store(Voip call) => Program.Print("storage Store Voip", call.CurrentState);
        /// <summary>
        /// Like the Voip overload, nothing is kept; only the call's current state is printed.
        /// </summary>
        public void Store(Callback call) => Program.Print("storage Store Callback", call.CurrentState);
        public void Store(GeoCall call) => Program.Print("storage Store GeoCall", call.CurrentState);
        public void Store(Sms sms) => Program.Print("storage Store Sms", sms.CurrentState);
        /// <summary>
        /// Prints the SMS id and status and keeps nothing, so later lookups find no record.
        /// </summary>
        public void Update(uint smsid, int status) => Program.Print("storage Update", smsid, status);

        // IVisual
        public void MessageBox(string title, string content) => Program.Print("visual MessageBox", Program.ErrorTexts(title, content));
        /// <summary>
        /// Goes through ErrorTexts like MessageBox, so the error server's text is shown when it has
        /// one.
        /// </summary>
        public void ConnectErrorMessageBox(string title, string content) => Program.Print("visual ConnectErrorMessageBox", Program.ErrorTexts(title, content));
        public void ShowMainScreen() => Program.Print("visual ShowMainScreen");
        public void ShowActiveCallScreen(Voip call) => Program.Print("visual ShowActiveCallScreen Voip");
        public void ShowActiveCallScreen(Callback call) => Program.Print("visual ShowActiveCallScreen Callback");

        // IContacts
        public void ClearVoipClientContacts() => Program.Print("contacts ClearVoipClientContacts");
        public void AddContact(UserAccountMessage.VoipClientContact contact) => Program.Print("contacts AddContact", contact.m_sName, contact.m_sPhoneNr, contact.m_ePhoneNrType.Value);
        public void LastContactReceived() => Program.Print("contacts LastContactReceived");

        // ISettings (VTP): what the tunnel keeps between runs, here for this run only.
        Dictionary<string, string> _options = new Dictionary<string, string>();
        /// <summary>
        /// Both proxy lists start empty, and Set replaces the whole list reference.
        /// </summary>
        List<VtpSettings.Proxy> _proxies = new List<VtpSettings.Proxy>();
        List<VtpSettings.Proxy> _emergencyProxies = new List<VtpSettings.Proxy>();
        /// <summary>
        /// A value of -1 marks a position or time that has not been set yet.
        /// </summary>
        int _position = -1, _timedStartPosition = -1;
        long _timedStartTime = -1, _searchPositionTime = -1;
        public Dictionary<string, string> GetOptions() => _options;
        /// <summary>
        /// The dictionary must not be null, because Count is read before it is stored.
        /// </summary>
        public void SetOptions(Dictionary<string, string> options) { Program.Print("settings SetOptions", options.Count); _options = options; }
        public List<VtpSettings.Proxy> GetProxies() => _proxies;
        public void SetProxies(List<VtpSettings.Proxy> proxies) { Program.Print("settings SetProxies", proxies.Count); _proxies = proxies; }
        public List<VtpSettings.Proxy> GetEmergencyProxies() => _emergencyProxies;
        public void SetEmergencyProxies(List<VtpSettings.Proxy> proxies) { Program.Print("settings SetEmergencyProxies", proxies.Count); _emergencyProxies = proxies; }
        public int GetPosition() => _position;
        public void SetPosition(int position) => _position = position;
        /// <summary>
        /// Milliseconds since system start as a 64-bit count, so it does not wrap the way the
        /// 32-bit TickCount does after about 24.9 days.
        /// </summary>
        public long GetTime() => Environment.TickCount64;
        public long GetTimedStartTime() => _timedStartTime;
        public void SetTimedStartTime(long time) => _timedStartTime = time;
        public int GetTimedStartPosition() => _timedStartPosition;
        public void SetTimedStartPosition(int position) => _timedStartPosition = position;
        public long GetSearchPositionTime() => _searchPositionTime;
        /// <summary>
        /// Despite its name, this stores the given time instead of going back to -1.
        /// </summary>
        public void ResetSearchPositionTime(long time) => _searchPositionTime = time;
    }
}
