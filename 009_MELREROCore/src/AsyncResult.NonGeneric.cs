/*
 * IAsyncResult for a Begin/End pair without a result: SetAsCompleted records the outcome, signals
 * any waiter and calls the callback once; EndInvoke waits for completion, may run only once and
 * rethrows the exception the operation ended with.
 */
using System;
using System.Threading;
using MELRERO.Core.Properties;

namespace MELRERO.Core
{
    [Obsolete("Artifact of Begin/End pattern.")]
    public class AsyncResult : IAsyncResult
    {
        private readonly AsyncCallback _callback;
        private readonly object _asyncState;
        private readonly object _sync = new object();
        private ManualResetEvent _waitHandle;
        private bool _completed;
        private bool _completedSynchronously;
        private bool _ended;
        private Exception _exception;

        public AsyncResult(AsyncCallback callback, object asyncState)
        {
            _callback = callback;
            _asyncState = asyncState;
        }

        public object AsyncState => _asyncState;
        public bool CompletedSynchronously => _completedSynchronously;
        public bool IsCompleted => _completed;

        /// <summary>
        /// A caller that passed a callback learns of completion there, so the handle is refused.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (_callback != null)
                {
                    throw new InvalidOperationException(Resources.AsyncResultNoWaitHandleWhenCallback);
                }
                return GetWaitHandle();
            }
        }

        public void SetAsCompleted(Exception exception, bool completedSynchronously)
        {
            lock (_sync)
            {
                _exception = exception;
                _completedSynchronously = completedSynchronously;
                _completed = true;
                _waitHandle?.Set();
            }
            _callback?.Invoke(this);
        }

        public void EndInvoke()
        {
            lock (_sync)
            {
                if (_ended)
                {
                    throw new InvalidOperationException(Resources.AsyncResultOnlyOnce);
                }
                _ended = true;
            }
            if (!_completed)
            {
                GetWaitHandle().WaitOne();
            }
            _waitHandle?.Close();
            if (_exception != null)
            {
                throw _exception;
            }
        }

        private WaitHandle GetWaitHandle()
        {
            lock (_sync)
            {
                return _waitHandle ?? (_waitHandle = new ManualResetEvent(_completed));
            }
        }
    }
}
