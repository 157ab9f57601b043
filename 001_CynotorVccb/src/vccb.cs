using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp;

namespace Cynotor.Vccb
{
    /// <summary>
    /// Static diagnostics about why the tunnel transport was chosen; Clear resets them between
    /// selections.
    /// </summary>
    internal class VtpReasonMeasurement
    {
        public static bool selectedByTestSettings = false;
        public static bool selectedByWifiSsid = false;
        public static bool dnsQueryReturnedFalse = false;
        public static bool dnsQueryFailed = false;
        public static bool dnsQueryTimedOut = false;
        public static int dnsNumberOfQueryAttempts = 0;
        public static int dnsNumberOfQueryAttemptsFailedImmediately = 0;
        public static int dnsNumberOfQueryAttemptsFailedThroughInterface = 0;
        public static bool startUdpConnectionReturnedFalse = false;
        public static bool udpTestFailed = false;
        public static int udpTestRxCount = 0;
        public static string? groupNameForVtpReasonOverview;
        public static string? emergencyProxyMethod;
        public static int reasonCode = 0;
        public static string? reasonInfo;

        public static void Clear()
        {
            selectedByTestSettings = false;
            selectedByWifiSsid = false;
            dnsQueryReturnedFalse = false;
            dnsQueryFailed = false;
            dnsQueryTimedOut = false;
            dnsNumberOfQueryAttempts = 0;
            dnsNumberOfQueryAttemptsFailedImmediately = 0;
            dnsNumberOfQueryAttemptsFailedThroughInterface = 0;
            startUdpConnectionReturnedFalse = false;
            udpTestFailed = false;
            udpTestRxCount = 0;
            // Clear sets the strings to empty, not null, so after the first Clear they can be read
            // without a null check.
            groupNameForVtpReasonOverview = string.Empty;
            emergencyProxyMethod = string.Empty;
            reasonCode = 0;
            reasonInfo = string.Empty;
        }
    };

    /// <summary>
    /// Static test switches; forceVtp skips the RTP test and selects the tunnel as soon as a data
    /// connection exists.
    /// </summary>
    public class VtpTestParameters
    {
        public static bool bIsDataConnectionAvailableOverwrite;
        public static bool forceVtp = false;
        public static bool failDNS = false;
        public static bool failUDP = false;
    }

    /// <summary>
    /// The Vtp class represents the transport service.
    /// </summary>
    public class Vtp
    {
        public Vtp()
        {
        }
    }


    /// <summary>
    /// The main vccb class.
    /// It is accessed through the vccb management object.
    /// It holds all management classes such as Account, State etc.
    /// as well as Simple management functions such as Start, Client registration.
    /// </summary>
    public class vccb
    {
        /// <summary>
        /// Supported version of this library related to other entities.
        /// This constant shall be updated whenever something in the
        /// API changes concerning VCCB.
        /// </summary>
        public enum EVCCBVersion
        {
            /// <summary>
            /// Note that VersionMin is numerically larger than VersionMax.
            /// </summary>
            VersionMax = 1,
            VersionMin = 5
        }

        internal static IMisc _iMisc; 
        internal static IStorage _iStorage;
        internal static IVisual _iVisual;
        internal static IContacts _iContacts;
        internal static ISettings _iVtpSettings;

        /// <summary>
        /// Runs once before first use; the lock serializes creation of the shared managers with
        /// other work on the same synchronization object.
        /// </summary>
        static vccb()
        {
            lock (cynotor.ng.synchronization)
            {
                using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
                state = new State();
                connection = new Connection();
                account = new CAccount();
                debug = new Debug();
                extensions = new VoipCommonCodeBase.Extendable.Extensions();
            }
        }

