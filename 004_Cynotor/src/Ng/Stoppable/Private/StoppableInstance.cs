using System;
using System.Collections.Generic;

namespace Cynotor.Ng.Stoppable.Private
{
    public abstract class StoppableInstance : StoppableInstanceBase
    {
        private int _Level;
        private int _Id;

        /// <summary>
        /// The stop level is the sum of the two enum values. The object registers itself here,
        /// before any derived constructor body has run.
        /// </summary>
        internal StoppableInstance(StoppableInstanceLevel level, UserStopLevel userLevel = UserStopLevel.First)
        {
            // Assign the level
            _Level = Convert.ToInt32(level) + Convert.ToInt32(userLevel);
            // Ids are unique per process, so (Level, Id) never collides in the registry.
            _Id = StoppableInstances.Instance.GetId;

            // Register and add this to the general list of stop-able instances
            StoppableInstances.Instance.Add(this);
        }

        public override int Level
        {
            get { return _Level; }
        }

        public override int Id
        {
            get { return _Id; }
        }
    }

    public abstract class StoppableInstanceBase
    {
        public abstract int Level { get; }

        public abstract int Id { get; }

        public abstract string InstanceName { get; }

        public abstract void Stop();

        public abstract void Cancel();

        public abstract bool IsStopped { get; }

        public abstract string StopStatus { get; }

        /// <summary>
        /// This method is called by the Stop-framework IF IsStopped is true
        /// it means that object is safe to delete
        /// </summary>
        public void CancelAndDestroy()
        {
            // Removed from the registry before Cancel, so AllDone does not cancel it a second
            // time.
            StoppableInstances.Instance.Remove(this);
            Cancel();
        }
    }
}
