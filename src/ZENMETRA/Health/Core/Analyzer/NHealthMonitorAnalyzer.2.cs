using ZENMETRA.Common.Types.Patterns;
using ZENMETRA.Common.Utils.Diagnostics.Tracing;
using ZENMETRA.Common.Utils.Extensions;
using ZENMETRA.Health.Interfaces;
using ZENMETRA.Health.Resource;
using ZENMETRA.Health.Types.Exceptions;
using ZENMETRA.Health.Core.Sender;
using ZENMETRA.Monitoring.Interfaces;
using ZENMETRA.Monitoring.Types.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZENMETRA.Health.Core.Analyzer
{
    /// <summary>
    /// This class performs every health monitoring analysis from consumers as much as the user provides
    /// </summary>
    internal class NHealthMonitorAnalyzer : IDisposable
    {

        #region Vars

        /// <summary>
        /// Is 1 while a queue-processing body runs. The Interlocked exchange keeps a second body
        /// from looping at the same time.
        /// </summary>
        private Int32 fQueueProcessIsRunning;
        private CancellationTokenSource queueProcessCancel;
        private Task queueProcessTask;

        /// <summary>
        /// A ConcurrentQueue instance that includes those incoming NCounterCollection objects from the consumers
        /// </summary>
        private ConcurrentQueueEx<NCounterCollection> queue;

        /// <summary>
        /// Health monitoring provider
        /// </summary>
        private INHealthProvider provider;

        /// <summary>
        /// This object uses sending serialized health info to monitoring (background) server
        /// </summary>
        private NHealthMonitorSender sender;

        /// <summary>
        /// True when no task exists or the last one ended, which means a new task may be created.
        /// IsCompleted is also true for canceled and faulted tasks.
        /// </summary>
        private Boolean mustProcessIsRunning
        {
            get
            {
                return queueProcessTask.NotAssigned() || queueProcessTask.IsCompleted || queueProcessTask.IsCanceled || queueProcessTask.IsFaulted;
            }
        }

        #endregion Vars


        public NHealthMonitorAnalyzer(INHealthProvider provider, NHealthMonitorSender sender)
        {
            if (provider.NotAssigned())
                throw new ArgumentNullException("provider");

            if (sender.NotAssigned())
                throw new ArgumentNullException("sender");

            this.provider = provider;
            this.sender = sender;
        }

        /// <summary>
        /// Each call replaces the queue and its cancellation source.
        /// </summary>
        private void InitializeProcesses()
        {

            InitializeQueueProcessing();
        }

        #region Queue Solving Methods

        private void InitializeQueueProcessing()
        {
            queue = new ConcurrentQueueEx<NCounterCollection>();
            queueProcessCancel = new CancellationTokenSource();

            NTrace.Instance().Info(HealthResources.StartingProcessingCollectionQueue.Translate());

            queueProcessTask = this.OnStartQueueProcessing();

            NTrace.Instance().Info(HealthResources.ProcessingCollectionQueueStarted.Translate());
        }

        /// <summary>
        /// Repeats until the running flag reads 0. CompareExchange with equal value and comparand
        /// is an atomic read. The pending dequeue is also awaited.
        /// </summary>
        private void TryStopQueueProcessing()
        {
            if (queueProcessCancel.NotAssigned())
                return;

            try
            {
                do
                {
                    new Task[] { queueProcessTask }.HandleTaskCancellation(queueProcessCancel);

                    if (queueProcessAsyncResult.Assigned() && !queueProcessAsyncResult.IsCompleted)
                        queueProcessAsyncResult.AsyncWaitHandle.WaitOne();

                } while (Interlocked.CompareExchange(ref fQueueProcessIsRunning, 0, 0) == 1);

                NTrace.Instance().Info(HealthResources.ProcessingCollectionQueueStopped.Translate());
            }
            catch (Exception ex)
            {
                NTrace.Instance().Error(HealthResources.ErrorStoppingCollectionQueueProcessing.Translate(), ex);
            }
        }

        private Task OnStartQueueProcessing()
        {
            if (mustProcessIsRunning == false)
                return null;

            return
                queueProcessTask = Task.Factory.StartNew(() =>
                {
                    // A second body that finds the flag already set returns immediately, before
                    // the try, so its finally does not clear the flag of the body that runs.
                    if (Interlocked.CompareExchange(ref fQueueProcessIsRunning, 1, 0) == 1)
                        return;

                    try
                    {
                        while (isStarted)
                        {
                            if (queue.IsEmpty)
                            {
                                // With an empty queue the loop ends on cancellation, once the last
                                // dequeue, if any, has completed. Otherwise it polls every 750 ms.
                                if (queueProcessCancel.IsCancellationRequested &&
                                    (queueProcessAsyncResult.NotAssigned() || queueProcessAsyncResult.AsyncWaitHandle.WaitOne(0)))
                                    break;

                                ProcessSleep();
                                continue;
                            }

                            MustProcessQueue(queue);
                        }
                    }
                    catch (Exception ex)
                    {
                        NTrace.Instance().Error(ex);
                    }
                    finally
                    {
                        Interlocked.CompareExchange(ref fQueueProcessIsRunning, 0, 1);
                    }

                }, queueProcessCancel.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

        }

        private IAsyncResult queueProcessAsyncResult;
        private void MustProcessQueue(ConcurrentQueueEx<NCounterCollection> queueParam)
        {
            // Each dequeue is given a 10-second timeout, and its callback hands the collection to
            // the sender. Each call overwrites queueProcessAsyncResult, so stopping waits only on
            // the latest one.
            queueProcessAsyncResult = queueParam.DequeueAsync(TimeSpan.FromSeconds(10),
                                                (queueResult) =>
                                                {
                                                    var cc = queueResult.Dequeued;
                                                    SendCounterRawDatas(cc);
                                                },
                                                null);
        }


        private void ProcessSleep()
        {
            Thread.Sleep(TimeSpan.FromMilliseconds(750));
        }

        #endregion Queue Solving Methods

        #region External Methods

        /// <summary>
        /// Tries to compute the number of all NCounterItem instances that have data(any types of values included) in a queue
        /// </summary>
        /// <param name="queueParam">A ConcurrentQueue instance</param>
        private Int32 CalculateNrOfCounterItems(ConcurrentQueueEx<NCounterCollection> queueParam)
        {
            Int32 result = 0;
            foreach (NCounterCollection ncc in queueParam)
            {
                result += ncc.Count();
            }

            return result;
        }

        /// <summary>
        /// Sends all registered counter info to the monitoring server
        /// </summary>
        private void SendCounterRawDatas(INCounterCollection rawDatas)
        {
            try
            {
                // Collections dequeued after Stop are dropped rather than sent.
                if (!isStarted) return;

                var metaData = new HealthMetaData(provider, rawDatas, provider.Durable, provider.HealthLogPath);

                sender.TryToSendMessage(metaData);
            }
            catch (Exception ex)
            {
                NTrace.Instance().Error(HealthResources.ErrorSendingHealthData.Translate(), ex);
            }
        }

        #endregion External Methods


        #region Public methods


        /// <summary>
        /// Pops a INCounterCollection instance to the queue and increases the current size of the queue
        /// </summary>
        /// <param name="argsObject">Collected info from INInfoProvider raw datas</param>
        public void EnqueueHealthInfo(INCounterCollection argsObject)
        {
            // Rejects the item once the queue already holds TempQueueSize entries; the exception
            // reaches the caller.
            if (queue.Assigned() && provider.TempQueueSize <= queue.Count)
                throw new NHealthMonitorAnalyzerException(HealthResources.QueueIsFull.Translate(provider.TempQueueSize).Value);

            if (queue.NotAssigned())
                InitializeProcesses();

            queue.Enqueue(argsObject);
            // Grows the cache size by the items of the new collection only.
            queue.IncreaseCacheSizeBy(argsObject.Count());
        }

        #endregion Public methods

        #region Dispose

        private Boolean isDisposed;
        private Boolean isStarted;

        public void Start()
        {
            // isStarted is set before the processing task starts, so its loop does not end at
            // once; the queue is made before that task.
            isStarted = true;

            InitializeProcesses();
        }

        public void Stop(bool forceToClear = false)
        {
            // The loop is stopped first, so it never meets a null queue.
            TryStopQueueProcessing();

            // Only Dispose passes true, dropping the queued collections.
            if (forceToClear)
                queue = null;

            isStarted = false;
        }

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
        ~NHealthMonitorAnalyzer()
        {
            Internal_Dispose();
        }

        /// <summary>
        /// Disposes the object in actual state
        /// </summary>
        private void Internal_Dispose()
        {
            // Makes Dispose and the finalizer run the stop at most once.
            if (isDisposed) return;
            {
                Stop(true);
                isDisposed = true;
            }
        }

        #endregion
    }
}
