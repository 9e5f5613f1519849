/*
 * Immutable event data carrying the state value that NotifyChanged passes to StateChanged
 * handlers.
 */
using System;

namespace MELRERO.Core
{
    public sealed class StateChangedEventArgs<T> : EventArgs
    {
        private readonly T _state;

        public StateChangedEventArgs(T state)
        {
            _state = state;
        }

        public T State => _state;
    }
}
