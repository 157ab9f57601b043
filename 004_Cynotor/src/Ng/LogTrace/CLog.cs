/*
 * Writes log lines to a file on a background thread. Log stamps each text with the time and the
 * calling thread id and puts it in a shared queue. WorkerThread reads the queue, opens the log
 * file in append mode when needed, writes the element and whatever else is queued, and closes the
 * file on idle timeouts, after more than 1000 lines or on write errors. Init or setting Enabled to
 * true starts the worker; Exit signals the queue, waits for the worker and resets the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cynotor.Queues;

namespace Cynotor.Ng.LogTrace
{
  /// <summary>
  /// For Internal use only. Keeps all log queue items during the logging process.
  /// </summary>
  internal class CLog
  {
    /// <summary>
    /// A private empty instance of CLog
    /// </summary>
    private static readonly CLog instance = new CLog();

    /// <summary>
    /// Gates Log and starts true in the constructor, so Init starts the worker unless Enabled was
    /// set false first.
    /// </summary>
    private bool _Enabled;

    /// <summary>
    /// Gets the Instance of the log
    /// </summary>
    public static CLog Instance
    {
      get { return instance; }
    }

    private Queues.CynotorQueue<LogElement> _queue = null;
    private Thread _TheWorkerThread = null;

    private CLog()
    {
      _queue = new Queues.CynotorQueue<LogElement>(20);
      _Enabled = true;
    }

    ~CLog()
    {
      _queue.Close();
      _queue = null;
    }

    /// <summary>
    /// Gets the number of queued log elements
    /// </summary>
    public int QueueSize
    {
      get { return _queue == null ? 0 : _queue.Count; }
    }

    /// <summary>
    /// Indicates whether Logging occurrs or not
    /// </summary>
    public bool Enabled
    {
      get { return _Enabled; }
      set
      {
        _Enabled = value;

        // Only the first enable starts a thread; setting Enabled false stops Log from queueing but
        // leaves the thread running.
        if (_Enabled == true && _TheWorkerThread == null)
        {
          _TheWorkerThread = new System.Threading.Thread(WorkerThread);
          _TheWorkerThread.Priority = System.Threading.ThreadPriority.Lowest;
          _TheWorkerThread.Name = "Framework Log thread";
          _TheWorkerThread.Start();
        }
      }
    }

    /// <summary>
    /// Starts thread feeding the queue
    /// </summary>
    public bool Init()
    {
      if (_Enabled)
      {
        _TheWorkerThread = new System.Threading.Thread(WorkerThread);
        _TheWorkerThread.Priority = System.Threading.ThreadPriority.Lowest;
        _TheWorkerThread.Name = "Framework Log thread";
        _TheWorkerThread.Start();
      }

      return true;
    }

    /// <summary>
    /// Stops thread feeding the queue
    /// </summary>
    public void Exit()
    {
      // Join waits for the worker to return after the end signal, so the queue is reset only once
      // the worker has ended.
      _queue.SignalEnd();

      if (_TheWorkerThread != null)
      {
        _TheWorkerThread.Join();
      }

      _queue.Reset();
    }

    /// <summary>
    /// Inserts given LogElement in the Queue
    /// </summary>
    /// <param name="Text">Indicates the text to be inserted in the queue, which is stamped
    /// with the current time and thread id.</param>
    internal void Log(string Text)
    {
      if (_Enabled)
      {
        // The line is formatted here, on the calling thread, so the time and thread id belong to
        // the caller and not to the writer thread.
        LogElement LogElement = new LogElement(Text);
        _queue.Write(LogElement);
      }
    }

    /// <summary>
    /// performs QueueLoop
    /// </summary>
    private void WorkerThread()
    {
      LogElement oLogElement;
      StreamWriter theStream = null;
      int countLines = 0;

      while (true)
      {
        switch (_queue.Read(out oLogElement, 100))
        {
          case EReadResult.eOk:
            // The file is opened lazily and again after every close; if opening fails the message
            // goes to System.Diagnostics.Trace, the stream stays null and this element is not
            // written.
            if (theStream == null)
            {
              try
              {
                theStream = new StreamWriter(File.Open(cynotor.ng.logtrace.LogFilename, FileMode.Append, FileAccess.Write,
                    FileShare.Read | FileShare.Delete));
              }

              catch (Exception e)
              {
                System.Diagnostics.Trace.WriteLine(e.Message);
              }

              countLines = 0;
            }

            if (theStream != null)
            {
              try
              {
                theStream.WriteLine(oLogElement.LogText);
                countLines++;
              }
              catch (Exception)
              {
                CloseStream(ref theStream);
                // This break leaves the switch, not the loop; the next element reopens the file.
                break;
              }

              // Drains what is already queued without waiting: with Count 5 the loop makes up to 4
              // zero-timeout reads, stopping early when a read is not eOk or a write fails.
              int count = _queue.Count;
              while (--count > 0)
              {
                if (_queue.Read(out oLogElement, 0) == EReadResult.eOk)
                {
                  try
                  {
                    theStream.WriteLine(oLogElement.LogText);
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

              // More than 1000 lines since opening closes the file, so the next element reopens it
              // in append mode and restarts the count.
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
    /// Nulls the caller's variable through ref even when Close throws an IOException, which is
    /// ignored.
    /// </summary>
    private void CloseStream(ref StreamWriter sw)
    {
      if (sw != null)
      {
        try
        {
          sw.Close();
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

    private class LogElement
    {
      private string _sLogString;

      public LogElement(string sLogText)
      {
        // Line layout is the time with milliseconds, the thread id right-aligned in five columns,
        // then the text; thread 12 gives "[   12]".
        _sLogString = String.Format("{0} [{1,5}] {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
          Thread.CurrentThread.ManagedThreadId.ToString(), sLogText);
      }

      public string LogText
      {
        get { return _sLogString; }
      }
    }
  }
}
