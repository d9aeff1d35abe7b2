/*
 * Builds client pipe connections, numbering them in order and naming each after its number.
 */
using System.IO.Pipes;

namespace NamedPipeWrapper
{
    /// <summary>
    /// Client connection factory.
    /// </summary>
    internal static class ConnectionFactory
    {
        private static int _lastId;

        public static NamedPipeConnection<TRead, TWrite> CreateConnection<TRead, TWrite>(PipeStream pipeStream)
            where TRead : class
            where TWrite : class
        {
            // The name reads the field after the increment, so the first call gives ID 1 and name
            // "Client 1".
            return new NamedPipeConnection<TRead, TWrite>(++_lastId, "Client " + _lastId, pipeStream);
        }
    }
}
