/*
 * A double-ended queue that can be read by polling or by callback. Producers call AddTail or
 * AddHead. Readers poll with ReadHead or ReadTail, or they register one-shot requests with
 * StartRead. Each change sets a ManualResetEvent, which wakes a thread started in the constructor;
 * that thread pairs pending requests with head elements and calls Data, so each request is served
 * at most once. After Stop, once no elements are left, the thread calls Stopped on the uncancelled
 * requests still queued, closes the event and ends.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

namespace Cynotor.Ng.MemQueue.Private
{
    class MemQueue<T>
    {
        /// <summary>
        /// Pending StartRead requests in arrival order; they are enqueued and dequeued under the
        /// _qElements lock.
        /// </summary>
        private Queue<ElementRequest<T>> _qRequest = new Queue<ElementRequest<T>>();
        /// <summary>
        /// A LinkedList so that both ends can be added and removed. This instance is also the lock
        /// guarding both lists.
        /// </summary>
        private LinkedList<T> _qElements = new LinkedList<T>();

        /// <summary>
        /// Manual reset: it stays signalled until the delivery thread resets it, so a Set made
        /// while that thread is busy is not lost.
        /// </summary>
        private ManualResetEvent _event = new ManualResetEvent(false);

        private bool _bIsStopped = false;
        /// <summary>
        /// Set when the delivery thread closes the event, so that the read methods stop calling Set
        /// on it.
        /// </summary>
        private bool _bReadEnded = false;
        private object _itfClientRef = null;

        public MemQueue()
        {
            // The thread's loop returns only after Stop, once the element list is empty.
            new Thread(() => { ReadThread(); }).Start();
        }

        /// <summary>
        /// The flag is set before signalling so that the woken thread sees it. From then on,
        /// AddTail and AddHead throw.
        /// </summary>
        public void Stop(object ClientReference)
        {
            _itfClientRef = ClientReference;
            _bIsStopped = true;
            _event.Set();
        }

        public void AddTail(T element)
        {
            if (_bIsStopped)
                throw new Exception("Written to queue after is was stopped??");

            lock (_qElements)
                _qElements.AddLast(element);
            // Wakes the delivery thread so that the element can go to a waiting request, if there
            // is one.
            _event.Set();
        }

        public void AddHead(T element)
        {
            if (_bIsStopped)
                throw new Exception("Written to queue after is was stopped??");

            lock (_qElements)
                _qElements.AddFirst(element);
            _event.Set();
        }

        public int Count
        {
            get
            {
                return _qElements.Count;
            }
        }
        /// <summary>
        /// Polling read of the oldest element that never blocks. Empty and running gives
        /// NoElements. Empty and stopped gives Stopped and re-signals the delivery thread so that
        /// it can finish, unless it already has.
        /// </summary>
        public EReadResult ReadHead(out T element)
        {
            lock (_qElements)
            {
                if (_qElements.Count == 0)
                {
                    element = default(T);

                    if (!_bIsStopped)
                    {
                        return EReadResult.NoElements;
                    }
                    else
                    {
                        if(!_bReadEnded)
                            _event.Set();

                        return EReadResult.Stopped;
                    }
                }
                else
                {
                    element = _qElements.First();
                    _qElements.RemoveFirst();
                    return EReadResult.ElementRead;
                }
            }
        }

        /// <summary>
        /// Same as ReadHead but takes from the tail, so Write followed by ReadTail returns the
        /// newest element.
        /// </summary>
        public EReadResult ReadTail(out T element)
        {
            lock (_qElements)
            {
                if (_qElements.Count == 0)
                {
                    element = default(T);

                    if (!_bIsStopped)
                    {
                        return EReadResult.NoElements;
                    }
                    else
                    {
                        if (!_bReadEnded)
                            _event.Set();

                        return EReadResult.Stopped;
                    }
                }
                else
                {
                    element = _qElements.Last();
                    _qElements.RemoveLast();
                    return EReadResult.ElementRead;
                }
            }
        }

        /// <summary>
        /// Registers a one-shot request. The returned handle is the request object itself, which is
        /// what CancelRead expects.
        /// </summary>
        public void StartRead(IMemQueueReader<T> Itf, object ClientReference, out object SystemReference)
        {
            ElementRequest<T> cRequest = new ElementRequest<T>(Itf, ClientReference);
            SystemReference = cRequest;
            lock (_qElements)
                _qRequest.Enqueue(cRequest);
            // Wakes the delivery thread, so elements already queued reach the new request.
            _event.Set();
        }

        /// <summary>
        /// Only marks the request; it stays queued until the delivery thread dequeues it and skips
        /// it. A request that has already had its callback is unaffected. A handle of another type
        /// makes the cast throw.
        /// </summary>
        public void CancelRead(object SystemReference)
        {
            ElementRequest<T> cRequest = (ElementRequest<T>)SystemReference;
            cRequest.Cancelled = true;
        }

        private void ReadThread()
        {
            while (true)
            {
                // Woken by AddTail, AddHead, StartRead, Stop, or a read on a stopped empty queue.
                _event.WaitOne();

                // Only the delivery thread takes this lock. The lists are changed under a lock of
                // _qElements, which is not held during the callbacks.
                lock (this)
                {
                    // Reset before draining, so that anything arriving during delivery sets the
                    // event again and the next WaitOne returns at once.
                    _event.Reset();
                    DeliverWhatIsPossible();

                    if (_bIsStopped)
                    {
                        // If elements remain but no requests, the thread keeps waiting. A later
                        // poll that empties the list re-signals it, and it then ends here.
                        if (_qElements.Count == 0)
                        {
                            // After this the event is closed. The _bReadEnded check in ReadHead
                            // and ReadTail, under the same lock, avoids calling Set on it.
                            lock (_qElements)
                            {
                                _bReadEnded = true;
                                _event.Close();
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs the oldest uncancelled request with the head element, one pair per pass, until
        /// either list runs dry. Example: with three elements and two requests, the first of them
        /// cancelled, the cancelled request is discarded, the second gets the first element, and
        /// the method returns with two elements left.
        /// </summary>
        private void DeliverWhatIsPossible()
        {
            while (true)
            {
                if (_qElements.Count == 0)
                {
                    if (_bIsStopped)
                    {
                        // Stopped and empty: every remaining request is dequeued, and the
                        // uncancelled ones get Stopped.
                        while (_qRequest.Count > 0)
                        {
                            ElementRequest<T> cRequest;
                            lock (_qElements)
                                cRequest = _qRequest.Dequeue();

                            if (!cRequest.Cancelled)
                            {
                                cRequest.Itf.Stopped(this, cRequest.ClientReference);
                                cRequest.ClientReference = null;
                                cRequest.Itf = null;
                            }
                        }
                    }

                    return;
                }
                if (_qRequest.Count > 0)
                {
                    ElementRequest<T> cRequest;

                    bool bSent = false;

                    // Skips cancelled requests. If all are cancelled, bSent stays false, and the
                    // next pass finds no requests and returns.
                    do
                    {
                        lock (_qElements)
                            cRequest = _qRequest.Dequeue();
                        bSent = !cRequest.Cancelled;

                    } while ((!bSent) && (_qRequest.Count > 0));

                    if (bSent)
                    {
                        // Callback delivery takes from the head, as Read does.
                        T element;
                        lock (_qElements)
                        {
                            element = _qElements.First();
                            _qElements.RemoveFirst();
                        }

                        // Runs outside the _qElements lock, so the callback can call AddTail or
                        // StartRead on this queue without waiting on that lock.
                        cRequest.Itf.Data(this, cRequest.ClientReference, element);
                        cRequest.ClientReference = null;
                        cRequest.Itf = null;
                    }
                }
                else
                {
                    return;
                }
            }
        }
    }
}
