/*
 * Decides whether user application activities are traced, from a global switch and a list of
 * individually disabled activity ids held by one shared instance.
 */
using System.Diagnostics;

namespace Cynotor.Ng.LogTrace.Private
{
  internal class UserApplicationActivity
  {
    private static UserApplicationActivity _instance = new UserApplicationActivity();
    private bool _bEnabled;

    /// <summary>
    /// Holds disabled ids only; SetTraceStatus adds an id once and removes it on re-enable, so the
    /// list never holds duplicates.
    /// </summary>
    private System.Collections.Generic.List<uint> _listDisabled;

    public static UserApplicationActivity Instance
    {
      get { return _instance; }
    }

    private UserApplicationActivity()
    {
      _bEnabled = true;
      _listDisabled = new System.Collections.Generic.List<uint>();
    }

    public void SetTraceStatus(bool bTraceOn)
    {
      _bEnabled = bTraceOn;
    }

    public void SetTraceStatus(uint Activity, bool bTraceOn)
    {
      bool bExistsInList = _listDisabled.Exists(
        delegate(uint uiVal) { return uiVal == Activity; });

      if (bTraceOn == false)
      {
        if (bExistsInList == false)
          _listDisabled.Add(Activity);
      }
      else
      {
        if (bExistsInList == true)
          _listDisabled.Remove(Activity);
      }
    }

    /// <summary>
    /// The global switch wins; when it is on, activity 0 is traced even if listed as disabled, and
    /// any other id is traced unless listed.
    /// </summary>
    public bool TraceEnabled(uint Activity)
    {
      /* If trace info is disabled just return false to avoid any
       * parameter oriented function calls */
      if (_bEnabled == false)
        return false;

      /* The first activity is always monitored
       * to allow for user information traces */
      if (Activity == 0)
        return true;

      bool bExistsInList = _listDisabled.Exists(
        delegate(uint uiVal) { return uiVal == Activity; });

      if (bExistsInList == true)
        return false;

      return true;
    }
  }
}
