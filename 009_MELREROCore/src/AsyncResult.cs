/*
 * Extends the non-generic AsyncResult with a typed result that SetAsCompleted stores and EndInvoke
 * returns after the base EndInvoke.
 */
using System;

namespace MELRERO.Core
{
    [Obsolete("Artifact of Begin/End pattern.")]
    public class AsyncResult<TResult> : AsyncResult
    {
        private TResult _result;

        public AsyncResult(AsyncCallback callback, object asyncState) : base(callback, asyncState) {}

        public new TResult EndInvoke()
        {
            base.EndInvoke();
            return _result;
        }

        public void SetAsCompleted(TResult result, bool completedSynchronously)
        {
            // The result is stored before the base class is told of completion.
            _result = result;
            base.SetAsCompleted(null, completedSynchronously);
        }
    }
}
