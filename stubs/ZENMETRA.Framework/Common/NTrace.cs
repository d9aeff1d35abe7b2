// Stand-in for the maker's framework library ZENMETRA.Common: not the real one.
namespace ZENMETRA.Common.Utils.Diagnostics.Tracing
{
    using System;
    using System.Diagnostics;
    using ZENMETRA.Common.Types.Patterns;

    /// <summary>
    /// Writes through System.Diagnostics.Trace, so the host's trace listeners get the messages.
    /// </summary>
    public class NTrace : NSingleton<NTrace>
    {
        public void Info(Lazy<string> message)
        {
            Trace.TraceInformation(message.Value);
        }

        public void Error(Lazy<string> message)
        {
            Trace.TraceError(message.Value);
        }

        public void Error(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }

        public void Error(Lazy<string> message, Exception exception)
        {
            Trace.TraceError(message.Value + Environment.NewLine + exception);
        }
    }
}
