/*
 * Carries typed messages over one pipe stream. Open starts a background worker running ReadPipe,
 * which reads objects while the stream reports a connection and raises ReceiveMessage for each
 * non-null one. When the loop ends normally, the worker's Succeeded raises Disconnected. If the
 * loop throws, Error is raised first and then Disconnected. Writes from several threads are
 * serialized by _writeLocker.
 */
namespace NamedPipeWrapper
{
    using NamedPipeWrapper.IO;
    using NamedPipeWrapper.Threading;
    using System;
    using System.IO.Pipes;

    /// <summary>
    /// One connection over a pipe stream: a read loop on a worker raises ReceiveMessage per
    /// message and Disconnected when the stream ends or fails.
    /// </summary>
    internal class NamedPipeConnection<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        private readonly PipeStreamWrapper<TRead, TWrite> _streamWrapper;
        private readonly object _writeLocker = new object();

        public readonly int Id;

        public readonly string Name;

        public event ConnectionEventHandler<TRead, TWrite> Disconnected;

        public event ConnectionMessageEventHandler<TRead, TWrite> ReceiveMessage;

        public event ConnectionExceptionEventHandler<TRead, TWrite> Error;

        internal NamedPipeConnection(int id, string name, PipeStream serverStream)
        {
            Id = id;
            Name = name;
            _streamWrapper = new PipeStreamWrapper<TRead, TWrite>(serverStream);
        }

        public bool IsConnected
        {
            get { return _streamWrapper.IsConnected; }
        }

        public void Open()
        {
            var readWorker = new Worker();
            readWorker.Succeeded += OnClosed;
            readWorker.Error += OnReadError;
            // Each call starts another read thread on the same stream.
            readWorker.DoWork(ReadPipe);
        }

        /// <summary>
        /// Writes the message at once; frames of several writers do not mix.
        /// </summary>
        public void PushMessage(TWrite message)
        {
            // The lock makes concurrent callers write whole messages one after another.
            lock (_writeLocker)
                _streamWrapper.WriteObject(message);
        }

        public void Close()
        {
            _streamWrapper.Close();
        }

        private void ReadPipe()
        {
            while (IsConnected)
            {
                var message = _streamWrapper.ReadObject();
                // Null reads are skipped. Handlers run on the read thread, so a slow handler
                // delays the next read.
                if (message != null && ReceiveMessage != null)
                    ReceiveMessage(this, message);
            }
        }

        /// <summary>
        /// Error comes before Disconnected, so listeners learn the cause before the end.
        /// </summary>
        private void OnReadError(Exception exception)
        {
            if (Error != null)
                Error(this, exception);

            OnClosed();
        }

        private void OnClosed()
        {
            if (Disconnected != null)
                Disconnected(this);
        }
    }
}
