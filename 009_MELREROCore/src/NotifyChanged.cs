/*
 * Holds a reference and raises StateChanged with the new value each time State is set to a
 * different instance, either inline or through each handler's BeginInvoke when RaiseAsync is true.
 */
using System;

namespace MELRERO.Core
{
    public sealed class NotifyChanged<T> where T : class
    {
        private bool _raiseAsync;
        private T _state;

        public NotifyChanged() {}

        public NotifyChanged(bool raiseAsync) : this()
        {
            _raiseAsync = raiseAsync;
        }

        /// <summary>
        /// This constructor leaves RaiseAsync false and raises no event for the initial state.
        /// </summary>
        public NotifyChanged(T state)
        {
            _state = state;
        }

        public event EventHandler<StateChangedEventArgs<T>> StateChanged;

        public bool RaiseAsync
        {
            get => _raiseAsync;
            set => _raiseAsync = value;
        }

        public T State
        {
            get => _state;
            set
            {
                T t = _state;
                // The class constraint makes this a reference comparison, so assigning the same
                // instance again raises nothing.
                if (t != value)
                {
                    _state = value;
                    OnStateChanged(this, new StateChangedEventArgs<T>(_state));
                }
            }
        }

        private void OnStateChanged(object sender, StateChangedEventArgs<T> e)
        {
            if (_raiseAsync)
            {
                foreach (EventHandler<StateChangedEventArgs<T>> handler in StateChanged?.GetInvocationList() ?? new Delegate[0])
                    handler.BeginInvoke(sender, e, null, null);
                return;
            }
            StateChanged?.Invoke(sender, e);
        }
    }
}
