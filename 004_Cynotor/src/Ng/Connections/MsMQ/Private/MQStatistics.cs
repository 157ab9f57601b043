/*
 * Holds statistics for one queue destination as plain settable properties. The constructor sets
 * every field to a known empty state: a null reference, empty strings, not open and zero counters.
 * A freshly created record therefore reads as empty rather than unset.
 */
using System.Collections.Generic;

namespace Cynotor.Ng.Connections.MsMQ.Private
{
    public class MQStatistics
    {
        public MQStatistics()
        {
            SystemReference = null;
            DestinationName = string.Empty;
            LoadBalanceGroup= string.Empty;
            Path = string.Empty;
            Open = false;
            MemQueueInMemory = 0;
            MemQueueMaxInMemory = 0;
            MemQueueProcessed = 0;
            MessagesSend = 0;
        }

        public object SystemReference { get; set; }
        public string DestinationName { get; set;}
        public string LoadBalanceGroup { get; set; }
        public string Path { get; set; }
        public bool Open { get; set; }
        public ulong MemQueueInMemory { get; set; }
        public ulong MemQueueMaxInMemory { get; set; }
        public ulong MemQueueProcessed { get; set; }
        public ulong MessagesSend { get; set; }
    }

    /// <summary>
    /// Adds no members; it only gives List&lt;MQStatistics&gt; a type name of its own.
    /// </summary>
    public class MQStatisticsList : List<MQStatistics>
    {
        public MQStatisticsList()
        {
        }
    }
}
