/*
 * Carries extra typed state through a Begin/End asynchronous call while leaving the caller's own
 * callback and asyncState untouched. Each Wrap overload builds an AsyncStateImpl that holds the
 * state and gives the begin method a substitute callback. It then stores the IAsyncResult the
 * begin method returns and hands the wrapper back as the call's IAsyncResult. When the operation
 * completes, the substitute callback records the completed inner result and passes the wrapper to
 * the caller's callback. The End side must call Unwrap first, which returns the state and swaps
 * the ref argument for the inner IAsyncResult that the matching End method expects.
 */
using System;

namespace MELRERO.Core
{
    public static class AsyncState
    {
        /// <summary>
        /// Only an IAsyncResult produced by Wrap with the same TState can be unwrapped; any other
        /// instance fails the cast with InvalidCastException. On return the ref argument holds the
        /// inner result, so the caller passes that, not the wrapper, to the End method.
        /// </summary>
        public static TState Unwrap<TState>(ref IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException(nameof(asyncResult));
            }

            var tr = (AsyncStateImpl<TState>)asyncResult;
            asyncResult = tr.AsyncResult;
            return tr.State;
        }

        /// <summary>
        /// Overload for a begin method that takes only callback and state; the other overloads
        /// differ only in passing one to six arguments ahead of them, in the order given.
        /// </summary>
        public static IAsyncResult Wrap<TState>(
            TState additionalState,
            Func<AsyncCallback, object, IAsyncResult> beginMethod,
            AsyncCallback callback,
            object asyncState)
        {
            if (beginMethod == null)
            {
                throw new ArgumentNullException(nameof(beginMethod));
            }
            var tr = new AsyncStateImpl<TState>(additionalState);
            // The inner tr.Wrap(callback) runs before beginMethod, so the substitute callback is
            // registered even if the operation completes synchronously and calls back before
            // beginMethod returns; the outer Wrap then stores the returned result.
            return tr.Wrap(beginMethod(tr.Wrap(callback), asyncState));
        }

        public static IAsyncResult Wrap<TState, TArg>(
            TState additionalState,
            Func<TArg, AsyncCallback, object, IAsyncResult> beginMethod,
            TArg arg,
            AsyncCallback callback,
            object asyncState)
        {
            if (beginMethod == null)
            {
                throw new ArgumentNullException(nameof(beginMethod));
            }
            var tr = new AsyncStateImpl<TState>(additionalState);
            return tr.Wrap(beginMethod(arg, tr.Wrap(callback), asyncState));
        }

        public static IAsyncResult Wrap<TState, TArg1, TArg2>(
            TState additionalState,
            Func<TArg1, TArg2, AsyncCallback, object, IAsyncResult> beginMethod,
            TArg1 arg1,
            TArg2 arg2,
            AsyncCallback callback,
            object asyncState)
        {
            if (beginMethod == null)
            {
                throw new ArgumentNullException(nameof(beginMethod));
            }
            var tr = new AsyncStateImpl<TState>(additionalState);
            return tr.Wrap(beginMethod(arg1, arg2, tr.Wrap(callback), asyncState));
        }

        public static IAsyncResult Wrap<TState, TArg1, TArg2, TArg3>(
            TState additionalState,
            Func<TArg1, TArg2, TArg3, AsyncCallback, object, IAsyncResult> beginMethod,
            TArg1 arg1,
            TArg2 arg2,
            TArg3 arg3,
            AsyncCallback callback,
            object asyncState)
        {
            if (beginMethod == null)
            {
                throw new ArgumentNullException(nameof(beginMethod));
            }
            var tr = new AsyncStateImpl<TState>(additionalState);
            return tr.Wrap(beginMethod(arg1, arg2, arg3, tr.Wrap(callback), asyncState));
        }

