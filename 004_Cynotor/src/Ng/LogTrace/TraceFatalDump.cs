/*
 * Keeps the most recent trace elements in memory and appends them to a dump file on request. Write
 * adds to a queue bounded by NrOfTraceLinesToDumpOnFatalException, dropping the oldest;
 * DumpTraceOnBehalfOfSendMailToProgrammer hands the current queue to a list of pending dumps and
 * starts a pool thread that writes them in order to the path from GetDumpPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Environment = System.Environment;

namespace Cynotor.Ng.LogTrace
{
  class TraceDumpElement
  {
    public System.Collections.Generic.Queue<CTrace.TraceQueueElement> Queue;
    public bool IsContinous = false;
  }

  class TraceFatalDump
  {
    public static readonly TraceFatalDump Instance = new TraceFatalDump();

    private System.Collections.Generic.Queue<CTrace.TraceQueueElement> queue = new System.Collections.Generic.Queue<CTrace.TraceQueueElement>();
    private Queue<TraceDumpElement> dumpQueue = new Queue<TraceDumpElement>();
    /// <summary>
    /// Cleared once Write discards an element, which makes the dump start with a gap header; with a
    /// limit of 3, writing 5 elements keeps the last 3 and clears this.
    /// </summary>
    private bool IsContinious = true;
    private bool IsThreadRunning = false;

    public void Write(CTrace.TraceQueueElement element)
    {
      queue.Enqueue(element);
      if (queue.Count > CCynotor.Instance._InitCynotorFrameworkParams.NrOfTraceLinesToDumpOnFatalException)
      {
        IsContinious = false;
        queue.Dequeue();
      }
    }

    public string ReadTraceToDump()
    {
      lock (cynotor.ng.synchronization)
      {
        if (queue.Count == 0)
          return null;
        else
          return queue.Dequeue().ToString();
      }
    }

    public string GetDumpPath()
    {
      // The machine-level vsntracepath variable picks the folder, else the current directory; the
      // file is named ApplicationName[ApplicationInstance]_dmp.trc.
      var logDir = Environment.GetEnvironmentVariable("vsntracepath", EnvironmentVariableTarget.Machine);
      if (logDir != null)
        return Path.Combine(logDir, string.Format("{0}[{1}]_dmp.trc", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
      else
        return string.Format("{0}\\{1}[{2}]_dmp.trc", Directory.GetCurrentDirectory(), cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance);
    }

    public void DumpTraceOnBehalfOfSendMailToProgrammer()
    {
      lock (dumpQueue)
      {
        // Tested and set under the same lock as the dump thread's exit check, so at most one dump
        // thread runs and a queued dump always has one to write it.
        var startThread = !IsThreadRunning;

        TraceDumpElement dumpElem = new TraceDumpElement();
        dumpElem.Queue = queue;
        dumpElem.IsContinous = IsContinious;

        dumpQueue.Enqueue(dumpElem);
        IsContinious = true;
        // The old queue now belongs to the dump element, so later Writes start a fresh queue and a
        // new continuity run.
        queue = new Queue<CTrace.TraceQueueElement>();

        if (startThread)
        {
          cynotor.ng.threadpool.StartThread("TraceDump", ThreadPool.ThreadPool.Priority.Low,
                                        () => DumpTraceThread());
          IsThreadRunning = true;
        }
      }
    }

    private void DumpTraceThread()
    {
      while (true)
      {
        TraceDumpElement dumpElem;
        lock (dumpQueue)
        {
          if (dumpQueue.Count == 0)
          {
            IsThreadRunning = false;
            return;
          }
          dumpElem = dumpQueue.Dequeue();
        }
        DumpQueue(dumpElem);
      }
    }

    private void DumpQueue(TraceDumpElement dumpElem)
    {
      try
      {
        // Each dump is appended after a separator line; any failure, including an unwritable path,
        // is swallowed.
        using (StreamWriter sw = File.AppendText(GetDumpPath()))
        {
          if (!dumpElem.IsContinous)
          {
            sw.WriteLine("-+-+-+-+-+ (trace gap detected) -+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
          }
          else
          {
            sw.WriteLine("-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
          }

          while (dumpElem.Queue.Count > 0)
            sw.WriteLine(dumpElem.Queue.Dequeue().ToString());
        }
      }
      catch
      {
        // do nothing
      }
    }
  }
}
