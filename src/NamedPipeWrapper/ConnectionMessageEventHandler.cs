/*
 * Callback signature that hands over a TRead-typed message along with the NamedPipeConnection it
 * belongs to.
 */
namespace NamedPipeWrapper
{
    internal delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, TRead message)
        where TRead : class
        where TWrite : class;
}
