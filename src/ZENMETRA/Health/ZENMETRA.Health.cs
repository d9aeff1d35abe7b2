using System;
using System.Linq;
using ZENMETRA.Monitoring;
using System.Threading.Tasks;
using ZENMETRA.Common.Types.Patterns;
using System.Threading;
using ZENMETRA.Common.Utils.Extensions;
using ZENMETRA.Health.Interfaces;
using ZENMETRA.Monitoring.Interfaces;
using ZENMETRA.Health.Core;
using ZENMETRA.Health.Resource;
using ZENMETRA.Monitoring.Types.Settings;
using ZENMETRA.Health.Core.Collector;
using ZENMETRA.Health.Core.Analyzer;
using ZENMETRA.Monitoring.Process;
using ZENMETRA.Health.Core.Sender;
using ZENMETRA.Common.Utils.Diagnostics.Tracing;

namespace ZENMETRA.Health
{
    /// <summary>
    /// Process-wide entry point. It owns the sender and, in self-monitoring mode, also the analyzer
    /// and collector. Every change to that state happens under healthLocker.
    /// </summary>
    public class NHealthMonitor : NSingleton<NHealthMonitor>, IDisposable
    {

        #region Fields

        private NHealthMonitorCollector collector;
        private NHealthMonitorAnalyzer analyzer;
        private NHealthMonitorSender sender;
        private INHealthProvider provider;
        private INInfoProvider infoProvider;
        /// <summary>
        /// Guards started, fStartStopError and the component references. Public members read
        /// IsStarted first and then check again inside the lock.
        /// </summary>
        private Object healthLocker = new Object();

        private Exception fStartStopError;
        private bool started;

        private CancellationTokenSource periodicTaskCancel;
        private Task periodicTask;
        #endregion Fields

        /// <summary>
        /// Used only when the process is observed externally. Every 10-second tick asks the sender
        /// whether it is registered and registers again if not.
        /// </summary>
        private void InitializeAutoRegister()
        {
            periodicTaskCancel = new CancellationTokenSource();

            NTrace.Instance().Info(HealthResources.StartingAutoRegTask.Translate());

            periodicTask = new Action(() =>
            {
                // Internal_Stop sets sender to null, so a tick that runs after stopping must not
                // dereference it.
                if (sender.Assigned() && !sender.IsRegistered())
                {
                    sender.DoRegister();
                }
            }).PeriodicTask(TimeSpan.FromSeconds(10), periodicTaskCancel.Token);

            NTrace.Instance().Info(HealthResources.AutoRegTaskStarted.Translate());
        }

        /// <summary>
        /// Does nothing in self-monitoring mode, because only InitializeAutoRegister creates
        /// periodicTaskCancel.
        /// </summary>
        private void TryStopAutoRegister()
        {
            if (periodicTaskCancel.NotAssigned())
                return;

            new[] { periodicTask }.HandleTaskCancellation(
                                    periodicTaskCancel,
                                    onSuccess: () =>
                                    {
                                        NTrace.Instance().Info(HealthResources.AutoRegTaskStopped.Translate());
                                    },
                                    onError: (ex) =>
                                    {
                                        NTrace.Instance().Error(HealthResources.ErrorStoppingAutoRegTask.Translate(), ex);
                                    }
                                  );
        }

        /// <summary>
        /// Performs validations user input health parameters
        /// </summary>
        /// <param name="healthProvider">User defined health provider inherited by abstract class ZENMETRA.Health.Types.DefaultHealthProvider</param>
        private void ValidateHealthParams(INHealthProvider healthProvider)
        {
            // Kept in a field because Internal_Stop uses its ProcessID in trace messages.
            infoProvider = healthProvider.InfoProviderInstance();

            if (infoProvider.NotAssigned())
                throw new Exception(HealthResources.ValueCannotBeEmpty.Translate("InfoProviderInstance").Value);

            if (healthProvider.PullIntervalSecs <= 0)
                throw new Exception(HealthResources.ParamCannotBeLessEq.Translate("PullIntervalSecs", 0).Value);

            if (healthProvider.AvgValueCollectionSize <= 0)
                throw new Exception(HealthResources.ParamCannotBeLessEq.Translate("AvgValueCollectionSize", 0).Value);

            if (healthProvider.Durable && healthProvider.HealthLogPath.NotAssigned())
                throw new Exception(HealthResources.ParamCannotBeEmptyIfDurable.Translate("HealthLogPath").Value);

            // checked makes an overflowing product throw instead of wrapping. Both factors are
            // already known to be above zero. Example: 5 s × 12 = 60 passes, but 5 s × 13 = 65
            // exceeds the 60-second limit and is rejected.
            if (checked(healthProvider.PullIntervalSecs * healthProvider.AvgValueCollectionSize) > TimeSpan.FromMinutes(1).TotalSeconds)
                throw new Exception(HealthResources.ParamCombMayNotExceed.Translate("PullIntervalSecs", "AvgValueCollectionSize", TimeSpan.FromMinutes(1).TotalSeconds).Value);
        }

