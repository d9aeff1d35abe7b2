/*
 * Runs one action on a new background thread and reports how it ended: Error with the exception if
 * the action throws, otherwise Succeeded. Each run raises at most one of them, on that thread.
 */
namespace NamedPipeWrapper.Threading
{
    using System;
    using System.Threading;

    /// <summary>
    /// Runs an action on a background thread and reports how it ended.
    /// </summary>
    internal class Worker
    {
        public event WorkerSucceededEventHandler Succeeded;

        public event WorkerExceptionEventHandler Error;

        public void DoWork(Action action)
        {
            // A background thread does not keep the process alive when it exits.
            new Thread(() => Run(action)) { IsBackground = true }.Start();
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                if (Error != null)
                    Error(exception);
                return;
            }

            if (Succeeded != null)
                Succeeded();
        }
    }
}
