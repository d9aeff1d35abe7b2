/*
 * Callback signature that takes the affected NamedPipeConnection; its read and write message types
 * must both be classes.
 */
namespace NamedPipeWrapper
{
    internal delegate void ConnectionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection)
        where TRead : class
        where TWrite : class;
}
