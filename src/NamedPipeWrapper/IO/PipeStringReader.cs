namespace NamedPipeWrapper.IO
{
    using Newtonsoft.Json;
    using System.IO.Pipes;
    using System.Text;

    /// <summary>
    /// Generic stream reader implementation, that determines wheather the underlying
    /// datastream object is a string or an object and acts accordingly.
    /// </summary>
    /// <typeparam name="T">Datatype of the object.</typeparam>
    internal class PipeStringReader<T> where T : class
    {
        public PipeStream BaseStream { get; private set; } 
        private UnicodeEncoding streamEncoding;
        private bool useJSonConversion;
        public bool IsConnected { get; private set; }

        /// <summary>
        /// The constructor function of the class.
        /// </summary>
        /// <param name="stream">Named pipe stream object.</param>
        public PipeStringReader(PipeStream stream)
        {
            BaseStream = stream;
            IsConnected = stream.IsConnected;
            streamEncoding = new UnicodeEncoding();
            // A string is sent as it is; every other T travels as JSON.
            useJSonConversion = typeof(T) != typeof(string);
        }

        /// <summary>
        /// Reads string from the incoming stream.
        /// </summary>
        /// <param name="len">Number of bytes to be read.</param>
        /// <returns>Returns the string.</returns>
        public string ReadString(int len)
        {
            // A pipe read can return fewer bytes than requested, so the loop continues until len
            // bytes arrive or the stream ends.
            byte[] inBuffer = new byte[len];
            int offset = 0;
            while (offset < len)
            {
                int read = BaseStream.Read(inBuffer, offset, len - offset);
                if (read <= 0)
                {
                    // On end of stream, the rest of the buffer stays zero-filled.
                    break;
                }
                offset += read;
            }

            // The text is UTF-16, matching the writer's UnicodeEncoding.
            var res = streamEncoding.GetString(inBuffer);
            // Zero characters left by an early end become spaces, which JSON parsing treats as
            // whitespace.
            return res.Replace('\0', ' ');
        }

        /// <summary>
        /// Reads an instance from the incoming stream.
        /// </summary>
        /// <returns>Returns the object of type T that is read.</returns>
        public T ReadObject()
        {
            // A zero length comes from end of stream or from an empty message, and yields null.
            int len = ReadLength();
            if (len == 0)
            {
                return default(T);                
            }

            var str = ReadString(len);
            if (!useJSonConversion)
            {
                return str as T;
            }

            return JsonConvert.DeserializeObject<T>(str);
        }

        /// <summary>
        /// Reads the buffer length of the incoming stream.
        /// </summary>
        /// <returns>Returns the length in bytes, or 0 if the stream has ended.</returns>
        private int ReadLength()
        {
            // The length uses two bytes, high byte first; for example, bytes 1 and 44 give 300.
            // ReadByte returns -1 at end of stream, which makes len negative.
            int len = BaseStream.ReadByte() * 256;
            if (len < 0)
            {
                // Marks the reader as disconnected so callers can stop reading.
                IsConnected = false;
                return 0;
            }
            len += BaseStream.ReadByte();
            return len;
        }
    }
}
