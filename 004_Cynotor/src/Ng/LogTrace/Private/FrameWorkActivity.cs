
/*
 * Shared single instance exposing SetTraceStatus overloads, one for all framework activities and
 * one for a single EFrameworkActivity.
 */
namespace Cynotor.Ng.LogTrace.Private
{
  internal class FrameWorkActivity
  {
    static FrameWorkActivity _instance = new FrameWorkActivity();

    public static FrameWorkActivity Instance
    {
      get { return _instance; }
    }

    public void SetTraceStatus(bool bTraceOn)
    {
    }

    public void SetTraceStatus(EFrameworkActivity eFrameworkActivity, bool bTraceOn)
    {
    }
  }
}
