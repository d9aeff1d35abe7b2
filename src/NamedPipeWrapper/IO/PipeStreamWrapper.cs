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

    /// <summary>
    /// Wrapper for a pipe stream that reads TRead and writes TWrite messages.
    /// </summary>
    internal class PipeStreamWrapper<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        private readonly PipeStringReader<TRead> _reader;
        private readonly PipeStringWriter<TWrite> _writer;

        public PipeStreamWrapper(PipeStream stream)
        {
            BaseStream = stream;
            _reader = new PipeStringReader<TRead>(stream);
            _writer = new PipeStringWriter<TWrite>(stream);
        }

        public PipeStream BaseStream { get; private set; }

        /// <summary>
        /// False once the stream is closed or the reader has met its end.
        /// </summary>
        public bool IsConnected
        {
            get { return BaseStream.IsConnected && _reader.IsConnected; }
        }

        public TRead ReadObject()
        {
            return _reader.ReadObject();
        }

        public void WriteObject(TWrite obj)
        {
            _writer.WriteObject(obj);
        }

        public void Close()
        {
            BaseStream.Close();
        }
    }
}
