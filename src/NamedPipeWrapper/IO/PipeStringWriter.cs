namespace NamedPipeWrapper.IO
{
    using Newtonsoft.Json;
    using System;
    using System.IO.Pipes;
    using System.Text;

    /// <summary>
    /// Simple string pipe writer implementation.
    /// </summary>
    /// <typeparam name="T">Type of the object to be written in the stream.</typeparam>
    internal class PipeStringWriter<T> where T : class
    {
        public PipeStream BaseStream { get; private set; }
        private UnicodeEncoding streamEncoding;
        private bool useJSonConversion;
    
        /// <summary>
        /// Initializes an instance of the object that will be trying to determine wheather a
        /// string variable or serializable type variable is beninng processed.
        /// </summary>
        public PipeStringWriter()
        {
            // Same string-or-JSON rule as PipeStringReader.
            useJSonConversion = typeof(T) != typeof(string);
        }

        /// <summary>
        /// Constructs this instance of the object.
        /// </summary>
        /// <param name="stream">Pipe stream instance.</param>
        public PipeStringWriter(PipeStream stream)
        {
            BaseStream = stream;
            streamEncoding = new UnicodeEncoding();
            useJSonConversion = typeof(T) != typeof(string);
        }

        /// <summary>
        /// Writes string in the declared pipe stream.
        /// </summary>
        /// <param name="outString"> string to be written in the stream.</param>
        /// <returns>Returns number of bytes of the encoded string plus the two length bytes.</returns>
        public int WriteString(string outString)
        {
            // GetBytes produces UTF-16 without a byte order mark, which is what the reader
            // decodes.
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The two-byte header can express at most 65535, so a longer string is refused before
            // anything is written, rather than cut into text the reader cannot decode.
            if (len > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("outString", String.Format("The string encodes to {0} bytes; a frame holds at most {1}.", len, UInt16.MaxValue));
            }
            // High byte first, then low byte; for example, 300 is written as 1 then 44.
            BaseStream.WriteByte((byte)(len / 256));
            BaseStream.WriteByte((byte)(len & 255));
            BaseStream.Write(outBuffer, 0, len);
            // Flush so the frame reaches the reader without waiting for further writes.
            BaseStream.Flush();

            // For example, "Hi" encodes to 4 bytes, so 6 is returned.
            return outBuffer.Length + 2;
        }

        /// <summary>
        /// Writes the serializable object in the pipe stream.
        /// </summary>
        /// <param name="obj">Object to be written in the stream.</param>
        public void WriteObject(T obj)
        {
            // A string is sent raw; any other object is serialized to JSON first.
            var jsonStr = useJSonConversion ? JsonConvert.SerializeObject(obj) : obj.ToString();
            WriteString(jsonStr);
        }

        /// <summary>
        /// Locks as long as the current stream is beining drained.
        /// </summary>
        public void WaitForPipeDrain()
        {
            BaseStream.WaitForPipeDrain();
        }

    }
}
