/*
 * A thread-safe FIFO queue in which Write adds an item and Read either returns one at once or
 * blocks on a manual-reset event until Write or SignalEnd sets it. The inner queue and the
 * shutdown flag are only touched while holding a lock on the inner queue. StartAutoDequeue runs a
 * pool thread that reads with no timeout and raises Dequeued for each item. SignalEnd makes later
 * writes fail and, once the queue is drained, makes reads return eShutdown; Reset clears the flag
 * and the items.
 */
using System.Collections.Generic;
using System.Threading;

using Cynotor.Ng;

namespace Cynotor.Queues
{
    public class CynotorQueue<T>
    {
        private Queue<T> myqueue;
        private bool bShutdown;

        public delegate void DequeuedCallback(T tItem);
        public event DequeuedCallback Dequeued;

        private ManualResetEvent qEvent = new ManualResetEvent(false);

        //-----------------------------------------------------
        public CynotorQueue(int capacity)
        {
            myqueue = new Queue<T>(capacity);
            bShutdown = false;
        }

        //-----------------------------------------------------
        public void StartAutoDequeue()
        {
            lock (myqueue)
            {
                cynotor.ng.threadpool.StartThread(string.Format("Framework CynotorQueue for {0}", typeof(T)), delegate
                {
                    this.readQueue();
                });
            }
        }

        //-----------------------------------------------------
        private void readQueue()
        {
            T tObj = default(T);
            // Read with no timeout, so the loop ends only on the first result other than eOk, such
            // as eShutdown after SignalEnd once the queue is empty.
            while (Read(out tObj) == EReadResult.eOk)
            {
                // Handlers run on the pool thread; with no handler attached, the item is dequeued
                // and dropped.
                if (Dequeued != null)
                {
                    Dequeued(tObj);
                }
            }
        }

        //-----------------------------------------------------
        public EReadResult Read(out T tObject)
        {
            return Read(out tObject, -1);
        }

        //-----------------------------------------------------
        public EReadResult Read(out T tObject, int iWaitTime)
        {
            tObject = default(T);

            lock (myqueue)
            {
                // Pending items are handed out before bShutdown is checked, so a queue that was
                // shut down still drains.
                if (myqueue.Count > 0)
                {
                    tObject = myqueue.Dequeue();
                    return EReadResult.eOk;
                }
                else if (bShutdown)
                    return EReadResult.eShutdown;
                else if (iWaitTime == 0)
                    return EReadResult.eTimeout;

                // The event is reset while still holding the lock, so a Write after this point
                // sets it again and the wait below cannot miss it.
                qEvent.Reset();
            }

            // Waits outside the lock so writers can get in; -1 waits forever, while 500 gives up
            // after half a second with eTimeout.
            if (!qEvent.WaitOne(iWaitTime))
                return EReadResult.eTimeout;

            lock (myqueue)
            {
                // Checks again under the lock, because another reader woken by the same Set may
                // already have taken the item; in that case eTimeout is returned even though the
                // wait was signalled.
                if (myqueue.Count > 0)
                {
                    tObject = myqueue.Dequeue();
                    return EReadResult.eOk;
                }
                else if (bShutdown)
                    return EReadResult.eShutdown;
                else
                    return EReadResult.eTimeout;
            }
           
        }

        //------------------------------------------------------
        public bool Write(T tObject)
        {
            lock (myqueue)
            {
                if (bShutdown)
                    return false;

                myqueue.Enqueue(tObject);
                // Set is manual-reset, so it wakes every waiting reader and they compete for the
                // item.
                qEvent.Set();
            }
            return true;
        }

        //------------------------------------------------------
        public void SignalEnd()
        {
            lock (myqueue)
            {
                bShutdown = true;
                qEvent.Set();
            }
        }

        //-------------------------------------------------------
        public void Reset()
        {
            lock (myqueue)
            {
                bShutdown = false;
                myqueue.Clear();
            }
        }

        //-------------------------------------------------------
        public int Count
        {
            get
            {
                lock (myqueue)
                {
                    return myqueue.Count;
                }
            }
        }


        //-------------------------------------------------------
        public void Clear()
        {
            lock (myqueue)
            {
                myqueue.Clear();
            }
        }

        //-------------------------------------------------------
        public void Close()
        {
            Clear();
            qEvent.Close();
            qEvent.Dispose();
        }
    }
}
