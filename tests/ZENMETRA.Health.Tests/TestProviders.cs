using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Xunit;
using ZENMETRA.Common.Attributes;
using ZENMETRA.Health.Types;
using ZENMETRA.Monitoring.Counters;
using ZENMETRA.Monitoring.Interfaces;
using ZENMETRA.Monitoring.Types;
using ZENMETRA.Monitoring.Types.Settings;

// NHealthMonitor is a process-wide singleton: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: ZENMETRASecurityId("0f8fad5b-d9cb-469f-a165-70867728950e")]

namespace ZENMETRA.Health.Tests
{
    /// <summary>
    /// A provider whose counters give known values: each counter goes through its values in turn.
    /// </summary>
    public class TestInfoProvider : INInfoProvider
    {
        public TestInfoProvider(int processID, params (string name, float[] values)[] counters)
        {
            ProcessID = processID;
            Counters = counters.Select(c =>
            {
                var next = 0;
                return new NCounterItem { Category = "Test", Name = c.name, UserKey = "key-" + c.name, ReadValue = () => c.values[next++ % c.values.Length] };
            }).ToList();
        }

        public int ProcessID { get; }
        public string ProcessName => "testhost";
        public NProcessType ProcessType => NProcessType.ConsoleApplication;
        public string ProcessIdentityName => Environment.UserName;
        public string MachineName => Environment.MachineName;
        public string MachineDomainName => Environment.UserDomainName;
        public IEnumerable<NCounterItem> Counters { get; }
    }

    public class TestHealthProvider : DefaultHealthProvider
    {
        private readonly INInfoProvider infoProvider;
        private readonly Assembly infoLibrary;

        public TestHealthProvider(HealthDetailSettings settings, INInfoProvider infoProvider = null, Assembly infoLibrary = null) : base(settings)
        {
            this.infoProvider = infoProvider ?? new TestInfoProvider(Process.GetCurrentProcess().Id, ("A", new float[] { 1 }));
            this.infoLibrary = infoLibrary ?? typeof(TestHealthProvider).Assembly;
        }

        /// <summary>
        /// Replaces the computed TempQueueSize when set.
        /// </summary>
        public int? QueueSize { get; set; }

        public override int TempQueueSize => QueueSize ?? base.TempQueueSize;

        protected override IEnumerable<HealthAsmVersion> getAppAsmVersions() =>
            new[] { new HealthAsmVersion { AsmFullName = infoLibrary.FullName, FileVersion = "1.0.0.0" } };

        protected override INInfoProvider getInfoProviderInstance() => infoProvider;

        protected override Assembly GetAssemblyInfoLibrary() => infoLibrary;
    }
}
