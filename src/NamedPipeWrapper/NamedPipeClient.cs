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
}
