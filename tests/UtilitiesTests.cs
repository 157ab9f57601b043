/*
 * Unit tests for standalone helpers: phone number normalisation, codec lookup tables, an interval
 * tree, a priority queue, an in-memory queue read both synchronously and by callback, a command
 * line parser and MD5 hashing. Each Fact builds its own objects and checks their results directly.
 * Only the MemQueue test uses a second thread. The command line test injects its arguments by
 * reflection before running the private parse step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cynotor.Ng;
using Cynotor.Ng.Codecs;
using Cynotor.Ng.Encryption;
using Cynotor.Ng.MemQueue;
using Cynotor.Ng.Misc;
using Xunit;

namespace Cynotor.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void NumberPlanNormalisesAndRejects()
        {
            string national = "030 1234567";
            // A German national number loses its leading 0 and its spaces and gains the country
            // code 49, so "030 1234567" becomes "49301234567".
            Assert.True(NumberPlan.ApplyNumberPlan(ref national, NumberPlan.ECountry.cGermany, false));
            Assert.Equal("49301234567", national);

            string international = "+49 30 1234567";
            // A number already in international form keeps its own country code whatever country
            // is passed, and the plus sign and spaces are dropped.
            Assert.True(NumberPlan.ApplyNumberPlan(ref international, NumberPlan.ECountry.cNetherlands, false));
            Assert.Equal("49301234567", international);

            // A plus sign that is not leading makes the number invalid.
            Assert.False(NumberPlan.IsValidPhoneNumber("49+30", NumberPlan.ECountry.cGermany, false));

            string withPrefix = "490301234567";
            // A 0 left between the country code and the area code is removed, so 49 0 30...
            // becomes 49 30....
            NumberPlan.CleanNationalDialingPrefix(ref withPrefix, NumberPlan.ECountry.cGermany);
            Assert.Equal("49301234567", withPrefix);
        }

        [Fact]
        public void CodecTables()
        {
            Assert.Equal(8, Codecs.GetRtpPayloadType(ECodec.G711A));
            // At 8 kHz with one byte per sample, 20 ms is 160 bytes; G.722 at 64 kbit/s also comes
            // to 8000 bytes a second, or 160 bytes per 20 ms.
            Assert.Equal(160u, Codecs.GetCodecPayloadSize20msFrame(ECodec.G711U));
            Assert.Equal(160u, Codecs.GetCodecPayloadSize20msFrame(ECodec.G722));
        }

        [Fact]
        public void IntervalTreeIntersect()
        {
            var tree = new IntervalTree<string>(new[]
            {
                new Range<string>(0, 10, "a"), new Range<string>(5, 20, "b"), new Range<string>(30, 40, "c")
            });
            // Point 7 lies inside both 0–10 and 5–20; the order of the results is not part of the
            // check, so the values are sorted before comparing.
            Assert.Equal(new[] { "a", "b" }, tree.Intersect(7).Select(r => r.Value).OrderBy(v => v));
            Assert.Equal(new[] { "c" }, tree.Intersect(35).Select(r => r.Value));
            // Point 25 falls in the gap between 20 and 30, so no range matches.
            Assert.Empty(tree.Intersect(25));
        }

        [Fact]
        public void PriorityQueueOrder()
        {
            var queue = new PriorityQueue<string>();
            queue.Enqueue(1, "low1");
            queue.Enqueue(5, "high");
            queue.Enqueue(1, "low2");
            // A higher priority number dequeues first, and equal priorities keep insertion order,
            // so low1 comes before low2.
            Assert.Equal(new[] { "high", "low1", "low2" }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
        }

        /// <summary>
        /// Records each delivered element and releases the semaphore once per callback, whether
        /// data or stop, so the test can wait for exactly one delivery.
        /// </summary>
        class Collector : IMemQueueReader<int>
        {
            public readonly List<int> Received = new List<int>();
            public readonly SemaphoreSlim Got = new SemaphoreSlim(0);
            public void Data(object SystemReference, object ClientReference, int Element) { Received.Add(Element); Got.Release(); }
            public void Stopped(object SystemReference, object ClientReference) { Got.Release(); }
        }

        [Fact]
        public void MemQueueReadsAndDeliversInWriteOrder()
        {
            var memqueue = new MemQueue();
            memqueue.Create<int>(out object queue);
            memqueue.writer.Write(queue, 1);
            memqueue.writer.Write(queue, 2);
            // Read takes one element synchronously, which leaves 2 in the queue for the callback
            // reads.
            Assert.Equal(EReadResult.ElementRead, memqueue.reader.Read(queue, out int first));
            Assert.Equal(1, first);
            memqueue.writer.Write(queue, 3);

            var reader = new Collector();
            // One StartRead is issued per expected element, and its callback is awaited before the
            // next StartRead.
            memqueue.reader.StartRead(queue, reader, null, out _);
            Assert.True(reader.Got.Wait(5000));
            memqueue.reader.StartRead(queue, reader, null, out _);
            Assert.True(reader.Got.Wait(5000));
            Assert.Equal(new[] { 2, 3 }, reader.Received);

            // A writer on another thread while the queue's thread delivers: nothing lost.
            reader = new Collector();
            // The writer runs freely, so it may be ahead of or behind the reader's StartRead calls
            // at any moment.
            var writer = new Thread(() => { for (int i = 0; i < 20000; i++) memqueue.writer.Write(queue, i); });
            writer.Start();
            for (int i = 0; i < 20000; i++)
            {
                memqueue.reader.StartRead(queue, reader, null, out _);
                Assert.True(reader.Got.Wait(5000));
            }
            writer.Join();
            // Every value arrives in write order, with no gaps or duplicates.
            Assert.Equal(Enumerable.Range(0, 20000), reader.Received);

            memqueue.Stop<int>(queue);
            // After Stop, a synchronous Read reports Stopped instead of returning an element.
            Assert.Equal(EReadResult.Stopped, memqueue.reader.Read(queue, out int _));
        }

        static ParseCommandLine Parse(params string[] args)
        {
            // The class reads Environment.GetCommandLineArgs(); the test host's own arguments are
            // replaced by the ones under test.
            var parser = new ParseCommandLine();
            // Both members are private; _args has to be set before Parse is invoked, because Parse
            // reads that field.
            typeof(ParseCommandLine).GetField("_args", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(parser, args);
            typeof(ParseCommandLine).GetMethod("Parse", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(parser, null);
            return parser;
        }

        [Fact]
        public void CommandLineOptions()
        {
            // Option names match regardless of case, both - and / prefixes are accepted, and a
            // value follows a colon.
            ParseCommandLine parser = Parse("program", "-Port:5060", "/path:/tmp/x", "-verbose");
            Assert.Equal(5060, parser.GetParam("port", 0));
            Assert.Equal("/tmp/x", parser.GetParam("PATH"));
            Assert.True(parser.HasArgument("verbose"));
            // A missing option returns the supplied default, typed like that default.
            Assert.Equal("none", parser.GetParam("missing", "none"));
            Assert.Equal(7, parser.GetParam("missing", 7));
            // A value given as a separate ":x.log" argument attaches to the option before it.
            Assert.Equal("x.log", Parse("program", "-log", ":x.log").GetParam("log"));
        }

        [Fact]
        public void Md5KnownVectors()
        {
            // The expected hex digests are those of the empty string and of "abc"; the last check
            // shows that string and byte input hash alike.
            var md5 = Encryption.Instance.md5;
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", md5.Get("").Hash);
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", md5.ComputeHash("abc"));
            Assert.Equal(md5.Get("abc").HashBytes, md5.Get(System.Text.Encoding.ASCII.GetBytes("abc")).HashBytes);
        }
    }
}
