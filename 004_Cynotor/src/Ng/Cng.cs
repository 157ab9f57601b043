/*
 * Holds the process-wide framework state: the subsystem singletons, the application's name,
 * instance and version, and the sequence that starts and stops the subsystems. Init either reads
 * the attributes from the entry assembly and command line, or takes them as explicit values. _Init
 * then logs a banner and runs three steps: Step1 starts the thread pool, log trace, DNS and both
 * timer sets in that order, Step2 does nothing, and Step3 starts connections and marks the
 * framework initialized. Exit runs only after that flag is set and stops the subsystems roughly in
 * reverse, leaving log trace and the thread pool until last.
 */
using Cynotor.Ng.Guard;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Safetickcount;
using Cynotor.Ng.Synchronization1;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Timers;
using System;
using System.Threading;
using Cynotor.Ng.Encryption;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Dns;
using Cynotor.Ng.Storage;
using System.Linq;
namespace Cynotor.Ng
{
    /// <summary>
    /// Contains global instance variables
    /// </summary>
    public sealed class CNg
    {
        /// <summary>
        /// Synchronization for multi-thread locking
        /// </summary>
        public CSynchronization synchronization = CSynchronization.Instance;
        /// <summary>
        /// Timers,List of active timers
        /// </summary>
        [Obsolete("Please use TimersV2 - V1 will be removed in May 2013")]
        public CTimers timers = CTimers.Instance;
        /// <summary>
        /// Started right after the obsolete timers in Step1 and stopped right after them in Exit;
        /// both timer sets run side by side.
        /// </summary>
        public Cynotor.Ng.TimersV2.CTimers timersv2 = Cynotor.Ng.TimersV2.CTimers.Instance;
        /// <summary>
        /// Connections,This is a list of active connections
        /// </summary>
        public Connections.Connections connections = Connections.Connections.Instance;
        /// <summary>
        /// Logtrace, cynotor file logger
        /// </summary>
        public CLogTrace logtrace = CLogTrace.Instance;
        /// <summary>
        /// SafeTickCount, tick counter handling.
        /// </summary>
        public SafeTickCount safetickcount = SafeTickCount.Instance;
        /// <summary>
        /// Guard,encryption / descryption
        /// </summary>
        public Cynotor.Ng.Guard.Guard guard = Cynotor.Ng.Guard.Guard.Instance;
        public Cynotor.Ng.MemQueue.MemQueue memqueue = Cynotor.Ng.MemQueue.MemQueue.Instance;
        public Cynotor.Ng.ThreadPool.ThreadPool threadpool = Cynotor.Ng.ThreadPool.ThreadPool.Instance;
        public Cynotor.Ng.Encryption.Encryption encryption = Cynotor.Ng.Encryption.Encryption.Instance;
        public Cynotor.Ng.Dns.Dns dns = Cynotor.Ng.Dns.Dns.Instance;
        public Storage.Storage storage = Cynotor.Ng.Storage.Storage.Instance;
        /// <summary>
        /// Set only when _Init_Step3 succeeds; Exit checks it, so a framework that never finished
        /// starting, or has already stopped, is not torn down.
        /// </summary>
        private bool bFrameWorkInitialized = false;
        internal AutoResetEvent _evInitialConfigurationAvailable = new AutoResetEvent(false);
        /// <summary>
        /// Backing value for ApplicationInstance; writes go through SetApplicationInstance, so
        /// ApplicationInstanceNumber always matches it.
        /// </summary>
        private string _ApplicationInstance = "";
        /// <summary>
        /// Created once, when the type is first used, and returned by Instance; the public
        /// constructor builds separate objects whose fields are read from the same Instance
        /// properties.
        /// </summary>
        private static readonly CNg instance = new CNg();

        /// <summary>
        /// get SingleTon
        /// </summary>
        internal static CNg Instance
        {
            get
            {
                return instance;
            }
        }

        public CNg()
        {
        }

        /// <summary>
        /// Init Only -messages must be visible (interface)
        /// </summary>
        public string ApplicationName { get; internal set; }

        /// <summary>
        /// (major.minor  build buildnumber) 
        /// </summary>
        public string ApplicationVersion
        {
            get
            {
                // Minor is padded to two digits and build to three, so 3, 5 and 7 give "3.05 build
                // 007"; larger numbers are printed in full.
                return string.Format("{0}.{1:D2} build {2:D3}", ApplicationMajorVersion, ApplicationMinorVersion, ApplicationBuildNumber);
            }
        }

