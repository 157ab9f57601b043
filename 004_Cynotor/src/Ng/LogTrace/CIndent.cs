namespace Cynotor.Ng.LogTrace.Private
{
  /// <summary>
  /// Provides a spacer to be used for logging blocks of trace lines when CLogTrace.FwFunctionEntry(...) is used.
  /// </summary>
  public class CIndent
  {
    private static readonly CIndent instance = new CIndent();

    internal static CIndent Instance
    {
      get { return instance; }
    }

    private int _Level = 0;
    internal int Level
    {
      get
      {
        return _Level;
      }
      set
      {
        _Level = value;
        // Setting the level to zero directly counts as a pop to zero, so the next trace can emit
        // an end-of-block line.
        if (_Level == 0) PoppedToZero = true;
      }
    }

    internal bool PoppedToZero { get; set; }

    public void Push()
    {
      _Level = _Level + 2;
      // Any new nesting cancels a pending end-of-block marker.
      PoppedToZero = false;
    }

    public void Pop()
    {
      // Pop at level zero does nothing, so unbalanced pops never drive the level negative.
      if (_Level > 0)
      {
        _Level = _Level - 2;
        if (_Level == 0) PoppedToZero = true;
      }
    }
  }
}