        public static IAsyncResult Wrap<TState, TArg1, TArg2, TArg3, TArg4>(
            TState additionalState,
            Func<TArg1, TArg2, TArg3, TArg4, AsyncCallback, object, IAsyncResult> beginMethod,
            TArg1 arg1,
            TArg2 arg2,
            TArg3 arg3,
            TArg4 arg4,
            AsyncCallback callback,
            object asyncState)
        {
            if (beginMethod == null)
            {
                throw new ArgumentNullException(nameof(beginMethod));
            }
            var tr = new AsyncStateImpl<TState>(additionalState);
            return tr.Wrap(beginMethod(arg1, arg2, arg3, arg4, tr.Wrap(callback), asyncState));
        }

        public static IAsyncResult Wrap<TState, TArg1, TArg2, TArg3, TArg4, TArg5>(
            TState additionalState,
            Func<TArg1, TArg2, TArg3, TArg4, TArg5, AsyncCallback, object, IAsyncResult> beginMethod,
            TArg1 arg1,
            TArg2 arg2,
            TArg3 arg3,
            TArg4 arg4,
            TArg5 arg5,
            AsyncCallback callback,
            object asyncState)
        {
            if (beginMethod == null)
            {
                throw new ArgumentNullException(nameof(beginMethod));
            }
            var tr = new AsyncStateImpl<TState>(additionalState);
            return tr.Wrap(beginMethod(arg1, arg2, arg3, arg4, arg5, tr.Wrap(callback), asyncState));
        }

        public static IAsyncResult Wrap<TState, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>(
            TState additionalState,
            Func<TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, AsyncCallback, object, IAsyncResult> beginMethod,
            TArg1 arg1,
            TArg2 arg2,
            TArg3 arg3,
            TArg4 arg4,
            TArg5 arg5,
            TArg6 arg6,
            AsyncCallback callback,
            object asyncState)
        {
            if (beginMethod == null)
            {
                throw new ArgumentNullException(nameof(beginMethod));
            }
            var tr = new AsyncStateImpl<TState>(additionalState);
            return tr.Wrap(beginMethod(arg1, arg2, arg3, arg4, arg5, arg6, tr.Wrap(callback), asyncState));
        }

        #region Nested Types

        /// <summary>
        /// One object serves as both the IAsyncResult seen by callers and the holder of the extra
        /// state; its IAsyncResult members forward to the inner result, so AsyncState yields the
        /// caller's original asyncState.
        /// </summary>
        private sealed class AsyncStateImpl<TState> : IAsyncResult
        {
            private readonly TState _state;
            private AsyncCallback _asyncCallback;
            private IAsyncResult _asyncResult;

            internal AsyncStateImpl(TState state)
            {
                _state = state;
            }

            internal IAsyncResult AsyncResult => _asyncResult;
            internal TState State => _state;

            #region Implementation of IAsyncResult

            /// <summary>
            /// These forwards need the inner result to be stored first, which Wrap(IAsyncResult)
            /// and the completion callback both do.
            /// </summary>
            public object AsyncState => _asyncResult.AsyncState;
            public System.Threading.WaitHandle AsyncWaitHandle => _asyncResult.AsyncWaitHandle;
            public bool CompletedSynchronously => _asyncResult.CompletedSynchronously;
            public bool IsCompleted => _asyncResult.IsCompleted;

            #endregion

            /// <summary>
            /// A null callback stays null, so the begin method sees no callback and completion is
            /// observed only through the wrapper; otherwise the caller's callback is kept and the
            /// private AsyncCallback method is handed out in its place.
            /// </summary>
            internal AsyncCallback Wrap(AsyncCallback callback)
            {
                if (callback == null)
                {
                    return null;
                }

                _asyncCallback = callback;
                return AsyncCallback;
            }

            internal AsyncStateImpl<TState> Wrap(IAsyncResult asyncResult)
            {
                _asyncResult = asyncResult;
                return this;
            }

            /// <summary>
            /// Storing the completed result before invoking the caller's callback means the wrapper
            /// it receives forwards to that result and Unwrap yields it.
            /// </summary>
            private void AsyncCallback(IAsyncResult asyncResult)
            {
                _asyncResult = asyncResult;
                _asyncCallback(this);
            }
        }

        #endregion
    }
}
