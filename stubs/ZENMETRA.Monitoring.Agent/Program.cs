// Stand-in for the monitoring agent service, the program at the other end of ZENMETRA.Health's
// pipe: not the real agent. It listens on the pipe named by the ZENMETRA.Health assembly's public
// key token, takes one client at a time and writes each message it reads on a line of its
// standard output, until it is ended.
namespace ZENMETRA.Monitoring.Agent
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using ZENMETRA.Common.Utils.Extensions;
    using ZENMETRA.Health;

    public static class AgentFrames
    {
        /// <summary>
        /// Reads one frame: two length bytes, high byte first, then that many bytes of UTF-16
        /// text. Null when the stream ends.
        /// </summary>
        public static string ReadFrame(Stream stream)
        {
            var header = ReadBytes(stream, 2);
            var body = header == null ? null : ReadBytes(stream, header[0] * 256 + header[1]);
            return body == null ? null : Encoding.Unicode.GetString(body);
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int offset = 0, read; offset < count; offset += read)
            {
                read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                    return null;
            }
            return buffer;
        }
    }

    internal static class Program
    {
        private static void Main()
        {
            var pipeName = typeof(NHealthMonitor).Assembly.GetPublicKeyTokenStr();
            Console.WriteLine("Agent listening on pipe " + pipeName);

            while (true)
            {
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    pipe.WaitForConnection();
                    Console.WriteLine("Client connected");

                    for (var message = AgentFrames.ReadFrame(pipe); message != null; message = AgentFrames.ReadFrame(pipe))
                        Console.WriteLine(message);

                    Console.WriteLine("Client gone");
                }
            }
        }
    }
}
