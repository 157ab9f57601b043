/*
 * Buffers trace lines from any thread and writes them to the trace file on a worker that Init
 * starts at lowest priority through the framework thread pool. Trace filters by Enabled, the
 * per-part activity switch and a flow limiter, then queues a TraceQueueElement that snapshots
 * time, thread id and indent level, possibly preceded by a blank end-of-block element. The worker
 * sends each element to NetworkTrace when connected, appends it to the file, and closes the file
 * on idle, after more than 1000 lines or on errors. Exit signals the queue so the worker returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using Cynotor.Queues;


namespace Cynotor.Ng.LogTrace
{
  internal class CTrace
  {
    private const int QUEUE_SIZE_DROPPING = 100000; // a value above this value effectively causes traces to be dropped.
    private const int QUEUE_SIZE_FCR_ERROR = 50000; // a value above this indicates possible error conditions, i.e. the logging thread is not OK
    private const int QUEUE_SIZE_FCR_OK = 40000; // a value below this indicates normal logging

    private static readonly CTrace _Instance = new CTrace();

    /// <summary>
    /// Set when the queue reaches QUEUE_SIZE_DROPPING and cleared only when a later Trace call sees
    /// fewer than QUEUE_SIZE_FCR_OK queued, so tracing stays off between those two levels.
    /// </summary>
    private bool LimitActive = false;
    /// <summary>
    /// Lets an end-of-block blank element be queued only after a normal trace since the previous
    /// one, so consecutive block ends do not stack blank lines.
    /// </summary>
    private bool HadTraceSinceLastEmptyElement = false;

    /// <summary>
    /// Time of the latest switch into the dropping state; null until that first happens.
    /// </summary>
    public DateTime? LastFlowLimiterAction { get; private set; }
    public bool Enabled { get; set; }

    public static CTrace Instance
    {
      get { return _Instance; }
    }

    private Queues.CynotorQueue<TraceQueueElement> _queue = null;

    private CTrace()
    {
      this.Enabled = true;
      this.LimitActive = false;
      this.HadTraceSinceLastEmptyElement = false;
      _queue = new Queues.CynotorQueue<TraceQueueElement>(1000);
    }

    ~CTrace()
    {
      _queue.Close();
      _queue = null;
    }

    public int QueueSize
    {
      get { return _queue == null ? 0 : _queue.Count; }
    }

    public bool Init()
    {
      cynotor.ng.threadpool.StartThread("Framework Trace", ThreadPool.ThreadPool.Priority.Lowest,
          () => WorkerThread());

      return true;
    }

    public void Exit()
    {
      _queue.SignalEnd();
    }


    //*****************************************************************************
    // Activity function...
    internal void FwTrace(Activity activity, string format, params object[] args)
    {
      this.Trace(ApplicationPart.Framework, (Int32)activity, format, args);
    }

    //*****************************************************************************
    // Activity function...
    internal void Trace(ApplicationPart applicationPart, Int32 activity, string format, params object[] args)
    {
      bool bWriteEventMessage = false;

      // Hysteresis: once limited at 100000 queued, calls stay dropped until the queue drains, e.g.
      // at 45000 still limited, at 39999 tracing resumes.
      if (LimitActive)
      {
        if (_queue.Count < QUEUE_SIZE_FCR_OK)
        {
          LimitActive = false;
        }
      }

      bool bWriteNormal = !LimitActive && Enabled && Cynotor.Ng.LogTrace.Trace.Enabled(applicationPart, activity);

      if (bWriteEventMessage || bWriteNormal)
      {
        TraceQueueElement oTraceQueueElement = null;
        TraceQueueElement oEmptyElement = null;

        // A block ended when the indent popped back to zero; the flag is consumed here so only the
        // first trace after that can emit the blank element.
        if (cynotor.ng.logtrace.AddEmptyLineAfterEventInTrace
          && cynotor.ng.logtrace.indent.Level == 0
          && cynotor.ng.logtrace.indent.PoppedToZero)
        {
          cynotor.ng.logtrace.indent.PoppedToZero = false;

          oEmptyElement = new TraceQueueElement(null) { EndOfBlock = true };
        }
        // Without arguments the text is kept literal, so braces in a plain message are not treated
        // as format placeholders.
        if (args != null && args.Length != 0) oTraceQueueElement = new TraceQueueElement(format, args);
        else oTraceQueueElement = new TraceQueueElement(format);

        // The blank element goes in before the new line, separating the previous block from this
        // trace.
        if (oEmptyElement != null && HadTraceSinceLastEmptyElement)
        {
          HadTraceSinceLastEmptyElement = false;
          _queue.Write(oEmptyElement);
        }

        if (bWriteNormal)
        {
          // Only reaching QUEUE_SIZE_DROPPING changes behaviour; counts from QUEUE_SIZE_FCR_ERROR
          // up to it take no action here.
          if (_queue.Count < QUEUE_SIZE_FCR_ERROR)
          {
            // Queue is below the critical level, so everything is good
            // NOP
          }
          else if (_queue.Count < QUEUE_SIZE_DROPPING)
          {
            // Queue is above the critcal level but below the limit for dropping
          }
          else
          {
            // Queue is above the dropping limit, the the data will not be written!
            LimitActive = true;
            LastFlowLimiterAction = DateTime.Now;
          }

          // On entering the limit the caller's text is replaced by one marker line, so the file
          // shows where lines start being dropped; later calls write nothing until the queue
          // drains.
          if (LimitActive)
          {
            oTraceQueueElement = new TraceQueueElement("#### FLOWCONTROL LIMIT ####");
          }

          HadTraceSinceLastEmptyElement = true;
          _queue.Write(oTraceQueueElement);
        }
      }
    }

    private void CloseStream(ref StreamWriter sw)
    {
      if (sw != null)
      {
        try
        {
          sw.Close();
          sw.Dispose();
        }
        catch (IOException)
        {
        }
        finally
        {
          sw = null;
        }
      }
    }

    private void WorkerThread()
    {
      TraceQueueElement oTraceQueueElement;
      StreamWriter theStream = null;
      int countLines = 0;

      while (true)
      {
        // Each pass reads one element with timeout 100: eOk writes, eShutdown closes the file and
        // returns, eTimeout closes the idle file and waits again.
        switch (_queue.Read(out oTraceQueueElement, 100))
        {
          case EReadResult.eOk:
            if (theStream == null)
            {
              try
              {
                theStream = new StreamWriter(File.Open(cynotor.ng.logtrace.TraceFilename, FileMode.Append, FileAccess.Write,
                    FileShare.Read | FileShare.Delete));
              }

              catch (Exception exception)
              {
                System.Diagnostics.Debug.WriteLine(exception.Message);
              }

              countLines = 0;
            }

            if (theStream != null)
            {
              // The network copy is sent only while the file is open and before the file write, so
              // a line whose file write fails has still been sent.
              if (NetworkTrace.Connected)
                NetworkTrace.Instance.Send(oTraceQueueElement.ToString());
              try
              {
                theStream.WriteLine(oTraceQueueElement.ToString());
                countLines++;
              }
              catch (Exception)
              {
                CloseStream(ref theStream);
                break;
              }

              // Drains up to Count minus one further elements without waiting, e.g. Count 3 gives
              // 2 zero-timeout reads, keeping the file open through a burst.
              int count = _queue.Count;
              while (--count > 0)
              {
                if (_queue.Read(out oTraceQueueElement, 0) == EReadResult.eOk)
                {
                  if (NetworkTrace.Connected)
                  {
                    NetworkTrace.Instance.Send(oTraceQueueElement.ToString());
                  }
                  try
                  {
                    theStream.WriteLine(oTraceQueueElement.ToString());
                    countLines++;
                  }
                  catch (Exception)
                  {
                    CloseStream(ref theStream);
                    break;
                  }
                }
                else
                {
                  break;
                }
              }

              if (countLines > 1000)
              {
                if (theStream != null)
                {
                  CloseStream(ref theStream);
                }
              }
            }

            break;
          case EReadResult.eShutdown:
            if (theStream != null)
            {
              CloseStream(ref theStream);
            }

            return;

          case EReadResult.eTimeout:
            if (theStream != null)
            {
              CloseStream(ref theStream);
            }

            continue;
        }

        // end of switch
      }

      // end of "main" while(true)
    }

    /// <summary>
    /// Captures timestamp, thread id and indent level on the tracing thread at construction;
    /// formatting waits for ToString, which caches its result.
    /// </summary>
    internal class TraceQueueElement
    {
      public bool EndOfBlock = false;

      private DateTime _TimeStamp;
      private string _sText;
      private object[] _oParams;
      private int _ThreadId;
      private string _sTraceString;

      public TraceQueueElement(string sText)
      {
        _sTraceString = null;
        _sText = sText;
        _TimeStamp = DateTime.Now;
        IndentLevel = cynotor.ng.logtrace.indent.Level;
        _ThreadId = Thread.CurrentThread.ManagedThreadId;
      }

      public TraceQueueElement(string sText, object[] oParams) : this(sText)
      {
        if (oParams != null)
        {
          // Arguments become strings now, on the caller's thread, so formatting later on the
          // worker uses their values as of the trace call.
          _oParams = new object[oParams.Length];
          for (int i = 0; i < oParams.Length; i++)
          {
            this._oParams[i] = oParams[i] == null ? null : oParams[i].ToString(); //To be sure to get original backward compatible behaviour
          }
        }
      }

      public int IndentLevel { get; set; }

      public override String ToString()
      {
        if (_sTraceString == null)
        {
          StringBuilder sb = new StringBuilder();
          // Null or empty text gives only the time and thread prefix; an end-of-block element
          // gives an empty string instead when TraceNothingOnEndOfEventBlock is set.
          if (string.IsNullOrEmpty(_sText))
          {
            if (!EndOfBlock)
            {
              sb.Append(_TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
              sb.Append(" [").Append(_ThreadId.ToString().PadLeft(5)).Append("]");
            }
            else
            {
              if (cynotor.InitParameters.TraceNothingOnEndOfEventBlock) { }  //do nothing
              else
              {
                sb.Append(_TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                sb.Append(" [").Append(_ThreadId.ToString().PadLeft(5)).Append("]");
              }
            }
          }
          else
          {
            if (_oParams != null && _oParams.Length > 0)
            {
              _sText = String.Format(_sText, _oParams);
              _oParams = null;
            }

            String sLine;

            string indentTime = _ThreadId.ToString().PadLeft(5);
            string timeStamp = _TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // Each line of multi-line text gets its own time, thread and indent prefix: "a\nb" at
            // indent 2 yields two prefixed lines, each with two spaces before the text.
            using (StringReader sr = new StringReader(_sText))
            {
              while ((sLine = sr.ReadLine()) != null)
              {
                sb.Append(timeStamp);
                sb.Append(" [").Append(indentTime).Append("] ");
                sb.Append(indenter.Get(IndentLevel));
                sb.Append(sLine).AppendLine();
              }  // end of while
            } //end of using

          }

          // TrimEnd drops the newline from the last AppendLine, so the writer's WriteLine adds the
          // only line break.
          _sTraceString = sb.ToString().TrimEnd();
        }
        return _sTraceString;
      }

      private static readonly Indenter indenter = new Indenter();
      internal class Indenter
      {
        object Protector = new object();
        List<string> Indents = new List<string>();

        public Indenter()
        {
          Indents.Add("");
        }

        /// <summary>
        /// Entry n holds n spaces and the list grows under the lock on demand: from a fresh list,
        /// Get(3) adds one, two and three spaces and returns three.
        /// </summary>
        public string Get(int Level)
        {
          lock (Protector)
          {
            while (Indents.Count <= Level)
            {
              Indents.Add(Indents.Last() + " ");
            }
          }
          return Indents[Level];
        }
      }

    }
  }
}
