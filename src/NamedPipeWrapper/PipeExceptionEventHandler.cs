/*
 * Callback signature that passes just an Exception, with no connection or message argument.
 */
namespace NamedPipeWrapper
{
    using System;

    internal delegate void PipeExceptionEventHandler(Exception exception);
}
