namespace NamedPipeWrapper
{
    using NamedPipeWrapper.IO;
    using System;
    using System.IO.Pipes;
    using System.Threading;

    /// <summary>
    /// Client factory.
    /// </summary>
    internal static class PipeClientFactory
    {
        /// <summary>
        /// Constructs a NamedPipeClientStream that can communicate with a
        /// NamedPipeServerStream of the specified name and wraps it in a
        /// PipeStreamWrapper so it can be easily by sending/receiving
        /// custom objects.
        /// </summary>
        /// <typeparam name="TRead">Type of object expecting to read.</typeparam>
        /// <typeparam name="TWrite">Type of object expecting to write.</typeparam>
        /// <param name="pipeName">Server name of the server.</param>
        /// <returns>Returns the constructed wrapper.</returns>
        public static PipeStreamWrapper<TRead, TWrite> Connect<TRead, TWrite>(string pipeName)
            where TRead : class
            where TWrite : class
        {            
            // Blocks until the pipe connects, because CreateAndConnectPipe retries without limit.
            return new PipeStreamWrapper<TRead, TWrite>(CreateAndConnectPipe(pipeName));
        }

        /// <summary>
        /// Creates and connects the named pipe.
        /// </summary>
        /// <param name="pipeName">Named pipe name.</param>
        /// <returns>Returns an instance of the NamedPipeClientStream.</returns>
        public static NamedPipeClientStream CreateAndConnectPipe(string pipeName)
        {
            // One stream object is reused for every connection attempt.
            var pipeClient = CreatePipe(pipeName);

            // There is no retry limit: this returns only after a successful connect, so the caller
            // blocks while no server is listening.
            while (true)
            {
                try
                {
                    // The short 100 ms timeout keeps each attempt brief; a failed attempt falls
                    // through to the back-off sleeps.
                    pipeClient.Connect(timeout: 100);

                    // Sleep half a second to avoid race condition
                    Thread.Sleep(500);

                    return pipeClient;
                }
                catch (Exception) 
                {
                    // Might have hit the timeout.
                    Thread.Sleep(1500);
                }

                // This is reached only after a failed attempt. Together with the sleep in the
                // catch, retries come about every 2.1 s (0.1 + 1.5 + 0.5).
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Creates the named pipe given the client flow and the pipe options.
        /// </summary>
        /// <param name="pipeName">Name of the pipe to be created.</param>
        /// <returns>Returns the constructed client object of type NamedPipeClientStream.</returns>
        private static NamedPipeClientStream CreatePipe(string pipeName)
        {
            // InOut is needed because the same pipe carries messages in both directions.
            return new NamedPipeClientStream(
                ".", // "." means the local machine
                pipeName, 
                PipeDirection.InOut, 
                PipeOptions.WriteThrough | PipeOptions.Asynchronous);
        }
    }
}
