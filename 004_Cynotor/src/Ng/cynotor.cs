using Cynotor.Ng;

namespace cynotor
{
    /// <summary>
    /// The framework's entry: each member forwards to the field or property of the same name on the
    /// singleton CNg.Instance. A host calls Init first and Exit last.
    /// </summary>
    public static class ng
    {
        public static Cynotor.Ng.Synchronization1.CSynchronization synchronization { get { return CNg.Instance.synchronization; } }
        public static Cynotor.Ng.LogTrace.CLogTrace logtrace { get { return CNg.Instance.logtrace; } }
#pragma warning disable CS0618
        public static Cynotor.Ng.Timers.CTimers timers { get { return CNg.Instance.timers; } }
#pragma warning restore CS0618
        public static Cynotor.Ng.TimersV2.CTimers timersv2 { get { return CNg.Instance.timersv2; } }
        public static Cynotor.Ng.Connections.Connections connections { get { return CNg.Instance.connections; } }
        public static Cynotor.Ng.Safetickcount.SafeTickCount safetickcount { get { return CNg.Instance.safetickcount; } }
        public static Cynotor.Ng.Guard.Guard guard { get { return CNg.Instance.guard; } }
        public static Cynotor.Ng.MemQueue.MemQueue memqueue { get { return CNg.Instance.memqueue; } }
        public static Cynotor.Ng.ThreadPool.ThreadPool threadpool { get { return CNg.Instance.threadpool; } }
        public static Cynotor.Ng.Encryption.Encryption encryption { get { return CNg.Instance.encryption; } }
        public static Cynotor.Ng.Dns.Dns dns { get { return CNg.Instance.dns; } }
        public static Cynotor.Ng.Storage.Storage storage { get { return CNg.Instance.storage; } }

        public static string ApplicationName { get { return CNg.Instance.ApplicationName; } }
        public static string ApplicationVersion { get { return CNg.Instance.ApplicationVersion; } }
        public static string ApplicationInstance { get { return CNg.Instance.ApplicationInstance; } }
        public static int ApplicationInstanceNumber { get { return CNg.Instance.ApplicationInstanceNumber; } }
        public static int ApplicationMajorVersion { get { return CNg.Instance.ApplicationMajorVersion; } }
        public static int ApplicationMinorVersion { get { return CNg.Instance.ApplicationMinorVersion; } }
        public static int ApplicationBuildNumber { get { return CNg.Instance.ApplicationBuildNumber; } }
        public static string HostName { get { return CNg.Instance.HostName; } }

        /// <summary>
        /// Starts the framework for the application; the host calls it before any other call.
        /// </summary>
        public static bool Init(string Name, string Instance, int Major, int Minor, int Build)
        {
            return CNg.Instance.Init(Name, Instance, Major, Minor, Build);
        }

        /// <summary>
        /// Stops every stoppable instance, lowest level first, and then exits the framework.
        /// </summary>
        public static void Stop()
        {
            Cynotor.Ng.Stoppable.Private.StoppableInstances.Instance.Stop();
        }

        /// <summary>
        /// Stops the framework; the host's last call.
        /// </summary>
        public static void Exit()
        {
            CNg.Instance.Exit();
        }
    }

    /// <summary>
    /// Start-up settings of the framework that the trace code reads.
    /// </summary>
    public static class InitParameters
    {
        /// <summary>
        /// Enum type of the application's trace activities; null when it has none.
        /// </summary>
        public static System.Type ApplicationTraceActivityEnumType { get; set; }
        /// <summary>
        /// Enum type of the framework utilities' trace activities; null when they have none.
        /// </summary>
        public static System.Type UtilitiesFrameworkTraceActivityEnumType { get; set; }
        /// <summary>
        /// When set, the end of an event block writes no empty trace line.
        /// </summary>
        public static bool TraceNothingOnEndOfEventBlock { get; set; }
    }
}
