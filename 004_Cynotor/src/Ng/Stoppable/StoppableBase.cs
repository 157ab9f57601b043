/*
 * Lets application classes register for ordered shutdown at LevelUser plus the given userLevel.
 */
using Cynotor.Ng.Stoppable.Private;

namespace Cynotor.Ng.Stoppable
{
    public abstract class StoppableBase : StoppableInstance
    {
        public StoppableBase(UserStopLevel userLevel) : base(StoppableInstanceLevel.LevelUser, userLevel) { }
    }
}
