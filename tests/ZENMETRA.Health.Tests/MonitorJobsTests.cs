using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZENMETRA.Health.Types.Process;
using ZENMETRA.Monitoring.Types.Settings;

namespace ZENMETRA.Health.Tests
{
    /// <summary>
    /// The library's jobs through NHealthMonitor.Instance(), the test playing the agent.
    /// </summary>
    public class MonitorJobsTests
    {
        private static readonly int ThisProcess = Process.GetCurrentProcess().Id;

        [Fact]
        public void SelfMonitoring_SendsTheRegistrationThenTheMediansOfEachBatch()
        {
            var info = new TestInfoProvider(ThisProcess, ("A", new float[] { 1, 5, 3, 2 }), ("B", new float[] { 7, 7, 9, 1 }));
            var provider = new TestHealthProvider(new HealthDetailSettings { PullIntervalSecs = 1, AvgValueCollectionSize = 4 }, info);
            var monitor = NHealthMonitor.Instance();
            using (var agent = new TestAgent())
            {
                monitor.Start(provider);
                try
                {
                    var registration = agent.Next();
                    Assert.Equal("ZENMETRA.Health.Tests", (string)registration["AppName"]);
                    Assert.Equal(provider.SecurityID, (Guid)registration["AppID"]);
                    Assert.Equal(ThisProcess, (int)registration["ProcessID"]);
                    Assert.Equal(1, (int)registration["PullIntervalSecs"]);
                    Assert.Equal(4, (int)registration["AvgValueCollectionSize"]);
                    Assert.Equal(604800 / 4, (int)registration["TempQueueSize"]);

                    var data = agent.Next();
                    Assert.Equal(registration.ToObject<ProcessHealthRegistration>().ID, (string)data["RegID"]);
                    Assert.Equal(3, TestAgent.Counter(data, "A"));
                    Assert.Equal(7, TestAgent.Counter(data, "B"));
                }
                finally
                {
                    monitor.Stop();
                }
            }
        }

        [Fact]
        public void SelfMonitoring_DataTooLongForAFrameIsNotSentCut()
        {
            // 33000 characters of counter name make more than 65535 bytes of UTF-16.
            var info = new TestInfoProvider(ThisProcess, (new string('n', 33000), new float[] { 1 }));
            var monitor = NHealthMonitor.Instance();
            using (var agent = new TestAgent())
            {
                monitor.Start(new TestHealthProvider(new HealthDetailSettings { PullIntervalSecs = 1, AvgValueCollectionSize = 1 }, info));
                try
                {
                    Assert.NotNull(agent.Next()["AppID"]);
                    agent.AssertQuiet();
                }
                finally
                {
                    monitor.Stop();
                }
            }
        }

        [Fact]
        public void ExternalObservation_RegistersLateWithTheUserKeysAndSendsNoSamples()
        {
            var info = new TestInfoProvider(ThisProcess, ("A", new float[] { 1 }), ("B", new float[] { 2 }));
            var monitor = NHealthMonitor.Instance();
            monitor.Start(new TestHealthProvider(new HealthDetailSettings { PullIntervalSecs = 1, AvgValueCollectionSize = 1, ExternalProcessObservation = true }, info));
            using (var agent = new TestAgent())
            {
                try
                {
                    var registration = agent.Next(seconds: 25);
                    Assert.True((bool)registration["ExternalProcessObservation"]);
                    Assert.Equal(new[] { "key-A", "key-B" }, registration["ExternalObservationUserKeys"].ToObject<string[]>());
                    agent.AssertQuiet();
                }
                finally
                {
                    monitor.Stop();
                }
            }
        }

        [Fact]
        public void StopAndDispose_EndTheConnectionAndStartWorksAgain()
        {
            var provider = new TestHealthProvider(new HealthDetailSettings { PullIntervalSecs = 1, AvgValueCollectionSize = 1 });
            var monitor = NHealthMonitor.Instance();
            using (var agent = new TestAgent())
            {
                monitor.Start(provider);
                agent.Next();
                monitor.Stop();
                Assert.False(monitor.IsStarted());
                agent.AssertClientGone();
                agent.AssertQuiet(1);

                var error = monitor.StartStopError;
                monitor.Stop();
                Assert.False(monitor.IsStarted());
                Assert.Same(error, monitor.StartStopError);

                monitor.Start(provider);
                Assert.True(monitor.IsStarted());
                Assert.NotNull(agent.Next()["AppID"]);
                monitor.Dispose();
                Assert.False(monitor.IsStarted());
                agent.AssertClientGone();
            }
        }

        [Fact]
        public void InfoProviders_CanBeReplacedAndRemovedWhileRunning()
        {
            var monitor = NHealthMonitor.Instance();
            using (var agent = new TestAgent())
            {
                monitor.Start(new TestHealthProvider(new HealthDetailSettings { PullIntervalSecs = 1, AvgValueCollectionSize = 1 }, new TestInfoProvider(ThisProcess, ("A", new float[] { 1 }))));
                try
                {
                    agent.Next();
                    Assert.Equal(1, TestAgent.Counter(agent.Next(), "A"));

                    // Replaced, not added: with both, the batch's median would be 1.
                    monitor.AddOrUpdateInfoProvider(new TestInfoProvider(ThisProcess, ("A", new float[] { 0.5f })));
                    Assert.Contains(Enumerable.Range(0, 3), i => TestAgent.Counter(agent.Next(), "A") == 0.5f);

                    monitor.RemoveInfoProviderByPID(ThisProcess, typeof(TestInfoProvider));
                    agent.AssertQuiet();

                    monitor.AddOrUpdateInfoProvider(new TestInfoProvider(4242, ("A", new float[] { 2 })));
                    var data = agent.Next();
                    Assert.Equal(4242, (int)data["Data"]["ProcessID"]);
                    Assert.Equal(2, TestAgent.Counter(data, "A"));

                    monitor.RemoveInfoProvidersByPID(4242);
                    agent.AssertQuiet();
                }
                finally
                {
                    monitor.Stop();
                }
            }
        }
    }
}
