/*
 * Callback signature that passes an Exception together with the NamedPipeConnection it is reported
 * for.
 */
namespace NamedPipeWrapper
{
    using System;

    internal delegate void ConnectionExceptionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, Exception exception)
        where TRead : class
        where TWrite : class;
}
