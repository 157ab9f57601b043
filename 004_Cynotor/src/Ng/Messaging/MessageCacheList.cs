/*
 * Process-wide registry of MessageCache instances, held in a static readonly singleton whose
 * private constructor prevents any other instance. Caches add themselves when constructed and
 * remove themselves when finalized, and Trace walks the list to log every registered cache.
 */
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Messaging
{
    internal class MessageCacheList
    {
        //#################################################
        // Singleton handling

        public static readonly MessageCacheList Instance = new MessageCacheList();

        private List<MessageCache> _MessageCaches = new List<MessageCache>();

        private MessageCacheList() { }

        internal void Add(MessageCache mc)
        {
            _MessageCaches.Add(mc);
        }
        internal void Remove(MessageCache mc)
        {
            _MessageCaches.Remove(mc);
        }

        internal void Trace()
        {
            using (var logger = CLogTrace.FwFunctionEntry(Activity.General, null))
            {
                foreach (var i in _MessageCaches)
                {
                    i.Trace();
                }
            }
        }
    }
}
