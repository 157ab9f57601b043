/*
 * Brings a window already showing a file back into view, or opens the file with its associated
 * program.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Cynotor.Ng.LogTrace
{
  internal class LogFileViewer
  {
    private const int SW_MINIMIZE = 6;
    private const int SW_RESTORE = 9;

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    internal static void Show(string filename)
    {
      if (filename == null) return;

      try
      {
        bool procExists = false;
        Process[] runningProcs = Process.GetProcesses();
        foreach (Process proc in runningProcs)
        {
          // A window whose title contains the file name counts as showing it; minimizing then
          // restoring forces it into view.
          if (proc.MainWindowTitle.Contains(filename))
          {
            procExists = true;
            var handle = proc.MainWindowHandle;
            ShowWindow(handle, SW_MINIMIZE);
            ShowWindow(handle, SW_RESTORE);
            break;
          }
        }
        // Any exception while searching or starting is swallowed.
        if (procExists == false)
          Process.Start(new ProcessStartInfo(filename.ToString()) { UseShellExecute = true });
      }
      catch { }
    }
  }
}
