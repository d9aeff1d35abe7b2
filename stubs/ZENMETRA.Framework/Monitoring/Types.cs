// Stand-in for the maker's framework library ZENMETRA.Monitoring: not the real one.
namespace ZENMETRA.Monitoring.Interfaces
{
    using System.Collections.Generic;
    using ZENMETRA.Monitoring.Counters;
    using ZENMETRA.Monitoring.Types;

    /// <summary>
    /// Describes a process and the counters that are read from it.
    /// </summary>
    public interface INInfoProvider
    {
        int ProcessID { get; }
        string ProcessName { get; }
        NProcessType ProcessType { get; }
        string ProcessIdentityName { get; }
        string MachineName { get; }
        string MachineDomainName { get; }
        IEnumerable<NCounterItem> Counters { get; }
    }

    public interface INInfoConsumer
    {
        void ConsumeProcessInfo(NInfoItem[] infoItems);
    }
}

namespace ZENMETRA.Monitoring.Counters
{
    using System;

    /// <summary>
    /// A counter of a provider; ReadValue gives its current value.
    /// </summary>
    public class NCounterItem
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string UserKey { get; set; }
        public Func<float> ReadValue { get; set; }
    }

    /// <summary>
    /// One value read from a counter.
    /// </summary>
    public class NCounterItemValue
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string UserKey { get; set; }
        public float Value { get; set; }
    }
}

namespace ZENMETRA.Monitoring.Types
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ZENMETRA.Monitoring.Counters;

    public enum NProcessType
    {
        WindowsService,
        WebHosted,
        ConsoleApplication,
        WinFormsOrWPFApplication
    }

    /// <summary>
    /// One sample of a provider: its process id, the time of the sample and the counters' values.
    /// </summary>
    public class NInfoItem : ICloneable
    {
        public int ProcessID { get; set; }
        public DateTimeOffset LogDateTime { get; set; }
        public List<NCounterItemValue> Counters { get; set; } = new List<NCounterItemValue>();

        /// <summary>
        /// The root alone, with an empty counter list.
        /// </summary>
        public NInfoItem CloneRoot()
        {
            return new NInfoItem { ProcessID = ProcessID, LogDateTime = LogDateTime };
        }

        public object Clone()
        {
            var copy = CloneRoot();
            copy.Counters.AddRange(Counters.Select(c => new NCounterItemValue { Category = c.Category, Name = c.Name, UserKey = c.UserKey, Value = c.Value }));
            return copy;
        }
    }
}

namespace ZENMETRA.Monitoring.Types.Settings
{
    /// <summary>
    /// Health monitoring settings, with their defaults.
    /// </summary>
    public class HealthDetailSettings
    {
        public int PullIntervalSecs { get; set; } = 5;
        public int AvgValueCollectionSize { get; set; } = 12;
        public bool Durable { get; set; }

        /// <summary>
        /// A folder name, relative to the library's folder unless it is rooted.
        /// </summary>
        public string HealthLogPath { get; set; } = "HealthLogs";
        public bool ExternalProcessObservation { get; set; }
    }
}
