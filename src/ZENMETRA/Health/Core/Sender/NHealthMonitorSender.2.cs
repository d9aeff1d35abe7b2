/*
 * Queues health metadata and sends it to the background service from a worker task, one message at
 * a time over the pipe client. Start must come first: it makes the queue, sized by TempQueueSize
 * and kept at HealthLogPath when Durable is set. Until then, enqueue calls drop their input. Each
 * enqueue callback starts a worker when none is alive, and an Interlocked flag lets only one
 * worker run the loop. A message leaves the queue only after the client accepts it, and Stop waits
 * for the worker before the queue is disposed.
 */
using ZENMETRA.Common.Types.Patterns;
using ZENMETRA.Common.Utils.Collections;
using ZENMETRA.Common.Utils.Diagnostics.Tracing;
using ZENMETRA.Common.Utils.Extensions;
using ZENMETRA.Health.Interfaces;
using ZENMETRA.Health.Resource;
using ZENMETRA.Health.Types.Exceptions;
using ZENMETRA.Monitoring.Types.Model;
using System;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ZENMETRA.Health.Core.Sender
{
    internal class NHealthMonitorSender : IDisposable
    {
        private NHealthMonitorMessageClient client;

        private Int32 fSendingIsRunning;
        private CancellationTokenSource sendingCancel;

        private NHealthMonitorArtifactSender artifactSender;

        private Task sendingTask;
        /// <summary>
        /// True when there is no sending task or the last one has ended in any way, so a new worker
        /// may be started.
        /// </summary>
        private Boolean mustSendingIsRunning
        {
            get
            {
                return sendingTask.NotAssigned() || sendingTask.IsCompleted || sendingTask.IsCanceled || sendingTask.IsFaulted;
            }
        }

        private Boolean mustIntializeClient
        {
            get
            {
                return client.NotAssigned();
            }
        }


        public NHealthMonitorSender(INHealthProvider provider)
        {
            this.provider = provider;

            this.artifactSender = new NHealthMonitorArtifactSender(provider);
        }


        #region Sending Data Methods

        private void entryPoint()
        {
            // A second worker returns before the try, so its finally does not clear the flag of
            // the worker that runs.
            if (Interlocked.CompareExchange(ref fSendingIsRunning, 1, 0) == 1)
                return;

            try
            {
                while (isStarted)
                {
                    // With an empty queue the worker ends on cancellation; otherwise it checks the
                    // queue again every 15 seconds.
                    if (queue.IsEmpty)
                    {
                        if (sendingCancel.IsCancellationRequested ||
                            (sendingAsyncResult.Assigned() && sendingAsyncResult.AsyncWaitHandle.WaitOne(0)))
                            return;

                        ProcessSleep(15000);
                        continue;
                    }


                    if (mustIntializeClient)
                    {
                        // If the client cannot start, the worker ends with its messages still
                        // queued, and the next enqueue callback starts a new worker.
                        if (IntializeClient() == false)
                            return;
                    }

                    while (queue.IsEmpty == false)
                    {
                        // The send runs before the cancel check, so a cancelled worker still sends
                        // one message on each pass. A failed send leaves the head message in
                        // place, and the outer loop tries it again.
                        if (SendBufferedMessage() == false || sendingCancel.IsCancellationRequested) break;
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.Instance().Error(ex);
            }
            finally
            {
                // The client is stopped only when the sender itself was stopped, not when the loop
                // ends for another reason, and only when it was ever made.
                if (isStarted == false && client.Assigned())
                    client.Stop();

                Interlocked.CompareExchange(ref fSendingIsRunning, 0, 1);
            }
        }

        private IAsyncResult sendingAsyncResult;

        private Boolean IntializeClient()
        {
            NTrace.Instance().Info(HealthResources.InitializeSendingMessageClient.Translate());

            if (client.NotAssigned())
            {
                client = new NHealthMonitorMessageClient();
            }

            client.Start();
            return client.IsStarted();
        }

        private bool RegistrationProcess()
        {
            // DoRegister runs only when IsRegistered reports false.
            if (this.artifactSender.IsRegistered())
                return true;

            return this.artifactSender.DoRegister();
        }

        private bool SendBufferedMessage()
        {
            // The head is only peeked here. The TryDequeue in RemoveTopMostMessage is the only
            // removal in this class, and the flag allows a single worker, so that call removes the
            // item peeked here.
            var item = queue.Peek();
            var message = item.Args.QueueBox.HMessage;

            // The throw reaches the worker's catch and ends the worker, and the message stays
            // queued.
            if (RegistrationProcess() == false)
                throw new NHealthMonitorSenderException(HealthResources.MonitorWebServiceCannotBeReachedYet.Translate().Value);

            if (client.SendMessage(message.Serialize2JSon()))
            {
                RemoveTopMostMessage();
                return true;
            }

            return false;
        }

        private void RemoveTopMostMessage()
        {
            queue.TryDequeue();
        }

        /// <summary>
        /// Sleeps the current thread as the time it defined in milliseconds
        /// </summary>
        /// <param name="durationInMS">Time in milliseconds which freezes the current thread (default value: 5000 ms)</param>
        private void ProcessSleep(Int32 durationInMS = 5000)
        {
            Thread.Sleep(durationInMS);
        }
        #endregion Sending Data Methods

        #region Fields

        private INHealthProvider provider;
        private ConcurrentQueueEx<HealthMetaData> queue;

        #endregion Fields

        public Boolean IsRegistered()
        {
            return artifactSender.IsRegistered();
        }

        public Boolean DoRegister()
        {
            return artifactSender.DoRegister();
        }

        public void EnqueueMessage(HealthMetaData metadata)
        {
            if (this.queue.NotAssigned())
                return;

            this.queue.EnqueueWithEvent(metadata, (queueResult) =>
            {
                // A worker is started only when none is alive; a running worker picks up the new
                // item on its next pass.
                if (mustSendingIsRunning)
                    sendingTask = Task.Factory.StartNew(entryPoint);
            });
        }

        public void TryToSendMessage(HealthMetaData metadata)
        {
            if (this.queue.NotAssigned())
                return;

            this.queue.SendWithEvent(metadata, (queueResult) =>
            {
                if (mustSendingIsRunning)
                    sendingTask = Task.Factory.StartNew(entryPoint);
            });
        }

        public Boolean isStarted { get; private set; }

        /// <summary>
        /// Starts target thread which should perform continuously
        /// </summary>
        public void Start()
        {
            // isStarted is set before any worker can start, because the worker loop runs only
            // while it is true. A new token source on each Start lets a stopped sender start
            // again.
            isStarted = true;
            sendingCancel = new CancellationTokenSource();

            if (queue.NotAssigned())
                queue = new ConcurrentQueueEx<HealthMetaData>(provider.TempQueueSize, provider.Durable, provider.Durable == true ? provider.HealthLogPath : null);
        }

        public void Stop(bool forceToClear = false)
        {
            // The worker is stopped and awaited first, so it never meets a disposed queue.
            TryStopMessageSending();

            // The queue is disposed and dropped, so enqueues are ignored until Start makes a new
            // one. The task is cleared so the next enqueue can start a fresh worker.
            if (forceToClear)
            {
                if (queue.Assigned())
                {
                    queue.Dispose();
                    queue = null;
                }

                sendingTask = null;
            }

            isStarted = false;
        }



        #region Methods

        private void TryStopMessageSending()
        {
            if (sendingTask.NotAssigned())
                return;

            try
            {
                // Cancelling and checking repeat until the running flag reads 0, so this returns
                // only after the worker's finally has run. Errors are swallowed so the client
                // below is still stopped.
                do
                {
                    new Task[] { sendingTask }.HandleTaskCancellation(sendingCancel);

                    if (sendingAsyncResult.Assigned() && !sendingAsyncResult.IsCompleted)
                        sendingAsyncResult.AsyncWaitHandle.WaitOne();

                } while (Interlocked.CompareExchange(ref fSendingIsRunning, 0, 0) == 1);
            }
            catch { }

            try { if (client.Assigned()) client.Stop(); }
            catch { }
        }

        #endregion Methods


        #region Dispose

        private Boolean isDisposed;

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
        ~NHealthMonitorSender()
        {
            Internal_Dispose();
        }

        /// <summary>
        /// Disposes the object in actual state
        /// </summary>
        private void Internal_Dispose()
        {
            // Dispose and the finalizer both end up here; the flag makes the forced Stop run only
            // once.
            if (isDisposed) return;
            {
                Stop(true);
                isDisposed = true;
            }
        }

        #endregion
    }
}
