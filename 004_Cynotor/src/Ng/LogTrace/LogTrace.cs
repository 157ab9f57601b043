/*
 * Provides the tracing layer: per-part and per-activity enable flags, a TCP channel that streams
 * trace text to a remote receiver, and scoped helpers that change trace state for the length of a
 * using block. NetworkTrace is a singleton that moves between three states: a pending TCP client,
 * an open connection, or a retry timer. The connection and timer module calls it back, and each
 * callback starts the next step, so after a failure or a dropped connection it keeps reconnecting
 * to the last host and port until Stop is called. Trace holds the flags that CLogTrace and
 * FunctionEntry consult before writing anything, and a flag that was never set counts as enabled.
 * TraceDisabler, TraceEnabler, CIndent and FunctionEntry change shared static state when
 * constructed and undo it in Dispose, so they must be disposed once each, in reverse order of
 * creation.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Cynotor.Ng.LogTrace._Private;
using Cynotor.Ng.LogTrace.Private;
using System;
using System.Threading;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.LogTrace
{
    /// <summary>
    /// Implements the timer, client and connection callback interfaces itself, so the module always
    /// calls back into this one instance. Each callback clears the reference that was just released
    /// and fills the one for the next step.
    /// </summary>
    public class NetworkTrace : ITimers, IClient, IConnection
    {

        /// <summary>
        /// Created during type initialization; all static members reach it through Instance.
        /// </summary>
        static NetworkTrace _instance = new NetworkTrace();

        /// <summary>
        /// Handles issued by the timer and connection module. Null means nothing of that kind is
        /// pending, and a non-null handle is what Cancel needs to release it.
        /// </summary>
        object _SystemReferenceTimer = null;
        object _SystemReferenceClient = null;
        object _SystemReferenceConnection = null;

        /// <summary>
        /// Kept so that StartConnection, when called again from a timer expiry, reconnects to the
        /// same endpoint.
        /// </summary>
        string _host;
        int _port;


        /// <summary>
        /// Carries the new state to StateChange handlers: true after a connect succeeds, false
        /// after a stop or a dropped connection.
        /// </summary>
        public class StateChangeEventArgs : EventArgs
        {
            public Boolean Connected { get; set; }
        }

        /// <summary>
        /// Raised with the instance as sender. There is no check that the state really changed, so
        /// Stop raises false even when no connection existed.
        /// </summary>
        public static event EventHandler<StateChangeEventArgs> StateChange;

        /// <summary>
        /// True only between IClient.Success and IConnection.Stopped or Stop. While a client
        /// attempt or a retry timer is pending, this returns false.
        /// </summary>
        public static bool Connected
        {
            get { return Instance._SystemReferenceConnection != null; }
        }

        /// <summary>
        /// The host must be an IP address literal. If it is a name, parsing fails and the call does
        /// nothing, leaving any existing connection untouched.
        /// </summary>
        public static void Start(string host, int port)
        {
            Instance._Start(host, port);
        }

        /// <summary>
        /// Cancels whatever client, connection or timer is pending, so the retry loop ends here.
        /// </summary>
        public static void Stop()
        {
            Instance._Stop();
        }

        /// <summary>
        /// Streams the stored trace file line by line over the connection, between a header line
        /// and a trailer line. Tracing is switched off for the duration, so this call writes no
        /// trace output of its own.
        /// </summary>
        public static void SendStoredTraceFile()
        {
            using (new TraceDisabler())
            {
                // Opens the trace file the trace writer appends to; FileMode.Open throws when it
                // does not exist, and the stream is only released by closing the reader.
                var traceFileStream =
                    System.IO.File.Open(cynotor.ng.logtrace.TraceFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

                // Send drops text when no connection is open. The file is still read to the end,
                // but nothing goes out.
                Instance.Send("******************************************");
                // The byte count is the stream length at the moment the file was opened.
                // FileShare.ReadWrite lets the writer keep appending, so lines added afterwards
                // may also be read before the end of the file.
                Instance.Send("* sending {0} bytes", traceFileStream.Length);
                // The reader takes ownership of the stream, so tr.Close below also closes the file
                // handle.
                StreamReader tr = new System.IO.StreamReader(traceFileStream);
                String Line;
                // ReadLine removes the line ending, and Send adds CRLF again, so the receiver
                // always gets CRLF whatever the file used.
                while ((Line = tr.ReadLine()) != null)
                {
                    Instance.Send(Line);
                }
                tr.Close();
                Instance.Send("##########################################");
            }
        }

        internal static NetworkTrace Instance { get { return _instance; } }
        internal NetworkTrace() { }

        /// <summary>
        /// Calling this again while running switches to the new endpoint: every old handle is
        /// cancelled and cleared before the new client starts, so no field still points at a
        /// released object.
        /// </summary>
        void _Start(string host, int port)
        {
            // The parsed address is discarded; only the string is kept and later passed to the
            // client.
            if (System.Net.IPAddress.TryParse(host, out System.Net.IPAddress xx))
            {
                _host = host;
                _port = port;

                if (_SystemReferenceClient != null)
                {
                    Debug.WriteLine("Cancel previous TcpClient");
                    cynotor.ng.connections.tcp.client.Cancel(_SystemReferenceClient);
                    _SystemReferenceClient = null;
                }
                if (_SystemReferenceConnection != null)
                {
                    Debug.WriteLine("Cancel previous TcpConnection");
                    cynotor.ng.connections.tcp.connection.Cancel(_SystemReferenceConnection);
                    _SystemReferenceConnection = null;
                }
                if (_SystemReferenceTimer != null)
                {
                    Debug.WriteLine("Stop previous Timer");
                    cynotor.ng.timersv2.Cancel(_SystemReferenceTimer);
                    _SystemReferenceTimer = null;
                }
                StartConnection();
            }
        }

        /// <summary>
        /// Starts an asynchronous connect with this object as the IClient callback. The result
        /// arrives later through IClient.Success or IClient.Failed, and until then the handle is
        /// held in _SystemReferenceClient.
        /// </summary>
        void StartConnection()
        {
            cynotor.ng.connections.tcp.client.Start(this, null, out _SystemReferenceClient, _host, _port, DataProtocol.Cynotor, "NetworkTrace");
        }

        /// <summary>
        /// Performs the same cancellation as _Start but starts nothing afterwards. Because every
        /// handle is cleared, no callback can start a new attempt later.
        /// </summary>
        void _Stop()
        {
            Debug.WriteLine("---------");
            if (_SystemReferenceClient != null)
            {
                Debug.WriteLine("Cancel TcpClient");
                cynotor.ng.connections.tcp.client.Cancel(_SystemReferenceClient);
                _SystemReferenceClient = null;
            }
            if (_SystemReferenceConnection != null)
            {
                Debug.WriteLine("Cancel TcpConnection");
                cynotor.ng.connections.tcp.connection.Cancel(_SystemReferenceConnection);
                _SystemReferenceConnection = null;
            }
            if (_SystemReferenceTimer != null)
            {
                Debug.WriteLine("Stop Timer");
                cynotor.ng.timersv2.Cancel(_SystemReferenceTimer);
                _SystemReferenceTimer = null;
            }

            if (StateChange != null)
                StateChange(this, new StateChangeEventArgs() { Connected = false });
            Debug.WriteLine("---------");
        }


        /// <summary>
        /// Serialized on the shared cynotor.ng.synchronization lock, and tracing is off while
        /// sending. The text is encoded as UTF-8 followed by CRLF, so "abc" becomes the five bytes
        /// 61 62 63 0D 0A, and characters outside ASCII take two to four bytes each. When there is
        /// no connection, the text is dropped silently.
        /// </summary>
        internal void Send(string TheString)
        {
            lock (cynotor.ng.synchronization)
            {
                using (new TraceDisabler())
                {
                    if (_SystemReferenceConnection != null)
                    {
                        var byteArray = System.Text.Encoding.UTF8.GetBytes(TheString + "\r\n");
                        cynotor.ng.connections.tcp.connection.Send(_SystemReferenceConnection, byteArray);
                    }
                }
            }
        }

        /// <summary>
        /// string.Format throws FormatException when the format names more arguments than Args
        /// holds. For example, "* sending {0} bytes" with 1024 becomes "* sending 1024 bytes".
        /// </summary>
        internal void Send(string format, params object[] Args)
        {
            Send(string.Format(format, Args));
        }

        #region ITimers implementation

        /// <summary>
        /// End of the retry wait. The timer handle has already been released by the module, so the
        /// field is only cleared before the next connect attempt begins.
        /// </summary>
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            _SystemReferenceTimer = null; // released by called module
            StartConnection();
        }

        #endregion

        #region  IClient implementation

        /// <summary>
        /// The client handle is exchanged for a connection handle. This object is returned as the
        /// connection callback, and the text "NetworkTrace" as its client reference. Connected is
        /// already true when StateChange handlers run.
        /// </summary>
        void IClient.Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            _SystemReferenceClient = null;   // released by called module
            _SystemReferenceConnection = systemReferenceConnection;

            interfaceConnection = this;
            clientReferenceConnection = "NetworkTrace";

            if (StateChange != null)
            {
                StateChange(this, new StateChangeEventArgs() { Connected = true });
            }
        }

        /// <summary>
        /// A failed connect starts a 1 * 1000u retry timer. Its expiry calls StartConnection again,
        /// so attempts repeat until one succeeds or Stop is called.
        /// </summary>
        void IClient.Failed(object systemReferenceClient, object clientReferenceSender, string description)
        {
            _SystemReferenceClient = null;   // released by called module
            cynotor.ng.timersv2.Start(1 * 1000u, this, null, out _SystemReferenceTimer);
        }
        #endregion

        #region  IConnection implementation

        /// <summary>
        /// Incoming data is ignored; the connection is only used to send.
        /// </summary>
        void IConnection.Data(object systemReference, object ClientReference, byte[] Data, int Offset, int Count)
        {
        }

        /// <summary>
        /// Normal and abnormal stops are handled the same way: both handles are cleared, false is
        /// reported, and a retry timer is started, so the channel reconnects on its own.
        /// </summary>
        void IConnection.Stopped(object systemReference, object ClientReference, bool bAbnormal, string abnormalReason)
        {
            _SystemReferenceClient = null;   // released by called module
            _SystemReferenceConnection = null;   // released by called module

            if (StateChange != null)
                StateChange(this, new StateChangeEventArgs() { Connected = false });

            cynotor.ng.timersv2.Start(1 * 1000u, this, null, out _SystemReferenceTimer);
        }

        #endregion

    }

    /// <summary>
    /// Holds two levels of enable flags: one per ApplicationPart, and one list of activity flags
    /// per part. A flag that was never set reads as enabled, so everything is on until it is
    /// switched off.
    /// </summary>
    public static class Trace
    {


        #region predefined traces


        // ApplicationPart settings
        static List<bool> ApplicationPartTracestatus;


        // Activity settings
        static List<bool>[] TraceStatus;



        /// <summary>
        /// Sizes the outer array so that the largest ApplicationPart value can be used as an index.
        /// For values 0, 1 and 2 the length is 3. The inner lists stay null until Enable creates
        /// them.
        /// </summary>
        static Trace()
        {
            // sizing array
            var max = Enum.GetValues(typeof(ApplicationPart)).Cast<int>().Max();
            TraceStatus = new List<bool>[max + 1];

        }


        #endregion predefined traces


        #region public section
        /// <summary>
        /// Returns false whenever global tracing is off. Otherwise it returns the stored flag, or
        /// true when the part has no entry yet because the list is null or too short.
        /// </summary>
        public static bool Enabled(ApplicationPart applicationPart)
        {

            if (!cynotor.ng.logtrace.TraceEnabled) return false;

            if (ApplicationPartTracestatus != null && (int)applicationPart < ApplicationPartTracestatus.Count)
            {
                return ApplicationPartTracestatus[(int)applicationPart];
            }

            return true;
        }

        /// <summary>
        /// Shortcut for the Framework part.
        /// </summary>
        internal static bool FwEnabled(Activity activity)
        {
            return Enabled(ApplicationPart.Framework, (int)activity);
        }


        public static bool Enabled(ApplicationPart applicationPart, Activity activity)
        {
            return Enabled(applicationPart, (int)activity);
        }

        /// <summary>
        /// Convert.ToInt32 reads the enum's numeric value; a value that does not fit in an int
        /// throws OverflowException.
        /// </summary>
        public static bool Enabled(ApplicationPart applicationPart, System.Enum activity)
        {
            return Enabled(applicationPart, Convert.ToInt32(activity));
        }

        /// <summary>
        /// Checks three gates in order: global tracing, the part flag, then the activity flag. Each
        /// returns false as soon as one is off.
        /// </summary>
        public static bool Enabled(ApplicationPart applicationPart, int activity)
        {
            if (!cynotor.ng.logtrace.TraceEnabled) return false;

            // check if ApplicationPart is enabled
            if (!Enabled(applicationPart)) return false;

            // check if activity is enabled
            if (applicationPart == ApplicationPart.Framework || (applicationPart == ApplicationPart.Application && cynotor.InitParameters.ApplicationTraceActivityEnumType != null) || (applicationPart == ApplicationPart.FrameworkUtilities && cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null))
            {
                // In both branches, a part with no activity list, or an activity past the end of
                // its list, counts as enabled. For example, a list of length 3 queried with
                // activity 5 returns true.
                if (TraceStatus[(int)applicationPart] == null || TraceStatus[(int)applicationPart].Count <= activity) return true;
            }
            else
            {
                if (TraceStatus[(int)applicationPart] == null || TraceStatus[(int)applicationPart].Count <= activity) return true;  // activites on by default
            }
            // A negative activity reaches this indexer and throws ArgumentOutOfRangeException.
            return TraceStatus[(int)applicationPart][activity];
        }


        /// <summary>
        /// Creates the part list on first use and pads it up to the requested index, sets the flag,
        /// and raises TracingChanged with no activity. For example, enabling part 2 on an empty
        /// list adds three entries, then overwrites index 2.
        /// </summary>
        public static void Enable(ApplicationPart applicationPart, bool enable)
        {

            if (ApplicationPartTracestatus == null)
            {
                ApplicationPartTracestatus = new List<bool>();
            }

            // Grows the list up to the requested index: false entries for FrameworkUtilities
            // without an enum type, enabled defaults otherwise.
            while (ApplicationPartTracestatus.Count <= (int)applicationPart)
            {
                // The padding value is chosen from the part being enabled, not from the part each
                // new entry belongs to.
                if (applicationPart == ApplicationPart.FrameworkUtilities && cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType == null)
                {
                    ApplicationPartTracestatus.Add(false);
                }
                else
                    ApplicationPartTracestatus.Add(true);
            }

            ApplicationPartTracestatus[(int)applicationPart] = enable;

            // Raised on every call, even when the stored value did not change.
            TracingChanged?.Invoke(cynotor.ng.logtrace, new TraceChangedEventArgs(applicationPart, enable));
        }

        public static void Enable(ApplicationPart applicationPart, Activity activity, bool enable)
        {
            Enable(applicationPart, (int)activity, enable);
        }

        public static void Enable(ApplicationPart applicationPart, System.Enum activity, bool enable)
        {
            Enable(applicationPart, Convert.ToInt32(activity), enable);
        }

        /// <summary>
        /// Creates the part's activity list on first use and pads it up to the index before setting
        /// the flag. The padding is true only for Application with no activity enum type, or
        /// FrameworkUtilities with one; otherwise it is false. For example, enabling Framework
        /// activity 3 on an empty list stores false for activities 0 to 2, which were counted as
        /// enabled while no list existed.
        /// </summary>
        public static void Enable(ApplicationPart applicationPart, int activity, bool enable)
        {
            // A part value at or beyond the array length set in the static constructor throws
            // IndexOutOfRangeException here.
            if (TraceStatus[(int)applicationPart] == null)
            {
                TraceStatus[(int)applicationPart] = new List<bool>();
            }

            while (TraceStatus[(int)applicationPart].Count <= activity)
            {
                TraceStatus[(int)applicationPart].Add((applicationPart == ApplicationPart.Application && cynotor.InitParameters.ApplicationTraceActivityEnumType == null) || (applicationPart == ApplicationPart.FrameworkUtilities && cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null));
            }

            TraceStatus[(int)applicationPart][activity] = enable;

            TracingChanged?.Invoke(cynotor.ng.logtrace, new TraceChangedEventArgs(applicationPart, activity, enable));
        }
        #endregion


        #region internal section
        /// <summary>
        /// Internal notification of every Enable call. The args tell part-level changes (Activity
        /// null) apart from activity changes.
        /// </summary>
        internal static event EventHandler<TraceChangedEventArgs> TracingChanged;
        #endregion internal section
    }

    /// <summary>
    /// Activity stays null when the part-level overload of Enable raised the event.
    /// </summary>
    internal class TraceChangedEventArgs : EventArgs
    {
        public readonly ApplicationPart ApplicationPart;
        public readonly int? Activity;
        public readonly bool Enabled;

        internal TraceChangedEventArgs(ApplicationPart ApplicationPart, bool Enabled)
        {
            this.ApplicationPart = ApplicationPart;
            this.Enabled = Enabled;
        }

        internal TraceChangedEventArgs(ApplicationPart ApplicationPart, int Activity, bool Enabled)
        {
            this.ApplicationPart = ApplicationPart;
            this.Activity = Activity;
            this.Enabled = Enabled;
        }
    }

    /// <summary>
    /// Switches global tracing off for a using scope. A static reference count makes only the
    /// outermost instance act. For example, with tracing on, the outer instance counts 0 to 1,
    /// disables tracing and sets Active. An inner one counts 1 to 2 and does nothing. The inner
    /// Dispose counts 2 to 1, and the outer Dispose counts 1 to 0 and turns tracing back on.
    /// </summary>
    public sealed class TraceDisabler : IDisposable
    {

        /// <summary>
        /// Records whether the outermost instance really turned tracing off, so Dispose does not
        /// enable tracing that was already off before the scope began.
        /// </summary>
        public static bool Active { get; private set; }
        private static int _refcount;

        public TraceDisabler()
        {
            if (_refcount++ == 0)
            {
                if (cynotor.ng.logtrace.TraceEnabled == true)
                {
                    cynotor.ng.logtrace.TraceEnabled = false;
                    Active = true;
                }
            }
        }

        /// <summary>
        /// When DisableCondition is false, the count still rises, so any disabler nested inside
        /// this scope also leaves tracing as it is.
        /// </summary>
        public TraceDisabler(bool DisableCondition)
        {
            if (_refcount++ == 0)
            {
                if (DisableCondition && cynotor.ng.logtrace.TraceEnabled == true)
                {
                    cynotor.ng.logtrace.TraceEnabled = false;
                    Active = true;
                }
            }
        }

        /// <summary>
        /// Each instance must be disposed exactly once. A second Dispose would decrement the shared
        /// count again and could re-enable tracing while an outer disabler still holds it.
        /// </summary>
        public void Dispose()
        {
            if (--_refcount == 0)
            {
                if(Active)
                {
                    cynotor.ng.logtrace.TraceEnabled = true;
                    Active = false;
                }
            }

            GC.SuppressFinalize(this);             // suppressing finalize works for using-only
        }
    }

    /// <summary>
    /// Forces global tracing, the Framework part and the Framework General activity on for a using
    /// scope. Dispose switches back off only the ones that were off at construction.
    /// </summary>
    public sealed class TraceEnabler : IDisposable
    {
        private bool _TraceEnabled = false;
        private bool _ApplicationPartEnabled = false;
        private bool _ActivityEnabled = false;

        public TraceEnabler()
        {
            // All three snapshots are taken before anything is changed, so the constructor's own
            // Enable calls cannot affect what Dispose restores.
            _TraceEnabled = cynotor.ng.logtrace.trace.Enabled;

            _ApplicationPartEnabled = Trace.Enabled(ApplicationPart.Framework);
            _ActivityEnabled = Trace.Enabled(ApplicationPart.Framework, Activity.General);

            if (!_TraceEnabled)
            {
                cynotor.ng.logtrace.TraceEnabled = true;
            }

            if (!_ApplicationPartEnabled)
            {
                Trace.Enable(ApplicationPart.Framework, true);
            }

            if (!_ActivityEnabled)
            {
                Trace.Enable(ApplicationPart.Framework, Activity.General, true);
            }
        }

        /// <summary>
        /// Each restoring Enable call raises TracingChanged again, and setting TraceEnabled raises
        /// TraceStatusChanged when the value changes.
        /// </summary>
        public void Dispose()
        {
            if (!_ApplicationPartEnabled)
            {
                Trace.Enable(ApplicationPart.Framework, false);
            }

            if (!_TraceEnabled)
            {
                cynotor.ng.logtrace.TraceEnabled = false;
            }

            if (!_ActivityEnabled)
            {
                Trace.Enable(ApplicationPart.Framework, Activity.General, false);
            }

            GC.SuppressFinalize(this);             // suppressing finalize works for using-only
        }
    }

    /// <summary>
    /// Public scope wrapper around the private indent stack. Each construction pushes one level and
    /// its Dispose pops it, so the pushes and pops stay paired only when instances are used in
    /// using blocks.
    /// </summary>
    public sealed class CIndent : IDisposable
    {

        public CIndent() { Private.CIndent.Instance.Push(); }
        public void Dispose() { Private.CIndent.Instance.Pop(); GC.SuppressFinalize(this); }  // Tell GC we don't need to invoke destructor (for better performance)
    }



    /// <summary>
    /// Facade over the trace writer, log writer and indent stack, reached through Instance. Its
    /// FunctionEntry factories return null when tracing is off, which a using statement accepts.
    /// </summary>
    public class CLogTrace
    {
        internal class TraceStatusChangedEventArgs : EventArgs
        {   // Summary:
            //     Event handler will receive settings as TraceStatusChangedEventArgs Options that led to the event.
            internal bool Enabled { get; private set; }
            internal TraceStatusChangedEventArgs(bool Enabled)
            {
                this.Enabled = Enabled;
            }
        }
        /// <summary>
        /// Raised only by the TraceEnabled setter, and only when the value actually changes.
        /// </summary>
        internal event EventHandler<TraceStatusChangedEventArgs> TraceStatusChanged;



        public static CLogTrace Instance { get { return instance; } }

        /// <summary>
        /// Add empty line after event close in trace. It gives to trace better structure and readibility.
        /// Default value is true.
        /// </summary>
        public bool AddEmptyLineAfterEventInTrace { get; set; }

        /// <summary>
        /// File path and name of trace file
        /// </summary>
        public string TraceFilename { get; private set; }

        /// <summary>
        /// File path and name of log file
        /// </summary>
        public string LogFilename { get; private set; }

        /// <summary>
        /// Name of the calling class
        /// </summary>
        /// <value>
        /// The name of the class
        /// </value>
        public string Class
        {
            // NoInlining keeps this getter as its own stack frame. If it were inlined, frame 1
            // would be one level above the real caller.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Frame 0 is this getter and frame 1 is the method that read the property; false
                // skips file and line information.
                StackFrame sf = new StackFrame(1, false);
                return sf.GetMethod().DeclaringType.Name;
            }
        }

        /// <summary>
        /// Name of the calling method
        /// </summary>
        /// <value>
        /// The name of the method
        /// </value>
        public string Function
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                StackFrame sf = new StackFrame(1, false);
                return sf.GetMethod().Name;
            }
        }

        /// <summary>
        /// Name of the calling class and function
        /// </summary>
        /// <value>
        /// The name of class and method
        /// </value>
        public string ClassDotFunction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                StackFrame sf = new StackFrame(1, false);
                // Gives, for example, "Worker.Run" for a call made inside Worker.Run.
                return sf.GetMethod().DeclaringType.Name + "." + sf.GetMethod().Name;
            }
        }

        public bool TraceEnabled
        {
            get { return this.trace.Enabled; }
            // The change is detected before assigning, and the event carries the new value.
            // Assigning the value that is already set raises nothing.
            set  { var tmp = !(this.trace.Enabled == value); this.trace.Enabled = value; if (tmp) this.TraceStatusChanged?.Invoke(this, new TraceStatusChangedEventArgs(this.trace.Enabled)); }
        }

        public bool LogEnabled
        {
            get { return this.log.Enabled; }
            set { this.log.Enabled = value; }
        }


        /// <summary>
        /// Only recomputes the path, using the file name scheme of GetTraceFilePath.
        /// </summary>
        internal void SetTraceDirectory(string sDirPath)
        {
            this.TraceFilename = GetTraceFilePath(sDirPath);
        }

        internal void SetLogDirectory(string sDirPath)
        {
            this.LogFilename = GetLogFilePath(sDirPath);
        }

        /// <summary>
        /// These three refer to the singletons of the indent stack, trace writer and log writer.
        /// Field initializers run before the private constructor.
        /// </summary>
        public Private.CIndent indent = Private.CIndent.Instance;
        internal CTrace trace = CTrace.Instance;
        internal CLog log = CLog.Instance;


        #region internal section
        private CLogTrace() { AddEmptyLineAfterEventInTrace = true; }


        /// <summary>
        /// Both file paths are placed in local application data. Because &amp;= does not
        /// short-circuit, log.Init runs even if trace.Init fails, and the result is true only when
        /// both succeed.
        /// </summary>
        internal bool Init()
        {
            this.TraceFilename = GetTraceFilePath(null);
            this.LogFilename = GetLogFilePath(null);
            bool bSuccess = this.trace.Init();
            bSuccess &= this.log.Init();
            return bSuccess;
        }

        internal void StartConfiguration()
        {
        }


        /// <summary>
        /// Example: ApplicationName "App", ApplicationInstance 2 and directory "logs" give
        /// Path.Combine("logs", "App[2].trc").
        /// </summary>
        internal static String GetTraceFilePath(string sDirPath = null)
        {
            string sFilePathName;
            // File name is "<ApplicationName>[<ApplicationInstance>].trc" in sDirPath, or in local
            // application data when no directory is given.
            string sFilename = cynotor.ng.ApplicationName + "[" + cynotor.ng.ApplicationInstance + "].trc";

            sFilePathName = sDirPath ?? Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            return System.IO.Path.Combine(sFilePathName, sFilename);
        }

        /// <summary>
        /// Same scheme as the trace path but with the ".log" extension, falling back to local
        /// application data when no directory is given.
        /// </summary>
        internal static String GetLogFilePath(string sDirPath = null)
        {
            string sFilePath;

            string sFilename = cynotor.ng.ApplicationName + "[" + cynotor.ng.ApplicationInstance + "].log";
            sFilePath = sDirPath ?? Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            return System.IO.Path.Combine(sFilePath, sFilename);
        }

        /// <summary>
        /// Shuts down the trace writer first, then the log writer.
        /// </summary>
        internal void Exit()
        {
            this.trace.Exit();
            this.log.Exit();
        }
        #endregion internal section

        #region public static section
        // It is almost static class. Current instance contains trace values.
        private static readonly CLogTrace instance = new CLogTrace();
        #endregion public static section
        
        /// <summary>
        /// Activity number of application traces that name none.
        /// </summary>
        public const int ZERO = 0;

        #region FunctionEntry

        #region APPLICATION
        /// <summary>
        /// When the Application part or activity ZERO is disabled, this returns null and no entry
        /// is created. NoInlining matters here: the FunctionEntry constructor reads stack frame 2,
        /// which is the caller only if this factory keeps its own frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable FunctionEntry()
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, ZERO)) return null;
            return new FunctionEntry(ApplicationPart.Application, Activity.General);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable FunctionEntry(System.Enum activity)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity)) return null;
            return new FunctionEntry(ApplicationPart.Application, (Activity)activity);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable FunctionEntry(System.Enum activity, object o)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity)) return null;
            // The entry description is o's hash code, which tells instances apart in the trace. o
            // must not be null when tracing is enabled, because GetHashCode is called on it.
            return new FunctionEntry(ApplicationPart.Application, (Activity)activity, null, o.GetHashCode().ToString(), null);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable FunctionEntry(System.Enum activity, string format, params object[] args)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity)) return null;
            // When args is empty, the format text is written literally without string.Format.
            return new FunctionEntry(ApplicationPart.Application, (Activity)activity, null, format, args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable FunctionEntry(int activity)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity)) return null;
            return new FunctionEntry(ApplicationPart.Application, (Activity)activity);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable FunctionEntry(int activity, object o)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity)) return null;
            return new FunctionEntry(ApplicationPart.Application, (Activity)activity, null, o.GetHashCode().ToString(), null);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable FunctionEntry(int activity, string format, params object[] args)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity)) return null;
            return new FunctionEntry(ApplicationPart.Application, (Activity)activity, null, format, args);
        }
        #endregion

        /// <summary>
        /// General factory for any part. With hashcodeObject set, the description is its hash code;
        /// otherwise only the type and method name are written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable FunctionEntry(ApplicationPart applicationPart, Activity activity, object hashcodeObject = null)
        { 
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(applicationPart, activity)) return null;
            if (hashcodeObject != null)
                return new FunctionEntry(applicationPart, activity, null, hashcodeObject.GetHashCode().ToString(), null);
            else
                return new FunctionEntry(applicationPart, activity);
        }

        /// <summary>
        /// Framework counterpart of the overload above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IDisposable FwFunctionEntry(Activity activity, object hashcodeObject = null)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Framework, activity)) return null;
            if (hashcodeObject != null)
                return new FunctionEntry(ApplicationPart.Framework, activity, null, hashcodeObject.GetHashCode().ToString(), null);
            else
                return new FunctionEntry(ApplicationPart.Framework, activity);
        }


        #endregion

        #region Trace-Messages


        /// <summary>
        /// Checks the Framework flags here before forwarding; the public Trace overloads below
        /// forward without checking first.
        /// </summary>
        internal void FwTrace(Activity activity, string format, params object[] Args)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Framework, activity)) return;
            trace.Trace(ApplicationPart.Framework, (int)activity, format, Args);
        }

        /// <summary>
        /// Uses activity 0 of the Application part.
        /// </summary>
        public void Trace(string format, params object[] Args)
        {
            trace.Trace(ApplicationPart.Application, 0, format, Args);
        }

        public void Trace(Enum Activity, string format, params object[] Args)
        {
            trace.Trace(ApplicationPart.Application, Convert.ToInt32(Activity), format, Args);
        }

        public void Trace(int Activity, string format, params object[] Args)
        {
            trace.Trace(ApplicationPart.Application, Activity, format, Args);
        }



        public void Trace(ApplicationPart ApplicationPart, int Activity, string format, params object[] Args)
        {
            trace.Trace(ApplicationPart, Activity, format, Args);
        }


        /// <summary>
        /// Parameter trace of the application that names no activity.
        /// </summary>
        public static void TraceFunctionParameter(string Name, object Value)
        {
            // Static shortcut that uses activity ZERO through the singleton.
            instance.TraceFunctionParameter(ZERO, Name, Value);
        }

        public void TraceFunctionParameter(System.Enum activity, string Name, object Value)
        {
            TraceFunctionParameter(Convert.ToInt32(activity), Name, Value);
        }

        public void TraceFunctionParameter(int Activity, string Name, object Value)
        {
            TraceFunctionParameter(ApplicationPart.Application, Activity, Name, Value);
        }

        /// <summary>
        /// String values are quoted and all other values are not. Name "id" with "abc" gives
        /// parameter:id="abc", with 5 gives parameter:id= 5, and with null the value slot is empty.
        /// </summary>
        public void TraceFunctionParameter(ApplicationPart applicationPart, int Activity, string Name, object Value)
        {
            // Attention to valid format - positional arguments count must match
            if (Value != null && Value.GetType() == typeof(string))
            {
                trace.Trace(applicationPart, Activity, "parameter:{0}=\"{1}\"", Name, Value);
            }
            else
            {
                trace.Trace(applicationPart, Activity, "parameter:{0}= {1}", Name, Value);
            }
        }


        /// <summary>
        /// Same formatting as the public version, but only after the Framework flags allow it.
        /// </summary>
        internal void FwTraceFunctionParameter(Activity activity, string Name, object Value)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Framework, activity)) return;
            // Attention to valid format - positional arguments count must match
            if (Value != null && Value.GetType() == typeof(string))
            {
                trace.Trace(ApplicationPart.Framework, (int)activity, "parameter:{0}=\"{1}\"", Name, Value);
            }
            else
            {
                trace.Trace(ApplicationPart.Framework, (int)activity, "parameter:{0}= {1}", Name, Value);
            }
        }

        /// <summary>
        /// Static shortcut that uses activity ZERO through the singleton.
        /// </summary>
        public static void TraceMultiLineFunctionParameter(string Name, object Value)
        {
            instance.TraceMultiLineFunctionParameter(ZERO, Name, Value);
        }

        public void TraceMultiLineFunctionParameter(System.Enum activity, string Name, object Value)
        {
            TraceMultiLineFunctionParameter(Convert.ToInt32(activity), Name, Value);
        }

        public void TraceMultiLineFunctionParameter(int Activity, string Name, object Value)
        {
            TraceMultiLineFunctionParameter(ApplicationPart.Application, Activity, Name, Value);
        }

        public void TraceMultiLineFunctionParameter(ApplicationPart applicationPart, System.Enum Activity, string Name, object Value)
        {
            TraceMultiLineFunctionParameter(applicationPart, Convert.ToInt32(Activity), Name, Value);
        }
        /// <summary>
        /// Indents continuation lines so they line up under the value. "parameter:" is 10
        /// characters, then the name, then =" adds 2, giving 12 + Name.Length; a name "text" gets
        /// 16 spaces. Only CRLF is replaced, so a lone LF is left alone. TrimEnd removes a trailing
        /// line break together with its indent. A null value is written as parameter:text=null.
        /// </summary>
        public void TraceMultiLineFunctionParameter(ApplicationPart applicationPart, int Activity, string Name, object Value)
        {
            // Attention to valid format - positional arguments count must match
            if (Value != null)
            {
                string sMultiLineParam = Value.ToString();

                // Next code fits Value Multiline string values to indent space given by Name Of Parameter
                string newLine = "\r\n" + WhiteSpaces.Instance.Get(12 + Name.Length);
                sMultiLineParam = sMultiLineParam.Replace("\r\n", newLine);
                sMultiLineParam = sMultiLineParam.TrimEnd();

                trace.Trace(applicationPart, Activity, "parameter:{0}=\"{1}\"", Name, sMultiLineParam);
            }
            else
            {
                trace.Trace(applicationPart, Activity, "parameter:{0}=null", Name);
            }
        }

        /// <summary>
        /// Framework counterpart with the same alignment, run only when the Framework flags allow
        /// it.
        /// </summary>
        internal void FwTraceMultiLineFunctionParameter(Activity activity, string Name, object Value)
        {
            if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Framework, activity)) return;
            // Attention to valid format - positional arguments count must match
            if (Value != null)
            {
                string sMultiLineParam = Value.ToString();

                // Next code fits Value Multiline string values to indent space given by Name Of Parameter
                string newLine = "\r\n" + WhiteSpaces.Instance.Get(12 + Name.Length);
                sMultiLineParam = sMultiLineParam.Replace("\r\n", newLine);
                sMultiLineParam = sMultiLineParam.TrimEnd();

                trace.Trace(ApplicationPart.Framework, (int)activity, "parameter:{0}=\"{1}\"", Name, sMultiLineParam);
            }
            else
            {
                trace.Trace(ApplicationPart.Framework, (int)activity, "parameter:{0}=null", Name);
            }
        }

        public void TraceFunctionReturnValue(System.Enum activity, object Value)
        {
            TraceFunctionReturnValue(Convert.ToInt32(activity), Value);
        }

        public void TraceFunctionReturnValue(int Activity, object Value)
        {
            TraceFunctionReturnValue(ApplicationPart.Application, Activity, Value);
        }
        /// <summary>
        /// Strings are quoted: "ok" gives &gt;"ok", and 5 gives &gt;5.
        /// </summary>
        public void TraceFunctionReturnValue(ApplicationPart applicationPart, int Activity, object Value)
        {
            // Attention to valid format - positional arguments count must match
            if (Value != null && Value.GetType() == typeof(string))
            {
                trace.Trace(applicationPart, Activity, @">""{0}""", Value);
            }
            else
            {
                trace.Trace(applicationPart, Activity, ">{0}", Value);
            }
        }
        #endregion

        #region Fail with error
        internal void CheckCallingApplicationPart()
        {
        }

        #endregion

        #region Log-Messages
        /// <summary>
        /// Writes log message to log file. Do not use in a tight loop with massive load!
        /// </summary>
        /// <param name="Text">Text of log message</param>
        public void Log(string Text)
        {
            // The same text goes to the trace, passed as the format with null arguments, and then
            // to the log file.
            trace.Trace(ApplicationPart.Application, 0, Text, null);
            log.Log(Text);
        }

        /// <summary>
        /// string.Format is applied for the log, so braces in the format must match Args.
        /// </summary>
        public void Log(string format, params object[] Args)
        {
            trace.Trace(ApplicationPart.Application, 0, format, Args);
            log.Log(string.Format(format, Args));
        }

        #endregion

        #region viewers
        /// <summary>
        /// Hands the current trace file path to LogFileViewer.Show.
        /// </summary>
        public void ShowTrace()
        {
            LogFileViewer.Show(TraceFilename);
        }

        public void ShowLog()
        {
            LogFileViewer.Show(LogFilename);
        }
        #endregion viewers

    }


    //--------------------- helper class -------------------
    #region helper class
    class WhiteSpaces
    {
        /// <summary>
        /// Cache in which index n holds a string of n spaces.
        /// </summary>
        List<string> _WhiteSpaces = new List<string>();
        public static WhiteSpaces Instance { get { return instance; } }

        /// <summary>
        /// Fills entries 0 to 19 in advance.
        /// </summary>
        WhiteSpaces()
        {
            ExpandTo(20);
        }

        /// <summary>
        /// Each new entry has as many spaces as the list had entries before it was added, which
        /// keeps index n equal to n spaces.
        /// </summary>
        private void ExpandTo(int Number)
        {
            while (_WhiteSpaces.Count < Number)
            {
                StringBuilder Str = new StringBuilder();
                for (int i = 0; i < _WhiteSpaces.Count; i++)
                {
                    Str.Append(" ");
                }
                _WhiteSpaces.Add(Str.ToString());
            }
        }

        /// <summary>
        /// Example: Get(30) grows the list to 31 entries and returns entry 30, a string of 30
        /// spaces.
        /// </summary>
        public string Get(int Number)
        {
            ExpandTo(Number + 1);
            return _WhiteSpaces[Number];
        }

        // It is static class. Current instance contains WhiteSpace.
        private static readonly WhiteSpaces instance = new WhiteSpaces();
    }
    #endregion
}

namespace Cynotor.Ng.LogTrace._Private
{
    /// <summary>
    /// Marks a traced function scope. Entries form a stack linked through _Parent, with the top
    /// held in the static _CurrentEntry. The constructor writes an entry line and adds one indent
    /// level; Dispose removes the entry and either pops the level or writes a resume line.
    /// </summary>
    class FunctionEntry : IDisposable
    {
        bool _ReEntering = false;
        /// <summary>
        /// Setting this marks this entry and every ancestor, so each enclosing entry takes the
        /// re-entry path when it is disposed.
        /// </summary>
        public bool ReEntering
        {
            private get { return _ReEntering; }
            set
            {
                for (FunctionEntry fe = this; fe != null; fe = fe._Parent)
                {
                    fe._ReEntering = value;
                }
            }
        }

        internal static FunctionEntry _CurrentEntry;

        FunctionEntry _Parent = null;

        internal string _text;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal FunctionEntry(ApplicationPart applicationPart, Activity activity, string callingMethod = null)
        {
            // Pushes this entry; Dispose restores _Parent, so entries must be disposed in reverse
            // order of creation.
            _Parent = _CurrentEntry;
            _CurrentEntry = this;

            // Attention: One additional stack frame level because of started thread and its function Thread (ThreadFunctionCatcher) in stack history
            int GetMethodOffset = 2;
            // Counting from the CLogTrace factories, frame 0 is this constructor, frame 1 the
            // factory and frame 2 the traced method. FrameworkUtilities looks one frame further
            // up.
            if (applicationPart == ApplicationPart.FrameworkUtilities) { GetMethodOffset = 3; }
            var st = new StackFrame(GetMethodOffset);
            cynotor.ng.logtrace.Trace(applicationPart, (int)activity, st.GetMethod().DeclaringType.FullName + ":" + st.GetMethod().Name);
            // The same "Namespace.Type:Method" text is kept for the "Resuming" line that a child
            // entry may write later.
            _text = st.GetMethod().DeclaringType.FullName + ":" + st.GetMethod().Name;

            // The indent is pushed after the entry line is written, so the entry line stays at the
            // outer level and everything inside the scope is indented.
            cynotor.ng.logtrace.indent.Push();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal FunctionEntry(ApplicationPart applicationPart, Activity activity, string callingMethod, string Description, object[] args)
        {
            _Parent = _CurrentEntry;
            _CurrentEntry = this;

            // Attention: One additional stack frame level because of started thread and its function Thread (ThreadFunctionCatcher) in stack history
            int GetMethodOffset = 2;
            if (applicationPart == ApplicationPart.FrameworkUtilities) { GetMethodOffset = 3; }
            var st = new StackFrame(GetMethodOffset);
            // Description is formatted only when args are present; otherwise it is appended as is.
            // A hash code description gives, for example, "Ns.Worker:Run (12345)".
            if (args != null && args.Length > 0)
            {
                cynotor.ng.logtrace.Trace(applicationPart, (int)activity, st.GetMethod().DeclaringType.FullName + ":" + st.GetMethod().Name + " (" + string.Format(Description, args) + ")");
                _text = st.GetMethod().DeclaringType.FullName + ":" + st.GetMethod().Name + " (" + string.Format(Description, args) + ")";
            }
            else
            {
                cynotor.ng.logtrace.Trace(applicationPart, (int)activity, st.GetMethod().DeclaringType.FullName + ":" + st.GetMethod().Name + " (" + Description + ")");
                _text = st.GetMethod().DeclaringType.FullName + ":" + st.GetMethod().Name + " (" + Description + ")";
            }

            cynotor.ng.logtrace.indent.Push();
        }


        /// <summary>
        /// The parent becomes the current entry again first. Normally the level pushed by the
        /// constructor is popped. In re-entry mode, a parent gets a "Resuming" line and the level
        /// is pushed again; with no parent, the indent level is reset to 0.
        /// </summary>
        public void Dispose()
        {
            _CurrentEntry = _Parent;
            GC.SuppressFinalize(this);
            if (!ReEntering)
            {
                cynotor.ng.logtrace.indent.Pop();
            }
            else
            {
                if (_Parent != null)
                {
                    cynotor.ng.logtrace.Trace(0, "Resuming {0}", _Parent._text);
                    cynotor.ng.logtrace.indent.Push();
                }
                else
                {
                    cynotor.ng.logtrace.indent.Level = 0;
                }
            }
        }
    }
}
