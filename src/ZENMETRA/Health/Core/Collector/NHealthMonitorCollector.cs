using ZENMETRA.Health.Core.Analyzer;
using ZENMETRA.Health.Interfaces;
using ZENMETRA.Monitoring.Interfaces;
using ZENMETRA.Monitoring.Process;
using ZENMETRA.Common.Utils.Extensions;
using System;

namespace ZENMETRA.Health.Core.Collector
{
    /// <summary>
    /// This class produces all monitoring raw observation value 
    /// </summary>
    internal class NHealthMonitorCollector : IDisposable
    {

        #region .ctor

        /// <summary>
        /// Only validates and stores the arguments; nothing runs until Start.
        /// </summary>
        public NHealthMonitorCollector(INHealthProvider provider, NHealthMonitorAnalyzer analyzer)
        {
            if (provider.NotAssigned())
                throw new ArgumentNullException("provider");

            if (analyzer.NotAssigned())
                throw new ArgumentNullException("analyzer");

            fProvider = provider;
            fAnalyzer = analyzer;
        }

        #endregion .ctor

        #region Methods

        /// <summary>
        /// A new NProcessMonitor is built on each start. It uses the provider's current
        /// info-provider instance and a HealthConsumer feeding the analyzer, polling every
        /// PullIntervalSecs.
        /// </summary>
        public void Start()
        {
            if (IsStarted()) return;

            procMon = new NProcessMonitor();
            procMon.Start(new INInfoProvider[] { fProvider.InfoProviderInstance() }, new INInfoConsumer[] { new Consumers.HealthConsumer(fProvider, fAnalyzer) }, fProvider.PullIntervalSecs);

            // The process monitor's start error is rethrown so that NHealthMonitor.Internal_Start
            // records it in StartStopError.
            if (procMon.StartStopError.Assigned())
                throw procMon.StartStopError;

        }

        public void Stop()
        {
            if (IsStarted() == false) return;

            procMon.Stop();
        }

        /// <summary>
        /// False before the first Start, so provider changes made earlier are ignored.
        /// </summary>
        public bool IsStarted()
        {
            return (procMon.Assigned() && procMon.IsStarted());
        }

        #endregion Methods

        #region Fields

        private INHealthProvider fProvider;
        private NHealthMonitorAnalyzer fAnalyzer;
        private NProcessMonitor procMon;

        #endregion Fields



        #region Public methods

        /// <summary>
        /// Adds or updates a service observer for watch that service instance
        /// </summary>
        /// <param name="provider">Specifies which service instance implicitly provides some reporting signals</param>
        public void AddOrUpdateInfoProvider(INInfoProvider provider)
        {
            if (IsStarted() == false) return;

            procMon.AddOrUpdateInfoProvider(provider);
        }

        /// <summary>
        /// Removes health observers specified in the process PID value
        /// </summary>
        /// <param name="processID">Determines which interested application (or process) service instance(s) all observations are crushed</param>
        public void RemoveInfoProvidersByPID(Int32 processID)
        {
            if (IsStarted() == false) return;

            procMon.RemoveInfoProvidersByPID(processID);
        }

        /// <summary>
        /// Removes health observers specified in the process PID value and items have the type parameter
        /// </summary>
        /// <param name="processID">Determines which interested application (or process) service instance(s) all observations are crushed</param>
        /// <param name="infoProviderType">Determines the type of interested service instance(s) implementing INInfoProvider</param>
        public void RemoveInfoProviderByPID(Int32 processID, Type infoProviderType)
        {
            if (IsStarted() == false) return;

            procMon.RemoveInfoProviderByPID(processID, infoProviderType);
        }

        #endregion Public methods

        #region Dispose

        /// <summary>
        /// Disposes the object
        /// </summary>
        public void Dispose()
        {
            Internal_Dispose();
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Destructs the object
        /// </summary>
        ~NHealthMonitorCollector()
        {
            Internal_Dispose();
        }


        /// <summary>
        /// Both Dispose and the finalizer reduce to Stop, which returns at once when not started,
        /// so a second call does nothing.
        /// </summary>
        private void Internal_Dispose()
        {
            Stop();
        }

        #endregion Dispose

    }
}
