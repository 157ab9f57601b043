using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Cynotor.Queues;

namespace Cynotor.Ng.Stoppable.Private
{
    internal class StoppableInstances
    {
        // Data to be used for stopping
        private SortedDictionary<Tuple<int, int>, WeakReference> _Instances = new SortedDictionary<Tuple<int, int>, WeakReference>();
        Queue<List<StoppableInstanceBase>> _Queues = new Queue<List<StoppableInstanceBase>>();
        List<StoppableInstanceBase> _StoppingList = null;

        // Interface and client references
        private IStopping _ItfStop = null;

        private object _ClientRef = null;
        Timer _myTimer = null;
        private int _IdSequence = 0;
        public static readonly StoppableInstances Instance = new StoppableInstances();

        protected StoppableInstances()
        {
            StopComplete = false;
            IsStopping = false;
        }

        /// <summary>
        /// Add an instance of a stopable resource
        /// </summary>
        /// <param name="instance">Instance to be stopped at application-exit</param>
        internal void Add(StoppableInstanceBase instance)
        {
            // SortedDictionary.Add throws on a duplicate key; the unique Id prevents this.
            lock (cynotor.ng.synchronization)
                _Instances.Add(new Tuple<int, int>(instance.Level, instance.Id), new WeakReference(instance));
        }