        /// <summary>
        /// (major.minor  build buildnumber rev Revision) 
        /// </summary>
        public string ApplicationVersionWithRevision
        {
            get
            {
                // Same as ApplicationVersion with the revision appended unpadded, e.g. "3.05 build
                // 007 rev 2".
                return string.Format("{0}.{1:D2} build {2:D3} rev {3}", ApplicationMajorVersion, ApplicationMinorVersion, ApplicationBuildNumber, ApplicationRevision);
            }
        }

        /// <summary>
        /// Instance of program
        /// </summary>
        public string ApplicationInstance
        {
            get
            {
                return _ApplicationInstance;
            }
            internal set
            {
                // Routing through SetApplicationInstance recomputes ApplicationInstanceNumber for
                // every new value.
                SetApplicationInstance(value);
            }
        }

        /// <summary>
        /// Instance of program as calculated number (VSNDB)
        /// </summary>
        public int ApplicationInstanceNumber { get; internal set; }

        /// <summary>
        /// Init Only
        /// </summary>
        public int ApplicationMajorVersion { get; internal set; }

        /// <summary>
        /// Init Only
        /// </summary>
        public int ApplicationMinorVersion { get; internal set; }

        /// <summary>
        /// Init Only
        /// </summary>
        public int ApplicationBuildNumber { get; internal set; }

        /// <summary>
        /// Read from the assembly version by FetchProgramAttributes; both explicit-value paths set
        /// it to 0.
        /// </summary>
        public int ApplicationRevision { get; internal set; }

        /// <summary>
        /// Get host name
        /// </summary>
        public string HostName
        {
            get
            {
                return Environment.MachineName;
            }
        }

        /// <summary>
        /// Func: Init FrameWork(); 
        /// </summary>
        internal bool Init()
        {
            lock (synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
                {
                    // Fills in name, instance and version before _Init prints them in the startup
                    // banner.
                    FetchProgramAttributes();
                }
            }

            // Called after the lock is released; _Init takes the lock again around each phase.
            return _Init();
        }

        /// <summary>
        /// Func: Init FrameWork for non service application like CLR
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Instance"></param>
        /// <param name="Major"></param>
        /// <param name="Minor"></param>
        /// <param name="Build"></param>
        /// <returns></returns>
        internal bool Init(string Name, string Instance, int Major, int Minor, int Build)
        {
            lock (synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
                {
                    ApplicationName = Name;
                    ApplicationInstance = Instance;
                    ApplicationMajorVersion = Major;
                    ApplicationMinorVersion = Minor;
                    ApplicationBuildNumber = Build;
                    // This path supplies no revision, so it is forced to 0 and
                    // ApplicationVersionWithRevision ends in "rev 0".
                    ApplicationRevision = 0;
                }
            }

            return _Init();
        }

        /// <summary>
        /// Sets Application Attributes
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Instance"></param>
        /// <param name="Major"></param>
        /// <param name="Minor"></param>
        /// <param name="Build"></param>
        /// <returns></returns>
        internal void SetApplicationAttributes(string Name, string Instance, int Major, int Minor, int Build)
        {
            // Does the same assignments as the explicit-value Init, but starts nothing and takes
            // no lock.
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
            {
                ApplicationName = Name;
                ApplicationInstance = Instance;
                ApplicationMajorVersion = Major;
                ApplicationMinorVersion = Minor;
                ApplicationBuildNumber = Build;
                ApplicationRevision = 0;
            }
        }

        /// <summary>
        /// Init Step1, Should only be called from test programs
        /// </summary>
        /// <returns></returns>
        internal bool _Init_Step1()
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
            {
                // Each subsystem starts only if the previous one succeeded. When one fails,
                // control falls out of its if and every Exit below it runs in turn, so the ones
                // already started are stopped in reverse order. For example, if dns.Init fails,
                // logtrace.Exit and then threadpool.Exit run, and the method returns false.
                if (threadpool.Init())
                {
                    if (logtrace.Init())
                    {
                        if (dns.Init())
                        {
                            if (timers.Init())
                            {
                                if (timersv2.Init())
                                {
                                    return true;
                                }

                                // Reached only when timersv2.Init failed; execution then continues
                                // through the dns, logtrace and threadpool Exit calls.
                                timers.Exit();
                            }

                            dns.Exit();
                        }

                        logtrace.Exit();
                    }

                    threadpool.Exit();
                }
            }