        /// <summary>
        /// Start, to be used on all platforms but Cocoa
        /// </summary>
        /// <param name="sConnectionServerAddress">This is the server address, it can either be a numberstring on the form "xxx.xxx.xxx.xxx" or an alias.</param>
        /// <param name="iMisc">Misc interface, implemented by the application</param>
        /// <param name="iStorage">Storage interface, implemented by the application</param>
        /// <param name="iVisual">Dispatcher interface, implemented by the application</param>
        public static void Start(string sConnectionServerAddress, IMisc iMisc, IStorage iStorage, IVisual iVisual, IContacts iContacts, ISettings iVtpSettings)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            vccb.ApplicationName = cynotor.ng.ApplicationName;
            vccb.ApplicationMajorVersion = cynotor.ng.ApplicationMajorVersion;
            vccb.ApplicationMinorVersion = cynotor.ng.ApplicationMinorVersion;
            vccb.ApplicationBuildNumber = cynotor.ng.ApplicationBuildNumber;

            // The application interfaces are stored before connection.Init, since later code reads
            // them through these static fields.
            _iMisc = iMisc;
            _iStorage = iStorage;
            _iVisual = iVisual;
            _iContacts = iContacts;
            _iVtpSettings = iVtpSettings;
            connection.Init(sConnectionServerAddress);
        }

        /// <summary>
        /// Start, use this on Cocoa
        /// </summary>
        /// <param name="sConnectionServerAddress"></param>
        /// <param name="iMisc"></param>
        /// <param name="iStorage"></param>
        /// <param name="iVisual"></param>
        /// <param name="SendErrorServerStatistics"></param>
        /// <param name="ApplicationName"></param>
        /// <param name="ApplicationMajorVersion"></param>
        /// <param name="ApplicationMinorVersion"></param>
        /// <param name="ApplicationBuildNumber"></param>
        public static void Start(string sConnectionServerAddress, IMisc iMisc, IStorage iStorage, IVisual iVisual, IContacts iContacts, ISettings iVtpSettings, bool SendErrorServerStatistics, string ApplicationName, int ApplicationMajorVersion, int ApplicationMinorVersion, int ApplicationBuildNumber)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            // Only this overload sets the statistics flag; the other Start keeps the default of
            // true.
            ErrorServerInfo.Instance.SendStatistics = SendErrorServerStatistics;
            vccb.ApplicationName = ApplicationName;
            vccb.ApplicationMajorVersion = ApplicationMajorVersion;
            vccb.ApplicationMinorVersion = ApplicationMinorVersion;
            vccb.ApplicationBuildNumber = ApplicationBuildNumber;


            _iMisc = iMisc;
            _iStorage = iStorage;
            _iVisual = iVisual;
            _iContacts = iContacts;
            _iVtpSettings = iVtpSettings;
            connection.Init(sConnectionServerAddress);

            // Only this overload initializes audio extensions.
            extensions.audio.Init();
        }

        public static void Cancel()
        {
            // Audio is stopped before logoff so a call in progress ends first.
            if (extensions.audio is not null)
            {
                extensions.audio.StopCallAudio();
            }
            account.Logoff();
        }

        /// <summary>
        /// Manage State and events
        /// </summary>
        public static State state
        {
            get;
            private set;
        }

        /// <summary>
        /// Manage Connection and events
        /// </summary>
        public static Connection connection
        {
            get;
            private set;
        }

        /// <summary>
        /// Manage Account and events
        /// </summary>
        public static CAccount account
        {
            get;
            private set;
        }

        /// <summary>
        /// Manage debug and events
        /// </summary>
        public static Debug debug
        {
            get;
            private set;
        }

        /// <summary>
        /// Manage extensions(OBSOLETE) and events
        /// </summary>
        public static VoipCommonCodeBase.Extendable.Extensions extensions
        {
            get;
            private set;
        }

        /// <summary>
        /// Store application name
        /// </summary>
        public static string ApplicationName
        {
            get;
            private set;
        }

        /// <summary>
        /// Store major version
        /// </summary>
        public static int ApplicationMajorVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Store minor version
        /// </summary>
        public static int ApplicationMinorVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Store build version
        /// </summary>
        public static int ApplicationBuildNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Support on the format: 1.04 build 001
        /// </summary>
        public static String ApplicationVersion
        {
            get
            {
                // Minor is padded to two digits and build to three; e.g. 1, 4, 1 gives "1.04 build
                // 001".
                return String.Format("{0}.{1:D2} build {2:D3}", ApplicationMajorVersion, ApplicationMinorVersion, ApplicationBuildNumber);
            }
        }
    }
}
