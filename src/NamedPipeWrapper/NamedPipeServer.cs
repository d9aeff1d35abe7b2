namespace NamedPipeWrapper
{
    using System.IO.Pipes;

    /// <summary>
    /// A Named pipe server accept one client only
    /// </summary>
    /// <typeparam name="TReadWrite">Same type both for reading and writing.</typeparam>
    class NamedPipeServer<TReadWrite> : Server<TReadWrite, TReadWrite>
        where TReadWrite : class
    {
        /// <summary>
        /// Constructor. TReadWrite: Same type both for reading and writing.
        /// </summary>
        /// <param name="pipeName">Name should be same for all clients of this server.</param>
        public NamedPipeServer(string pipeName)
            : base(pipeName)
        {
        }
    }
}
