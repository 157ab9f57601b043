/*
 * Routes System.Diagnostics trace output into CTrace under one fixed framework activity; Write is
 * ignored and WriteLine passes no arguments, so messages are written literally.
 */
using System.Diagnostics;

namespace Cynotor.Ng.LogTrace
{
  class FrameworkTraceListener : TraceListener
  {
    private uint _activity;

    public FrameworkTraceListener(EFrameworkActivity eActivity)
    {
      _activity = System.Convert.ToUInt32(eActivity);
    }

    public override void Write(string message)
    {
    }

    public override void WriteLine(string message)
    {
      // Each Push adds two to the shared indent, so IndentLevel 2 indents this line four more
      // spaces until the matching Pops.
      if (NeedIndent)
      {
        for (int i = 0; i < IndentLevel; i++)
        {
          cynotor.ng.logtrace.indent.Push();
        }
      }

      CTrace.Instance.Trace(ApplicationPart.Framework, (int)_activity, message, null);

      if (NeedIndent)
      {
        for (int i = 0; i < IndentLevel; i++)
        {
          cynotor.ng.logtrace.indent.Pop();
        }
      }
    }
  }
}
