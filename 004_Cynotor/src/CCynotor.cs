using System;

namespace Cynotor
{
  /// <summary>
  /// Process-wide settings of the framework and the handler of unhandled exceptions.
  /// </summary>
  public sealed class CCynotor
  {
    public static readonly CCynotor Instance = new CCynotor();

    public sealed class InitCynotorFrameworkParams
    {
      /// <summary>
      /// How many of the last trace lines are kept for a dump after a fatal exception.
      /// </summary>
      public int NrOfTraceLinesToDumpOnFatalException = 1000;
    }

    public readonly InitCynotorFrameworkParams _InitCynotorFrameworkParams = new InitCynotorFrameworkParams();

    private ICynotor _UnhandledExceptionInterface;

    private CCynotor()
    {
    }

    /// <summary>
    /// Hands every exception that no code catches to the given interface.
    /// </summary>
    public void SetUnhandledExceptionInterface(ICynotor iCynotor)
    {
      if (_UnhandledExceptionInterface == null)
        AppDomain.CurrentDomain.UnhandledException += (sender, e) => _UnhandledExceptionInterface?.ICynotorUnhandledException(e.ExceptionObject as Exception);
      _UnhandledExceptionInterface = iCynotor;
    }
  }
}
