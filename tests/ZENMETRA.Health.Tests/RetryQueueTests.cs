using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using ZENMETRA.Health.Resource;
using ZENMETRA.Health.Types.Process;
using ZENMETRA.Monitoring.Types.Settings;

namespace ZENMETRA.Health.Tests
{
    /// <summary>
    /// What the library does while the agent is away, through NHealthMonitor.Instance().
    /// </summary>
    public sealed class RetryQueueTests : IDisposable
    {
        private static readonly int ThisProcess = Process.GetCurrentProcess().Id;
        private static readonly float[] Rising = Enumerable.Range(1, 1000).Select(i => (float)i).ToArray();

        private readonly string logFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zenmetra-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly NHealthMonitor monitor = NHealthMonitor.Instance();

        public void Dispose()
        {
            monitor.Stop();
            Directory.Delete(logFolder, true);
        }

        private TestHealthProvider RisingProvider(bool durable = false) =>
            new TestHealthProvider(new HealthDetailSettings { PullIntervalSecs = 1, AvgValueCollectionSize = 1, Durable = durable, HealthLogPath = logFolder },
                new TestInfoProvider(ThisProcess, ("A", Rising)));

        /// <summary>
        /// Reads until a data message whose counter A is below the given value comes, and returns it.
        /// </summary>
        private static JObject NextBelow(TestAgent agent, float value)
        {
            var deadline = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < deadline)
            {
                var data = agent.Next();
                if (data["Data"] != null && TestAgent.Counter(data, "A") < value)
                    return data;
            }
            throw new TimeoutException("no queued data came");
        }

        [Fact]
        public void AgentNotThereYet_QueuedDataFollowsTheRegistrationWithoutTheOldestBeyondTheQueueSize()
        {
            var provider = RisingProvider();
            provider.QueueSize = 2;
            monitor.Start(provider);
            Thread.Sleep(4500);

            using (var agent = new TestAgent())
            {
                Assert.NotNull(agent.Next()["AppID"]);
                var firstSent = TestAgent.Counter(agent.Next(), "A");
                Assert.True(firstSent >= 5, "data made before registration: " + (firstSent - 1));

                // Values 1 .. firstSent-1 waited in the retry queue, which keeps the newest two.
                Assert.Equal(firstSent - 2, TestAgent.Counter(NextBelow(agent, firstSent), "A"));
                Assert.Equal(firstSent - 1, TestAgent.Counter(NextBelow(agent, firstSent), "A"));
            }
        }

        [Fact]
        public void Durable_UndeliveredDataIsWrittenToALogFileUntilItIsDelivered()
        {
            monitor.Start(RisingProvider(durable: true));
            var deadline = DateTime.Now.AddSeconds(10);
            while (Directory.GetFiles(logFolder).Length == 0 && DateTime.Now < deadline)
                Thread.Sleep(200);

            var file = Directory.GetFiles(logFolder).First();
            Assert.Matches(new Regex(@"^\d+_" + ThisProcess + @"\.log$"), Path.GetFileName(file));
            var content = File.ReadAllText(file);
            Assert.True(JObject.Parse(content)["Data"] != null);

            using (var agent = new TestAgent())
            {
                var deliveredDeadline = DateTime.Now.AddSeconds(20);
                while (!JToken.DeepEquals(agent.Next(), JObject.Parse(content)))
                    Assert.True(DateTime.Now < deliveredDeadline, "the file's data was not delivered");

                Thread.Sleep(500);
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void LeftoverFiles_OfEndedProcessesAreSentAfterTheRegistrationAndDeleted()
        {
            int endedProcess;
            using (var ended = Process.Start("true"))
            {
                ended.WaitForExit();
                endedProcess = ended.Id;
            }
            var leftover = Path.Combine(logFolder, "636000000000000000_" + endedProcess + ".log");
            File.WriteAllText(leftover, "{\"RegID\":\"old\",\"Data\":{\"ProcessID\":" + endedProcess + ",\"Counters\":[{\"Category\":\"Test\",\"Name\":\"A\",\"Value\":0.25}]}}");
            var ownFile = Path.Combine(logFolder, "636000000000000000_" + ThisProcess + ".log");
            var otherFile = Path.Combine(logFolder, "notes.log");
            File.WriteAllText(ownFile, "{}");
            File.WriteAllText(otherFile, "{}");

            using (var agent = new TestAgent())
            {
                monitor.Start(RisingProvider());
                var registration = agent.Next().ToObject<ProcessHealthRegistration>();
                Assert.False(File.Exists(leftover));

                var sent = NextBelow(agent, 1);
                Assert.Equal(0.25f, TestAgent.Counter(sent, "A"));
                Assert.Equal(registration.ID, (string)sent["RegID"]);
                Assert.True(File.Exists(ownFile) && File.Exists(otherFile));
            }
        }

        [Fact]
        public void AgentRestart_TheClientRegistersAgainAndTheQueuedDataArrives()
        {
            var agent = new TestAgent();
            monitor.Start(RisingProvider());
            agent.Next();
            var lastBefore = TestAgent.Counter(agent.Next(), "A");
            agent.Dispose();
            Thread.Sleep(3000);

            using (agent = new TestAgent())
            {
                Assert.NotNull(agent.Next()["AppID"]);
                var firstAfter = TestAgent.Counter(agent.Next(), "A");
                Assert.True(firstAfter > lastBefore + 2);
                Assert.InRange(TestAgent.Counter(NextBelow(agent, firstAfter), "A"), lastBefore + 1, firstAfter - 1);
            }
        }

        [Fact]
        public void Durable_WithALogFolderThatCannotBeMade_DoesNotStart()
        {
            var blocker = Path.Combine(logFolder, "file");
            File.WriteAllText(blocker, "");
            var badFolder = Path.Combine(blocker, "logs");
            var traces = new TraceCapture();
            Trace.Listeners.Add(traces);
            try
            {
                monitor.Start(new TestHealthProvider(new HealthDetailSettings { Durable = true, HealthLogPath = badFolder }));
            }
            finally
            {
                Trace.Listeners.Remove(traces);
            }

            Assert.False(monitor.IsStarted());
            Assert.IsAssignableFrom<IOException>(monitor.StartStopError);
            Assert.Contains(HealthResources.ErrorCreatingDirectory.Translate(badFolder).Value, string.Concat(traces.Lines));
        }

        private class TraceCapture : TraceListener
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

            public override void Write(string message) => Lines.Enqueue(message);

            public override void WriteLine(string message) => Lines.Enqueue(message);
        }
    }
}
