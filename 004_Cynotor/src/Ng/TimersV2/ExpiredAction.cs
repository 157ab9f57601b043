/*
 * Adapts a delegate to ITimers: Expired passes both references straight to the wrapped action.
 */
using System;

namespace Cynotor.Ng.TimersV2
{
  public class ExpiredAction : ITimers
  {
    private Action<object, object> expiredAction;

    public ExpiredAction(Action<object, object> expiredAction)
    {
      this.expiredAction = expiredAction;
    }

    public void Expired(object systemReference, object clientReference)
    {
      this.expiredAction(systemReference, clientReference);
    }
  }
}
