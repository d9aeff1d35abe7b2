namespace NamedPipeWrapper {
    /// <summary>
    /// Wrapper for a named pipe client that reads and writes objects of type TReadWrite.
    /// </summary>
    /// <typeparam name="TReadWrite">Type of messages that will be read and written.</typeparam>
    internal class NamedPipeClient<TReadWrite> : NamedPipeClient<TReadWrite, TReadWrite> where TReadWrite : class {

        /// <summary>
        /// Single-type client: messages read and written share the type TReadWrite.
        /// </summary>
        public NamedPipeClient(string pipeName) : base(pipeName) { }
    }

    /// <summary>
    /// Wrapper for a named pipe client that reads TRead and writes TWrite. Start waits for the
    /// server on a worker; after a disconnect the client connects again until Stop.
    /// </summary>
    internal class NamedPipeClient<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        private readonly string _pipeName;
        private NamedPipeConnection<TRead, TWrite> _connection;
        private volatile bool _closedExplicitly;

        public event ConnectionEventHandler<TRead, TWrite> Disconnected;

        public event PipeExceptionEventHandler Error;

        public NamedPipeClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        public void Start()
        {
            _closedExplicitly = false;
            Listen();
        }

        public bool IsConnected()
        {
            var connection = _connection;
            return connection != null && connection.IsConnected;
        }

        public void PushMessage(TWrite message)
        {
            var connection = _connection;
            if (connection != null)
                connection.PushMessage(message);
        }

        public void Stop()
        {
            _closedExplicitly = true;
            var connection = _connection;
            if (connection != null)
                connection.Close();
        }

        private void Listen()
        {
            var worker = new Threading.Worker();
            worker.Error += OnError;
            worker.DoWork(ListenSync);
        }

        private void ListenSync()
        {
            // Blocks until a server listens on the pipe.
            var pipe = PipeClientFactory.CreateAndConnectPipe(_pipeName);
            if (_closedExplicitly)
            {
                pipe.Dispose();
                return;
            }

            var connection = ConnectionFactory.CreateConnection<TRead, TWrite>(pipe);
            connection.Disconnected += OnDisconnected;
            connection.Error += (conn, exception) => OnError(exception);
            _connection = connection;
            connection.Open();
        }

        private void OnDisconnected(NamedPipeConnection<TRead, TWrite> connection)
        {
            if (Disconnected != null)
                Disconnected(connection);

            if (!_closedExplicitly)
                Listen();
        }

        private void OnError(System.Exception exception)
        {
            // Errors of a connection closed by Stop are expected.
            if (Error != null && !_closedExplicitly)
                Error(exception);
        }
    }
}
