/*
 * Monitors the running process through the health library for a set time. SelfInfoProvider reports
 * this process's identity and two counters, working set and processor time, each read fresh when
 * its ReadValue is called. ExampleHealthProvider hands the library that provider and this
 * assembly's name and file version. Main sends Trace output to the console, starts the monitor
 * with a one-second pull interval and an average collection size of 3, sleeps for the run time and
 * then stops the monitor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using ZENMETRA.Common.Attributes;
using ZENMETRA.Health;
using ZENMETRA.Health.Types;
using ZENMETRA.Monitoring.Counters;
using ZENMETRA.Monitoring.Interfaces;
using ZENMETRA.Monitoring.Types;
using ZENMETRA.Monitoring.Types.Settings;

[assembly: ZENMETRASecurityId("6d1e6c0a-3f5b-4e8e-9c53-2b8a4f0e7d11")]

namespace ZENMETRA.Health.Example
{
    /// <summary>
    /// This process, with its working set and its processor time, read each time they are asked for.
    /// </summary>
    internal class SelfInfoProvider : INInfoProvider
    {
        /// <summary>
        /// One Process object is kept for the provider's lifetime. Process caches its values until
        /// Refresh is called, so every counter read goes through Refreshed().
        /// </summary>
        private readonly Process process = Process.GetCurrentProcess();

        public int ProcessID => process.Id;
        public string ProcessName => process.ProcessName;
        public NProcessType ProcessType => NProcessType.ConsoleApplication;
        public string ProcessIdentityName => Environment.UserName;
        public string MachineName => Environment.MachineName;
        public string MachineDomainName => Environment.UserDomainName;

        /// <summary>
        /// A new array is built on each access. The values are taken only when a caller invokes
        /// ReadValue. For example, 1.5 s of processor time gives 1500, and the long WorkingSet64 is
        /// converted to float.
        /// </summary>
        public IEnumerable<NCounterItem> Counters => new[]
        {
            new NCounterItem { Category = "Process", Name = "WorkingSetBytes", UserKey = "example.workingset", ReadValue = () => Refreshed().WorkingSet64 },
            new NCounterItem { Category = "Process", Name = "ProcessorTimeMs", UserKey = "example.processortime", ReadValue = () => (float)Refreshed().TotalProcessorTime.TotalMilliseconds },
        };

        private Process Refreshed()
        {
            // Without this refresh, WorkingSet64 and TotalProcessorTime would keep returning the
            // snapshot from the first read.
            process.Refresh();
            return process;
        }
    }

    internal class ExampleHealthProvider : DefaultHealthProvider
    {
        public ExampleHealthProvider(HealthDetailSettings settings) : base(settings) { }

        protected override IEnumerable<HealthAsmVersion> getAppAsmVersions()
        {
            var assembly = GetAssemblyInfoLibrary();
            // The file version is read from the assembly's file on disk at its Location.
            return new[] { new HealthAsmVersion { AsmFullName = assembly.FullName, FileVersion = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion } };
        }

        protected override INInfoProvider getInfoProviderInstance() => new SelfInfoProvider();

        protected override Assembly GetAssemblyInfoLibrary() => typeof(ExampleHealthProvider).Assembly;
    }

    internal static class Program
    {
        /// <summary>
        /// Watches this process for the given number of seconds (10 by default), then stops.
        /// </summary>
        private static void Main(string[] args)
        {
            // With the argument "30", monitoring runs for 30 seconds. An argument that is not an
            // integer makes int.Parse throw before monitoring starts.
            var seconds = args.Length > 0 ? int.Parse(args[0]) : 10;
            Trace.Listeners.Add(new ConsoleTraceListener());

            var monitor = NHealthMonitor.Instance();
            monitor.Start(new ExampleHealthProvider(new HealthDetailSettings { PullIntervalSecs = 1, AvgValueCollectionSize = 3 }));
            // The main thread only blocks here, and Stop follows once the run time has passed.
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            monitor.Stop();
        }
    }
}
