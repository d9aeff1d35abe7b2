// Stand-in for the maker's framework library ZENMETRA.Monitoring: not the real one.
namespace ZENMETRA.Monitoring.Process
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ZENMETRA.Common.Utils.Diagnostics.Tracing;
    using ZENMETRA.Common.Utils.Extensions;
    using ZENMETRA.Monitoring.Counters;
    using ZENMETRA.Monitoring.Interfaces;
    using ZENMETRA.Monitoring.Types;

    /// <summary>
    /// Reads each provider's counters once every pull interval, one tick at a time, and hands
    /// the samples, one NInfoItem per provider, to every consumer.
    /// </summary>
    public class NProcessMonitor
    {
        private readonly object providersLocker = new object();
        private List<INInfoProvider> providers;
        private INInfoConsumer[] consumers;
        private CancellationTokenSource pullCancel;
        private Task pullTask;

        /// <summary>
        /// The error of the last Start or Stop, which they keep here instead of throwing.
        /// </summary>
        public Exception StartStopError { get; private set; }

        public void Start(INInfoProvider[] infoProviders, INInfoConsumer[] infoConsumers, int pullIntervalSecs)
        {
            if (IsStarted())
                return;

            try
            {
                if (pullIntervalSecs <= 0)
                    throw new ArgumentOutOfRangeException("pullIntervalSecs");

                providers = infoProviders.ToList();
                consumers = infoConsumers.ToArray();
                StartStopError = null;

                pullCancel = new CancellationTokenSource();
                var token = pullCancel.Token;
                var interval = TimeSpan.FromSeconds(pullIntervalSecs);

                pullTask = Task.Factory.StartNew(() =>
                {
                    while (!token.WaitHandle.WaitOne(interval))
                        Pull();
                }, TaskCreationOptions.LongRunning);
            }
            catch (Exception ex)
            {
                StartStopError = ex;
            }
        }

        public bool IsStarted()
        {
            return pullTask.Assigned();
        }

        public void Stop()
        {
            if (!IsStarted())
                return;

            try
            {
                pullCancel.Cancel();
                pullTask.Wait();
            }
            catch (Exception ex)
            {
                StartStopError = ex;
            }
            finally
            {
                pullTask = null;
            }
        }

        /// <summary>
        /// Replaces the provider with the same ProcessID and type, else adds it.
        /// </summary>
        public void AddOrUpdateInfoProvider(INInfoProvider provider)
        {
            lock (providersLocker)
            {
                var index = providers.FindIndex(p => p.ProcessID == provider.ProcessID && p.GetType() == provider.GetType());

                if (index < 0)
                    providers.Add(provider);
                else
                    providers[index] = provider;
            }
        }

        public void RemoveInfoProvidersByPID(int processID)
        {
            lock (providersLocker)
                providers.RemoveAll(p => p.ProcessID == processID);
        }

        public void RemoveInfoProviderByPID(int processID, Type infoProviderType)
        {
            lock (providersLocker)
                providers.RemoveAll(p => p.ProcessID == processID && p.GetType() == infoProviderType);
        }

        private void Pull()
        {
            try
            {
                NInfoItem[] items;

                lock (providersLocker)
                    items = providers.Select(Read).ToArray();

                foreach (var consumer in consumers)
                    consumer.ConsumeProcessInfo(items);
            }
            catch (Exception ex)
            {
                NTrace.Instance().Error(ex);
            }
        }

        private static NInfoItem Read(INInfoProvider provider)
        {
            return new NInfoItem
            {
                ProcessID = provider.ProcessID,
                LogDateTime = DateTimeOffset.Now,
                Counters = provider.Counters.Select(c => new NCounterItemValue { Category = c.Category, Name = c.Name, UserKey = c.UserKey, Value = c.ReadValue() }).ToList()
            };
        }
    }
}

namespace ZENMETRA.Monitoring.Process.Scheduler
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs each task on a background thread of the given priority.
    /// </summary>
    public class NProcessMonitorScheduler : TaskScheduler
    {
        public ThreadPriority Priority { get; set; } = ThreadPriority.Normal;

        protected override void QueueTask(Task task)
        {
            new Thread(() => TryExecuteTask(task)) { IsBackground = true, Priority = Priority }.Start();
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return Enumerable.Empty<Task>();
        }
    }
}
