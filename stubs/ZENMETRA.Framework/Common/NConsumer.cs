// Stand-in for the maker's framework library ZENMETRA.Common: not the real one.
namespace ZENMETRA.Common.Types.Patterns
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ZENMETRA.Common.Utils.Diagnostics.Tracing;
    using ZENMETRA.Common.Utils.Extensions;

    /// <summary>
    /// One queued piece of work.
    /// </summary>
    public class NConsumerItem<TData>
    {
        public TData Data { get; set; }
    }

    /// <summary>
    /// A worker queue: items are taken in order by NumberOfWorkers() workers running on the
    /// scheduler that GetTaskScheduler() gives.
    /// </summary>
    public abstract class NConsumer<TItem, TData> : IDisposable where TItem : NConsumerItem<TData>, new()
    {
        private readonly BlockingCollection<TItem> items = new BlockingCollection<TItem>();
        private readonly object startLocker = new object();
        private CancellationTokenSource workersCancel;
        private Task[] workers;

        protected abstract void BeforeStart();
        protected abstract void AfterStart();
        protected abstract void BeforeStoppingQueue();
        protected abstract void AfterStopQueuing();
        protected abstract Lazy<string> SuccessfullyClosedTasksMsg();
        protected abstract Lazy<string> UnknownExOccuredClosingTasksMsg();
        protected abstract int NumberOfWorkers();
        protected abstract TaskScheduler GetTaskScheduler();
        protected abstract bool CanEnterItemAction(TData data);
        protected abstract void ItemActionExecute(TData data);

        public void Start()
        {
            lock (startLocker)
            {
                if (workers.Assigned())
                    return;

                BeforeStart();

                workersCancel = new CancellationTokenSource();
                var token = workersCancel.Token;
                var scheduler = GetTaskScheduler();

                workers = Enumerable.Range(0, NumberOfWorkers())
                    .Select(i => Task.Factory.StartNew(() => Work(token), token, TaskCreationOptions.LongRunning, scheduler))
                    .ToArray();

                AfterStart();
            }
        }

        public void Stop()
        {
            lock (startLocker)
            {
                if (workers.NotAssigned())
                    return;

                BeforeStoppingQueue();

                workers.HandleTaskCancellation(workersCancel,
                    onSuccess: () => NTrace.Instance().Info(SuccessfullyClosedTasksMsg()),
                    onError: ex => NTrace.Instance().Error(UnknownExOccuredClosingTasksMsg(), ex));

                workers = null;

                AfterStopQueuing();
            }
        }

        public void AddData(TData data)
        {
            QueueData(data);
        }

        protected void QueueData(TData data)
        {
            items.Add(new TItem { Data = data });
        }

        public void Dispose()
        {
            Stop();
        }

        private void Work(CancellationToken token)
        {
            try
            {
                foreach (var item in items.GetConsumingEnumerable(token))
                {
                    if (CanEnterItemAction(item.Data))
                        ItemActionExecute(item.Data);
                }
            }
            catch (OperationCanceledException)
            {
                // Stop was asked for.
            }
        }
    }
}
