/*
 * Callback signature with no parameters and no return value, so listeners receive only the
 * notification itself.
 */
namespace NamedPipeWrapper.Threading
{
    internal delegate void WorkerSucceededEventHandler();
}
