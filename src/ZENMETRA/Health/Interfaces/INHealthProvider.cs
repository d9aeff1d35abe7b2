using ZENMETRA.Health.Types;
using ZENMETRA.Monitoring.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZENMETRA.Health.Interfaces
{
    /// <summary>
    /// Health provider class declaration
    /// </summary>
    public interface INHealthProvider
    {
        /// <summary>
        /// Identify the pull interval in seconds by which the provider will read some metrics.
        /// </summary>
        int PullIntervalSecs { get; }

        /// <summary>
        /// Defines the average size in number of measures that the service will average. 
        /// </summary>
        int AvgValueCollectionSize { get; }

        /// <summary>
        /// Identify versions for each assembly of the application.
        /// </summary>
        IEnumerable<HealthAsmVersion> AppAsmVersions { get; }

        /// <summary>
        /// Identify versions for each assembly of the ZENMETRA core support.
        /// </summary>
        IEnumerable<HealthAsmVersion> CoreAsmVersions { get; }

        /// <summary>
        /// Identify health data should be logged and queued.
        /// </summary>
        bool Durable { get; }

        /// <summary>
        /// Identify number of elements the queue can wait for dequeing.
        /// </summary>
        int TempQueueSize { get; }

        /// <summary>
        /// Identify the path for durability records
        /// </summary>
        string HealthLogPath { get; }

        /// <summary>
        /// Identify the execution thread priority.
        /// </summary>
        ThreadPriority ExecutionPriority { get;  }

        /// <summary>
        /// Tenant unique identifier
        /// </summary>
        Guid Tenant { get; }

        /// <summary>
        /// Identify the security framework unique identifier
        /// </summary>
        Guid SecurityID { get; }

        /// <summary>
        /// Identify the application name string
        /// </summary>
        string AppName { get; }

        /// <summary>
        /// Identify descriptive string of the application
        /// </summary>
        string AppDescription { get;  }

        /// <summary>
        /// Return the default provider providing application info
        /// </summary>
        INInfoProvider InfoProviderInstance();

        /// <summary>
        /// Lib observed as external to monitor or own self health process
        /// </summary>
        bool ExternalProcessObservation { get; }

        /// <summary>
        /// when external process observation is used, user may defined a list
        /// of unique info keys which may help us parsing further level report
        /// from the external library which is helpful for our health report
        /// 
        /// if user doesn't need this, returns null
        /// </summary>
        string[] ExternalObservationUserKeys { get; }

        /// <summary>
        /// enable late change of the provider
        /// </summary>
        void ChangeInfoProvider(INInfoProvider newProvider);

    }
}
