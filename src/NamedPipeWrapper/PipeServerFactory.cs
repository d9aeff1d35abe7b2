namespace NamedPipeWrapper
{
    using System.IO.Pipes;
    using System.Security.AccessControl;
    using System.Security.Principal;

    internal static class PipeServerFactory
    {
        /// <summary>
        /// Creates a new pipe and wait for the client to connect before returning.
        /// </summary>
        /// <param name="pipeName">Name should be same for all clients of this server.</param>
        public static NamedPipeServerStream CreateAndConnectPipe(string pipeName)
        {
            var pipe = CreatePipe(pipeName);
            // Blocks the calling thread until a client connects, even though the pipe is opened
            // with the Asynchronous option.
            pipe.WaitForConnection();

            return pipe;
        }

        public static NamedPipeServerStream CreatePipe(string pipeName)
        {
            var ps = new PipeSecurity();
            var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            var par = new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow);

            ps.AddAccessRule(par);

            // Only one server instance is allowed, so creating a second pipe with this name while
            // one is open throws.
            return new NamedPipeServerStream(pipeName,
                                             PipeDirection.InOut,
                                             1,
                                             PipeTransmissionMode.Byte,
                                             PipeOptions.Asynchronous | PipeOptions.WriteThrough,
                                             int.MaxValue,
                                             int.MaxValue, ps);
        }
    }
}
