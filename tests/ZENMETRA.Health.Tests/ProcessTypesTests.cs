using System;
using Xunit;
using ZENMETRA.Health.Types.Process;
using ZENMETRA.Monitoring.Types;

namespace ZENMETRA.Health.Tests
{
    public class ProcessTypesTests
    {
        private static readonly Guid AppID = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

        [Fact]
        public void Registrations_AreIdentifiedByAppProcessAndMachine()
        {
            var registration = new ProcessHealthRegistration { AppID = AppID, ProcessID = 4321, MachineName = "SRV01", MachineDomain = "CORP", AppName = "One" };
            var heartBeat = new ProcessHeartBeatRegistration { AppID = AppID, ProcessID = 4321, MachineName = "srv01", MachineDomain = "corp", AgentKillProcessTimeoutSecs = 30 };

            Assert.Equal("0f8fad5bd9cb469fa16570867728950e_4321_srv01_corp", registration.ID);
            Assert.Equal(registration.ID, heartBeat.ID);
            Assert.True(registration.IsValid() && heartBeat.IsValid());

            Assert.True(registration.Equals(new ProcessHealthRegistration { AppID = AppID, ProcessID = 4321, MachineName = "srv01", MachineDomain = "CORP", AppName = "Two" }));
            Assert.False(registration.Equals(new ProcessHealthRegistration { AppID = AppID, ProcessID = 4322, MachineName = "SRV01", MachineDomain = "CORP" }));
            Assert.False(heartBeat.Equals(new ProcessHeartBeatRegistration { AppID = Guid.NewGuid(), ProcessID = 4321, MachineName = "SRV01", MachineDomain = "CORP" }));
        }

        [Fact]
        public void HealthData_NeedsRegistrationIdAndData()
        {
            Assert.True(new ProcessHealthData { RegID = "id", Data = new NInfoItem() }.IsValid());
            Assert.False(new ProcessHealthData { RegID = "", Data = new NInfoItem() }.IsValid());
            Assert.False(new ProcessHealthData { RegID = "id" }.IsValid());
        }
    }
}
