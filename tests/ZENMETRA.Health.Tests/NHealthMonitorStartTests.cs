using System;
using Xunit;
using ZENMETRA.Health.Resource;
using ZENMETRA.Monitoring.Types.Settings;

namespace ZENMETRA.Health.Tests
{
    public class NHealthMonitorStartTests
    {
        public static TheoryData<HealthDetailSettings, string> BadSettings => new TheoryData<HealthDetailSettings, string>
        {
            { new HealthDetailSettings { PullIntervalSecs = 0 }, HealthResources.ParamCannotBeLessEq.Translate("PullIntervalSecs", 0).Value },
            { new HealthDetailSettings { AvgValueCollectionSize = 0 }, HealthResources.ParamCannotBeLessEq.Translate("AvgValueCollectionSize", 0).Value },
            { new HealthDetailSettings { PullIntervalSecs = 5, AvgValueCollectionSize = 13 }, HealthResources.ParamCombMayNotExceed.Translate("PullIntervalSecs", "AvgValueCollectionSize", 60).Value },
            { new HealthDetailSettings { Durable = true, HealthLogPath = "" }, HealthResources.ParamCannotBeEmptyIfDurable.Translate("HealthLogPath").Value },
        };

        [Theory]
        [MemberData(nameof(BadSettings))]
        public void Start_WithBadSettings_KeepsTheErrorAndStaysStopped(HealthDetailSettings settings, string message)
        {
            var monitor = NHealthMonitor.Instance();
            monitor.Start(new TestHealthProvider(settings));

            Assert.False(monitor.IsStarted());
            Assert.Equal(message, monitor.StartStopError.Message);
        }
    }
}
