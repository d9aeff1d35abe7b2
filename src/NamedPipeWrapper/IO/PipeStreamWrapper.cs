namespace NamedPipeWrapper.IO {
    using System;
    using System.IO.Pipes;

    /// <summary>
    /// Wrapper for the NamedPipeClientStream or NamedPipeServerStream
    /// for messages of type TReadWrite.
    /// </summary>
    /// <typeparam name="TReadWrite">Type of messages that will be passed back and forth.</typeparam>
    internal class PipeStreamWrapper<TReadWrite> : PipeStreamWrapper<TReadWrite, TReadWrite> where TReadWrite : class {
        /// <summary>
        /// Shorthand for a wrapper that reads and writes the same message type.
        /// </summary>
        public PipeStreamWrapper(PipeStream stream) : base(stream) { }
    }
}