            return false;
        }

        /// <summary>
        /// Init Step2, Should only be called from test programs
        /// </summary>
        internal void _Init_Step2()
        {
            // Has no work; _Init still calls it between the other two steps.
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
            {
            }
        }

        /// <summary>
        /// Init Step3, The call is only implemented on test programs
        /// </summary>
        /// <returns></returns>
        internal bool _Init_Step3()
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
            {
                // A false result leaves bFrameWorkInitialized false, so Exit will skip its
                // teardown.
                if (connections.Init())
                {
                    bFrameWorkInitialized = true;

                    cynotor.ng.logtrace.Log("".PadRight(71, '*'));
                    cynotor.ng.logtrace.Log(PadString("C# NG Framework started"));
                    cynotor.ng.logtrace.Log("".PadRight(71, '*'));
                    return true;
                }
            }

            return false;
        }

        private const int PaddLength = 70;

        private static string PadString(string Input)
        {
            // Inputs longer than 68 characters are not cut, so the closing "*" then lands past
            // column 71.
            return ("* " + Input).PadRight(PaddLength, ' ') + "*";
        }

        private static string PadString(string Input, params object[] Args)
        {
            // Formats first and then pads, so the width rule applies to the expanded text, e.g.
            // "App Version       : 3.05 build 007".
            return ("* " + string.Format(Input, Args)).PadRight(PaddLength, ' ') + "*";
        }

        /// <summary>
        /// Init Service Framework
        /// Init InitCynotorService, InitDatabase
        /// </summary>
        internal bool _Init()
        {
            // The banner shows the name, instance and version exactly as one of the Init overloads
            // set them beforehand.
            lock (synchronization)
            {
                int padding = cynotor.ng.ApplicationName.Length + cynotor.ng.ApplicationInstance.Length + cynotor.ng.ApplicationVersion.Length;
                cynotor.ng.logtrace.Log("".PadRight(71, '*'));
                cynotor.ng.logtrace.Log(PadString("Starting C# NG Framework"));
                cynotor.ng.logtrace.Log(PadString(""));
                cynotor.ng.logtrace.Log(PadString("Application       : {0}[{1}]", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
                cynotor.ng.logtrace.Log(PadString("App Version       : {0}", cynotor.ng.ApplicationVersion));

                cynotor.ng.logtrace.Log("".PadRight(71, '*'));
            }

            lock (synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
                {
                    // A failed Step1 has already stopped whatever it started, so returning here
                    // leaves Step2 and Step3 unrun.
                    if (!_Init_Step1())
                        return false;
                }
            }

            lock (synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
                {
                    _Init_Step2();
                }
            }

            lock (synchronization)
            {
                using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
                {
                    if (!_Init_Step3())
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Exit Framework
        /// </summary>
        internal void Exit()
        {
            // Requires a successful _Init_Step3; clearing the flag below makes any later call do
            // nothing.
            if (bFrameWorkInitialized)
            {
                int padding = cynotor.ng.ApplicationName.Length + cynotor.ng.ApplicationInstance.Length + cynotor.ng.ApplicationVersion.Length;
                using (Cynotor.Ng.Synchronization.Lock())
                {
                    // 38 is the length of the fixed text around the three values in the next line:
                    // 30 for "*** Stopping NG Framework for ", plus "[", "] v" and " ***". This
                    // makes the border as wide as the message; e.g. name "App", instance "1" and
                    // version "3.05 build 007" give 18 + 38 = 56.
                    cynotor.ng.logtrace.Log("".PadRight(padding + 38, '*'));
                    cynotor.ng.logtrace.Log("*** Stopping NG Framework for {0}[{1}] v{2} ***", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, cynotor.ng.ApplicationVersion);
                    cynotor.ng.logtrace.Log("".PadRight(padding + 38, '*'));
                }

                // Cleared before the subsystems stop, so a later call skips the teardown.
                bFrameWorkInitialized = false;
                connections.Exit();
                dns.Exit();
                timers.Exit();
                timersv2.Exit();
                using (Cynotor.Ng.Synchronization.Lock())
                {
                    // Uses 37 rather than 38 because "Stopped" is one character shorter than
                    // "Stopping".
                    cynotor.ng.logtrace.Log("".PadRight(padding + 37, '*'));
                    cynotor.ng.logtrace.Log("*** Stopped NG Framework for {0}[{1}] v{2} ***", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, cynotor.ng.ApplicationVersion);
                    cynotor.ng.logtrace.Log("".PadRight(padding + 37, '*'));
                }

                // Log trace and the thread pool stop last, after the stopped banner above has been
                // written through log trace.
                logtrace.Exit();
                threadpool.Exit();
            }
        }

        /// <summary>
        /// Fetch Program Attributes
        /// </summary>
        internal void FetchProgramAttributes()
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
            {
                // Returns null when there is no managed entry assembly, for example in code hosted
                // by a web server; the loop below then searches the call stack instead.
                var assembly = System.Reflection.Assembly.GetEntryAssembly();
                // Up to 10 stack frames are examined. The first frame whose assembly name does not
                // contain "cynotor.framework." is used. If none matches, the assembly from the
                // last frame examined is kept.
                if (assembly == null)
                {
                    logtrace.Trace("GetEntryAssembly returned null, this is probably a website");
                    logtrace.Trace("Find the correct assembly... typically this is the first assembly *after* cynotor.framework.NET");
                    for (int i = 0; i < 10; i++)
                    {
                        System.Diagnostics.StackTrace stack = new System.Diagnostics.StackTrace();
                        assembly = stack.GetFrame(i).GetMethod().DeclaringType.Assembly;
                        if (assembly.GetName().Name.IndexOf("cynotor.framework.", StringComparison.OrdinalIgnoreCase) == -1)
                        {
                            logtrace.Trace("Correct assembly found on stackindex {0}", i);
                            break;
                        }
                    }
                }

                // The name and all four version parts come from the chosen assembly; the instance
                // comes from the command line instead.
                ApplicationName = assembly.GetName().Name;
                // The "instance" parameter takes precedence over "n"; with neither present, the
                // instance defaults to "0", which gives ApplicationInstanceNumber 0.
                if (new ParseCommandLine().Exists("instance"))
                {
                    ApplicationInstance = new ParseCommandLine().GetParam("instance", "0");
                }
                else
                {
                    ApplicationInstance = new ParseCommandLine().GetParam("n", "0");
                }
                ApplicationMajorVersion = assembly.GetName().Version.Major;
                ApplicationMinorVersion = assembly.GetName().Version.Minor;
                ApplicationBuildNumber = assembly.GetName().Version.Build;
                ApplicationRevision = assembly.GetName().Version.Revision;

                logtrace.TraceFunctionParameter(0, "ApplicationName          ", ApplicationName);
                logtrace.TraceFunctionParameter(0, "ApplicationInstance      ", ApplicationInstance);
                // Already set at this point, because assigning ApplicationInstance above ran
                // SetApplicationInstance.
                logtrace.TraceFunctionParameter(0, "ApplicationInstanceNumber", ApplicationInstanceNumber);
                logtrace.TraceFunctionParameter(0, "ApplicationVersion       ", ApplicationVersion);
            }
        }

        /// <summary>
        /// Set Unhandled Exception Interface
        /// </summary>
        /// <param name="iCynotor"></param>
        public void SetUnhandledExceptionInterface(ICynotor iCynotor)
        {
            // Passed straight to the CCynotor singleton; this class keeps no copy.
            CCynotor.Instance.SetUnhandledExceptionInterface(iCynotor);
        }

        #region Private methods
        /// <summary>
        /// Set app instance
        /// </summary>
        /// <param name="Value"></param>
        private void SetApplicationInstance(string Value)
        {
            // Value must not be null, because ToLower is called on it below.
            _ApplicationInstance = Value;

            int iNumericInstance = 0;
            string lower = Value.ToLower();
            // A numeric instance is used as is, e.g. "12" gives 12 and "-3" gives -3. Any other
            // text is lowercased and its character codes are summed, e.g. "Ab" becomes "ab" and
            // gives 97 + 98 = 195. Different names can therefore share a number, such as "ab" and
            // "ba".
            if (!int.TryParse(lower, out iNumericInstance))
            {
                foreach (char c in lower)
                {
                    var index = Convert.ToInt32(c);
                    iNumericInstance += index;
                }
            }

            ApplicationInstanceNumber = iNumericInstance;
        }
        #endregion
    }
}
