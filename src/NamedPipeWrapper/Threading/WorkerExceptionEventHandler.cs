/*
 * Callback signature in the threading namespace that gives listeners a single Exception and
 * returns nothing.
 */
namespace NamedPipeWrapper.Threading
{
    using System;

    internal delegate void WorkerExceptionEventHandler(Exception exception);
}