        internal void Remove(StoppableInstanceBase instance)
        {
            var key = new Tuple<int, int>(instance.Level, instance.Id);

            // SortedDictionary.Remove returns false for a missing key, so removing an object twice
            // is harmless.
            try
            {
                lock (cynotor.ng.synchronization)
                    _Instances.Remove(key);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Perform stop - blocking call
        /// </summary>
        internal void Stop() 
        {
            // Returns once the first timer is scheduled. Completion is reported later through
            // StopComplete and the IStopping callbacks.
            lock (cynotor.ng.synchronization) 
                BeginStop(null, null);
        }

        /// <summary>
        /// Stop Complete
        /// </summary>
        internal bool StopComplete { get; private set; }

        /// <summary>
        /// Is Stopping
        /// </summary>
        internal bool IsStopping { get; private set; }

        /// <summary>
        /// Get new Id, running sequence
        /// </summary>
        internal int GetId { get { return Interlocked.Increment(ref _IdSequence) - 1; } }

        /// <summary>
        /// Start the stop procedure
        /// </summary>
        /// <param name="interfaceStop">Interface to be called with stop information</param>
        /// <param name="clientRef">Client reference</param>
        private void BeginStop(IStopping interfaceStop, object clientRef)
        {
            // Notify everybody that we're in the process of stop
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - STARTING CYNOTOR FRAMEWORK STOP PROCEDURE", DateTime.Now));
            cynotor.ng.logtrace.Log("== STOP PROCEDURE initiated ==");
            IsStopping = true;

            // Persist stop-interface and client reference
            _ItfStop = interfaceStop;
            _ClientRef = clientRef;

            // Create work queue
            _Queues.Clear();

            // Get a list of resources to be stopped 
            int iLevel = -1;
            List<StoppableInstanceBase> tempList = null;

            // Entries arrive sorted by level, so consecutive objects of equal level form one
            // batch. Collected objects are skipped.
            foreach (WeakReference item in _Instances.Values)
            {
                StoppableInstanceBase stopableInstance = item.Target as StoppableInstanceBase;
                if (stopableInstance != null)
                {
                    if (stopableInstance.Level != iLevel)
                    {
                        // Add tempList to be stopped
                        if (tempList != null)
                            _Queues.Enqueue(tempList);

                        iLevel = stopableInstance.Level;

                        tempList = new List<StoppableInstanceBase>() { stopableInstance };
                    }
                    else
                        tempList.Add(stopableInstance);
                }
            }

            // Add tempList to be stopped
            if (tempList != null)
                _Queues.Enqueue(tempList);


            // Timer to call 
            _myTimer = new Timer(TimerExpired, this, 200, Timeout.Infinite);
        }

        /// <summary>
        /// Each tick either starts the next level's batch or polls the current one. A new level
        /// starts only after every object of the previous level reports IsStopped.
        /// </summary>
        public void TimerExpired(object state)
        {
            lock (cynotor.ng.synchronization)
            {
                // Are we done with the current 
                if (_StoppingList == null)
                {
                    // Are we done with the work queue
                    if (_Queues.Count == 0)
                    {
                        AllDone(); // Yep, we're done with everything
                        return;    // Stop timer
                    }

                    // Get next list
                    _StoppingList = _Queues.Dequeue();

                    // Tell all resources to stop 
                    foreach (StoppableInstanceBase instance in _StoppingList)
                    {
                        cynotor.ng.logtrace.Log("{0} - is stopping...", instance.InstanceName);
                        instance.Stop();
                        if (_ItfStop != null)
                            _ItfStop.IStopping_StopBegin(this, _ClientRef, instance.InstanceName, instance.Id);
                    }
                }

                // Poll the resources, whether they're cancelled yet
                List<StoppableInstanceBase> compareList = new List<StoppableInstanceBase>(_StoppingList);
                foreach (StoppableInstanceBase instance in compareList)
                {
                    if (instance.IsStopped)
                    {
                        cynotor.ng.logtrace.Log("{0} - stopped and cancelled", instance.InstanceName);
                        instance.CancelAndDestroy();
                        if (_ItfStop != null)
                            _ItfStop.IStopping_StopComplete(this, _ClientRef, instance.InstanceName, instance.Id);

                        _StoppingList.Remove(instance);
                    }

                    if (_ItfStop != null)
                        _ItfStop.IStopping_StopChecked(this, _ClientRef, instance.InstanceName, instance.StopStatus, instance.Id);
                }

                // Clear out stopping list of all done
                if (_StoppingList.Count == 0)
                    _StoppingList = null;

                // Restart the timer ... if we're not all done (all done is handled elsewhere)
                _myTimer = new Timer(TimerExpired, this, 200, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Cancels whatever is still registered: objects never stopped, or registered after the
        /// batches were built.
        /// </summary>
        private void AllDone()
        {
            // WE USE A THREAD FOR THIS, because we don't want to stop until after the StopComplete  has been sent.
            // application should use that to stop using CResource derived instances a.k.a. CStoppables
            foreach (WeakReference item in _Instances.Values)
            {
                StoppableInstanceBase instance = item.Target as StoppableInstanceBase;
                if (instance != null)
                {
                    cynotor.ng.logtrace.Log("{0} - cancelled", instance.InstanceName);
                    instance.Cancel();
                }
            }

            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - CYNOTOR FRAMEWORK STOP PROCEDURE COMPLETED", DateTime.Now));
            cynotor.ng.logtrace.Log("== STOP PROCEDURE completed ==");

            if (_ItfStop != null)
                _ItfStop.IStopping_StopBegin(this, _ClientRef, "CynotorFramework", 0);

            // Framework exit runs on its own thread, outside the lock held by this timer callback.
            // StopComplete becomes true only after ExitCynotorFramework returns.
            var thread = new Thread(StopThread);
            thread.Start();
        }

        private void StopThread()
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - EXITING FRAMEWORK", DateTime.Now));
            cynotor.ng.Exit();
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - EXIT COMPLETED", DateTime.Now));
        
            lock (cynotor.ng.synchronization)
            {
                if (_ItfStop != null)
                {
                    _ItfStop.IStopping_StopComplete(this, _ClientRef, "CynotorFramework", 0);
                    _ItfStop.IStopping_Done(this, _ClientRef);
                }
                StopComplete = true;
            }

            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - CYNOTOR FRAMEWORK EXITED", DateTime.Now));
        }
    }
}
