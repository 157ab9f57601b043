/*
 * A single shared instance offers two SendMailToProgrammer overloads, with and without a
 * concerning-process name; each opens a framework function-entry scope for the Fcr activity and
 * only writes a trace line saying it is not implemented in the WinUI framework.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Guard
{
  /// <summary>
  /// Provides functions for the development team
  /// </summary>
  public class Guard
  {
    private static readonly Guard instance = new Guard();

    public static Guard Instance
    {
      get { return instance; }
    }

    public void SendMailToProgrammer(string Description, params object[] args)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
      {
        cynotor.ng.logtrace.Trace("Not implemented in the WinUI framework");
      }
    }

    public void SendMailToProgrammer(string sConcerningProcess, string Description, params object[] args)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Fcr, null))
      {
        cynotor.ng.logtrace.Trace("Not implemented in the WinUI framework");
      }
    }
  }
}
