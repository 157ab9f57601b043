using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Cynotor.Tests.StopLast", "Cynotor.Tests")]

namespace Cynotor.Tests
{
    /// <summary>
    /// Starts the framework once for the test run, as a host does before its first library call.
    /// </summary>
    static class Framework
    {
        public const string Name = "CynotorTests";
        static bool _started;

        public static void EnsureStarted()
        {
            lock (typeof(Framework))
            {
                if (_started)
                    return;
                // Trace and log files go to a fresh folder of this run; only application traces
                // are written, the framework's own would fill it.
                string data = Path.Combine(Path.GetTempPath(), "cynotor-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(data);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
                _started = cynotor.ng.Init(Name, "1", 1, 2, 3);
                Cynotor.Ng.LogTrace.Trace.Enable(Cynotor.Ng.LogTrace.ApplicationPart.Framework, false);
            }
        }

        /// <summary>
        /// Waits until the condition holds, at most the given time.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public static string ReadShared(string path)
        {
            if (!File.Exists(path)) return "";
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// The framework runs once per process: the collection that stops it runs last.
    /// </summary>
    public class StopLast : ITestCollectionOrderer
    {
        public const string Collection = "Stop";

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == Collection);
        }
    }
}
