/*
 * Pools reusable message objects so they can be claimed and released instead of being created
 * again. A MessageCache keeps one inner list per concrete message type, and each list holds every
 * container it has created plus a stack of the free ones. Claiming pops a free container or
 * creates a new T, while releasing marks the container free, pushes it back and clears the
 * message. Each cache registers itself with the MessageCacheList singleton when constructed and
 * removes itself in its finalizer. State changes run under the shared cynotor.ng.synchronization
 * lock, whose reentrant monitor lets the nested locks of outer and inner methods pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Messaging
{
    public class MessageCache
    {
        #region Class variables
        /// <summary>
        /// One entry per message type, found by exact Type. Entries are created on the first Claim
        /// or Release for that type and are never removed; Clear only empties them.
        /// </summary>
        private List<CachedMessageContainerList> _CachedMessageContainerLists =
            new List<CachedMessageContainerList>();
        #endregion

        #region Class definitions
        /// <summary>
        /// Pairs a pooled message with its bookkeeping. Claimed defaults to true because a
        /// container is only created when it is handed out at once.
        /// </summary>
        private class CachedMessageContainer
        {
            public bool Claimed = true;
            public DateTime LastClaimTime;
            public int Id;
            public CMessage cachedobject = null;
            public void Trace()
            {
                using (var logger = CLogTrace.FwFunctionEntry(Activity.General, this))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.General, "Id                 ", Id);
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.General, "Claimed            ", Claimed);
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.General, "LastClaimTime      ", LastClaimTime);
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.General, "Hashcode of message", cachedobject.GetHashCode());
                }
            }
        }

        /// <summary>
        /// Pool for one message type: AllObjects owns every container, and FreeObjectStack holds
        /// the released ones, so the most recently released message is handed out first.
        /// </summary>
        private class CachedMessageContainerList
        {
            private Stack<CachedMessageContainer> FreeObjectStack = new Stack<CachedMessageContainer>();
            private List<CachedMessageContainer> AllObjects = new List<CachedMessageContainer>();

            public void Trace()
            {
                using (var logger = CLogTrace.FwFunctionEntry(Activity.General, this))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.General, "Total number of items   = {0}", AllObjects.Count);
                    cynotor.ng.logtrace.FwTrace(Activity.General, "Number of claimed items = {0}", AllObjects.Count(x => x.Claimed == true));
                    cynotor.ng.logtrace.FwTrace(Activity.General, "Number of free    items = {0}", AllObjects.Count(x => x.Claimed == false));
                    foreach (var i in AllObjects)
                    {
                        i.Trace();
                    }
                }
            }

            public Type MessageType { get; set; }

            /// <summary>
            /// With no free container, a new T is created and recorded but not pushed on the stack;
            /// it enters the stack only on its first Release.
            /// </summary>
            public T Claim<T>() where T : CMessage, new()
            {
                lock (cynotor.ng.synchronization)
                {
                    if (FreeObjectStack.Count == 0)
                    {
                        // Id is the list count before the add, so ids run 0, 1, 2 within one type,
                        // and restart at 0 after Clear.
                        CachedMessageContainer pCachedMessageContainer = new CachedMessageContainer()
                        {
                            cachedobject = new T(),
                            LastClaimTime = DateTime.Now,
                        };
                        ((CachedMessageContainer)pCachedMessageContainer).Id = AllObjects.Count;
                        AllObjects.Add(pCachedMessageContainer);
                        return ((T)((CachedMessageContainer)pCachedMessageContainer).cachedobject);
                    }
                    else
                    {
                        CachedMessageContainer pCachedMessageContainer = FreeObjectStack.Pop();
                        pCachedMessageContainer.Claimed = true;
                        pCachedMessageContainer.LastClaimTime = DateTime.Now;
                        //The claimed object will be cleared when released rather than when claimed since
                        //LogTrace would not catch send/recieve information for a claimed message when using CynotorTcpMessage disk cache.

                        return ((T)((CachedMessageContainer)pCachedMessageContainer).cachedobject);
                    }
                }
            }


            /// <summary>
            /// Finds the container by reference with Single, which throws InvalidOperationException
            /// when this list holds no container for the message. The message is cleared inside the
            /// lock, so the next Claim gets it already cleared.
            /// </summary>
            public void Release(CMessage message)
            {
                lock (cynotor.ng.synchronization)
                {
                    CachedMessageContainer pCachedMessageContainer = AllObjects.Single(x => x.cachedobject == message);
                    pCachedMessageContainer.Claimed = false;
                    FreeObjectStack.Push(pCachedMessageContainer);
                    pCachedMessageContainer.cachedobject.Clear();
                }
            }

            /// <summary>
            /// Forgets all containers of this type. A message still claimed when this runs is no
            /// longer found by a later Release, whose Single call then throws.
            /// </summary>
            internal void Clear()
            {
                lock (cynotor.ng.synchronization)
                {
                    FreeObjectStack.Clear();
                    AllObjects.Clear();
                }
            }
        }
        #endregion

        /// <summary>
        /// Logs every cache registered in MessageCacheList, not just one instance.
        /// </summary>
        public static void TraceAll()
        {
            using (var logger = CLogTrace.FwFunctionEntry(Activity.General, null))
            {
                MessageCacheList.Instance.Trace();
            }
        }

        public void Trace()
        {
            using (var logger = CLogTrace.FwFunctionEntry(Activity.General, this))
            {
                foreach (var i in _CachedMessageContainerLists)
                {
                    i.Trace();
                }
            }
        }

        #region Constructors
        public MessageCache()
        {
            MessageCacheList.Instance.Add(this);
        }

        ~MessageCache()
        {
            Clear();
            MessageCacheList.Instance.Remove(this);
        }
        #endregion

        /// <summary>
        /// The list is keyed by typeof(T), and new T() creates exactly that type, so a claimed
        /// message's GetType() matches the key that Release(CMessage) uses later.
        /// </summary>
        public T Claim<T>() where T : CMessage, new()
        {
            lock (cynotor.ng.synchronization)
            {
                return (GetCachedMessageContainerList(typeof(T)).Claim<T>());
            }
        }

        /// <summary>
        /// Must be called with the same T the message was claimed with, since the list is picked by
        /// typeof(T). It also nulls the caller's variable, so that variable no longer points at the
        /// pooled object.
        /// </summary>
        public void Release<T>(ref T message) where T : CMessage, new()
        {
            lock (cynotor.ng.synchronization)
            {
                GetCachedMessageContainerList(typeof(T)).Release(message);
                message = null;
            }
        }

        /// <summary>
        /// Picks the list by the message's runtime type; message must not be null.
        /// </summary>
        public void Release(CMessage message)
        {
            lock (cynotor.ng.synchronization)
            {
                GetCachedMessageContainerList(message.GetType()).Release(message);
            }
        }

        public void Clear()
        {
            lock (cynotor.ng.synchronization)
            {
                foreach (var i in _CachedMessageContainerLists)
                {
                    i.Clear();
                }
            }
        }

        /// <summary>
        /// Get-or-create: SingleOrDefault finds the list whose MessageType equals the exact type;
        /// otherwise a new, empty list is added and returned.
        /// </summary>
        private CachedMessageContainerList GetCachedMessageContainerList(Type messageType)
        {
            lock (cynotor.ng.synchronization)
            {
                CachedMessageContainerList pCachedMessageContainerList
                    = _CachedMessageContainerLists.SingleOrDefault(x => x.MessageType == messageType);

                if (pCachedMessageContainerList == null)
                {
                    pCachedMessageContainerList = new CachedMessageContainerList()
                    {
                        MessageType = messageType,
                    };
                    _CachedMessageContainerLists.Add(pCachedMessageContainerList);
                }
                return (pCachedMessageContainerList);
            }
        }

        #region Statistics
        public class Statistics
        {
            public int Id { get; internal set; }
            public bool Claimed { get; internal set; }
            public DateTime LastClaimed { get; internal set; }
        }

        public List<Statistics> GetStatistics()
        {
            List<Statistics> pStatistics = new List<Statistics>();
            lock (cynotor.ng.synchronization)
            {
            }
            return (pStatistics);
        }
        #endregion
    }
}
