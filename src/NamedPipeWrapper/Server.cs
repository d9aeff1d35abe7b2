/*
 * Serves one client at a time on a named pipe, from a background worker. ListenSync creates a
 * pipe, wraps it in a connection and forwards the connection's messages and disconnection to the
 * server's events. It then blocks until that connection reports Disconnected before listening
 * again. _connection holds the latest connection, so PushMessage and Stop can reach it from other
 * threads. Stop clears the run flag and closes the current connection.
 */
namespace NamedPipeWrapper
{
    using NamedPipeWrapper.Threading;
    using System;
    using System.Threading;

    /// <summary>
    /// Named pipe server that serves one client at a time. It runs on Windows only, because
    /// PipeServerFactory secures the pipe with a PipeSecurity.
    /// </summary>
    internal class Server<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        private readonly string _pipeName;
        private NamedPipeConnection<TRead, TWrite> _connection;
        /// <summary>
        /// Volatile, so a Stop on another thread is seen by the listening loop.
        /// </summary>
        private volatile bool _shouldKeepRunning;

        public event ConnectionEventHandler<TRead, TWrite> ClientConnected;

        public event ConnectionMessageEventHandler<TRead, TWrite> ClientMessage;

        public event ConnectionEventHandler<TRead, TWrite> ClientDisconnected;

        public event PipeExceptionEventHandler Error;

        public Server(string pipeName)
        {
            _pipeName = pipeName;
        }

        public void Start()
        {
            _shouldKeepRunning = true;
            var worker = new Worker();
            // An exception from ListenSync ends listening for good. It is only reported through
            // Error and the loop is not restarted.
            worker.Error += exception => { if (Error != null) Error(exception); };
            worker.DoWork(ListenSync);
        }

        public void PushMessage(TWrite message)
        {
            // The local copy keeps the check and the call on the same connection even if the
            // listener swaps _connection meanwhile.
            var connection = _connection;
            if (connection != null && connection.IsConnected)
                connection.PushMessage(message);
        }

        /// <summary>
        /// Closes the client's connection; a listener still waiting for a client ends when one
        /// comes.
        /// </summary>
        public void Stop()
        {
            _shouldKeepRunning = false;
            var connection = _connection;
            if (connection != null)
                connection.Close();
        }

        private void ListenSync()
        {
            while (_shouldKeepRunning)
            {
                var pipe = PipeServerFactory.CreateAndConnectPipe(_pipeName);
                // This check covers a Stop that arrived while the pipe was being created or
                // connected. The new pipe is then disposed instead of served.
                if (!_shouldKeepRunning)
                {
                    pipe.Dispose();
                    return;
                }

                // The Disconnected handler sets gone, and the Wait below holds this thread on the
                // current client until then. The event is disposed only after the wait.
                using (var gone = new ManualResetEventSlim())
                {
                    var connection = ConnectionFactory.CreateConnection<TRead, TWrite>(pipe);
                    connection.ReceiveMessage += (conn, message) => { if (ClientMessage != null) ClientMessage(conn, message); };
                    connection.Disconnected += conn =>
                    {
                        if (ClientDisconnected != null)
                            ClientDisconnected(conn);
                        gone.Set();
                    };
                    // Set before Open, so PushMessage can reach the connection as soon as reading
                    // starts. After a disconnect it is left in place, and the IsConnected check in
                    // PushMessage skips it.
                    _connection = connection;
                    connection.Open();

                    // Raised after Open, so a ClientMessage can arrive before ClientConnected.
                    if (ClientConnected != null)
                        ClientConnected(connection);

                    gone.Wait();
                }
            }
        }
    }
}