        /// <summary>
        /// Double-checked start: the quick IsStarted test avoids the lock, and the re-check under
        /// the lock keeps two callers from both building components. Failures are not rethrown.
        /// They are stored in StartStopError and traced, the components built so far are disposed,
        /// and started stays false.
        /// </summary>
        void Internal_Start(INHealthProvider healthProvider)
        {
            if (IsStarted()) return;

            lock (healthLocker)
            {
                if (started) return;

                try
                {
                    // The provider is stored before the null check, so Internal_Stop can still
                    // read provider.AppName later.
                    if ((provider = healthProvider).NotAssigned())
                        throw new ArgumentNullException("healthProvider");

                    ValidateHealthParams(healthProvider);

                    // Built in reverse of the data flow (collector, then analyzer, then sender):
                    // the analyzer needs a live sender and the collector needs the analyzer.
                    sender = new NHealthMonitorSender(healthProvider);
                    sender.Start();

                    // External mode collects nothing locally; only the registration retries run.
                    if (healthProvider.ExternalProcessObservation)
                    {
                        InitializeAutoRegister();
                    }
                    else
                    {
                        analyzer = new NHealthMonitorAnalyzer(healthProvider, sender);
                        analyzer.Start();

                        collector = new NHealthMonitorCollector(healthProvider, analyzer);
                        collector.Start();
                    }

                    started = true;
                }
                catch (Exception ex)
                {
                    fStartStopError = ex;
                    NTrace.Instance().Error(ex);

                    new IDisposable[] { collector, analyzer, sender }.Where(c => c.Assigned()).ToList().ForEach(c => c.Dispose());
                    collector = null;
                    analyzer = null;
                    sender = null;
                }
            }
        }


        /// <summary>
        /// Stops along the data flow, collector first, so no new samples reach the analyzer or
        /// sender while they shut down. The finally block disposes and clears every component and
        /// marks the monitor stopped even when a stop step throws.
        /// </summary>
        void Internal_Stop()
        {
            if (IsStarted() == false) return;

            lock (healthLocker)
            {
                if (!started) return;

                try
                {
                    if (collector.Assigned())
                    {
                        NTrace.Instance().Info(HealthResources.StoppingStatusCollector.Translate());
                        collector.Stop();
                        NTrace.Instance().Info(HealthResources.StatusCollectorStopped.Translate(provider.AppName, infoProvider.ProcessID));
                    }

                    if (analyzer.Assigned())
                        analyzer.Stop();

                    TryStopAutoRegister();

                    NTrace.Instance().Info(HealthResources.StoppingStatusSender.Translate());

                    sender.Stop();

                    NTrace.Instance().Info(HealthResources.StatusSenderStopped.Translate(provider.AppName, infoProvider.ProcessID));
                }
                catch (Exception ex)
                {
                    fStartStopError = ex;
                    NTrace.Instance().Error(ex);
                }
                finally
                {
                    if (collector.Assigned())
                        collector.Dispose();

                    if (analyzer.Assigned())
                        analyzer.Dispose();

                    if (sender.Assigned())
                        sender.Dispose();

                    collector = null;
                    analyzer = null;
                    sender = null;
                    periodicTaskCancel = null;
                    periodicTask = null;
                    started = false;
                    // provider and infoProvider are not cleared, so this trace still has both.
                    NTrace.Instance().Info(HealthResources.StatusMonitoringStopped.Translate(provider.AppName, infoProvider.ProcessID));
                }
            }
        }

        #region Public methods

        /// <summary>
        /// Adds or updates a service observer for watch that service instance
        /// </summary>
        /// <param name="infoProvider">Specifies which service instance implicitly provides some reporting signals</param>
        public void AddOrUpdateInfoProvider(INInfoProvider infoProvider)
        {
            // No effect when stopped or in external mode, where collector is null. The provider's
            // current instance is swapped before the collector is updated.
            if (IsStarted() == false) return;

            lock (healthLocker)
            {
                if (started && collector.Assigned())
                {
                    provider.ChangeInfoProvider(infoProvider);
                    collector.AddOrUpdateInfoProvider(infoProvider);
                }
            }
        }

        /// <summary>
        /// Removes health observers specified in the process PID value
        /// </summary>
        /// <param name="processID">Determines which interested application (or process) service instance(s) all observations are crushed</param>
        public void RemoveInfoProvidersByPID(Int32 processID)
        {
            // No effect when stopped or in external-observation mode.
            if (IsStarted() == false) return;

            lock (healthLocker)
            {
                if (started && collector.Assigned())
                {
                    collector.RemoveInfoProvidersByPID(processID);
                }
            }
        }

        /// <summary>
        /// Removes health observers specified in the process PID value and items have the type parameter
        /// </summary>
        /// <param name="processID">Determines which interested application (or process) service instance(s) all observations are crushed</param>
        /// <param name="infoProviderType">Determines the type of interested service instance(s) implementing INInfoProvider</param>
        public void RemoveInfoProviderByPID(Int32 processID, Type infoProviderType)
        {
            if (IsStarted() == false) return;

            lock (healthLocker)
            {
                if (started && collector.Assigned())
                {
                    collector.RemoveInfoProviderByPID(processID, infoProviderType);
                }
            }
        }

        /// <summary>
        /// Shows any start/stop caused exception 
        /// </summary>
        public Exception StartStopError
        {
            get
            {
                lock (healthLocker)
                {
                    return fStartStopError;
                }
            }
        }

        /// <summary>
        /// Determines health monitoring has been started
        /// </summary>
        public bool IsStarted()
        {
            lock (healthLocker)
            {
                return started;
            }
        }

        #endregion Public methods

        /// <summary>
        /// Starts the health monitor observation
        /// </summary>
        /// <param name="healthProvider">Health provider on the current process is inherited from ZENMETRA.Health.Types.DefaultHealthProvider</param>
        public void Start<T>(T healthProvider) where T : INHealthProvider
        {
            Internal_Start(healthProvider);
        }

        /// <summary>
        /// Stops the health monitoring
        /// </summary>
        public void Stop()
        {
            Internal_Stop();
        }

        /// <summary>
        /// Disposes the object
        /// </summary>
        public void Dispose()
        {
            // The finalizer runs the same stop sequence, including taking healthLocker.
            Internal_Stop();
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Destructs the object
        /// </summary>
        ~NHealthMonitor()
        {
            Internal_Stop();
        }

    }
}
