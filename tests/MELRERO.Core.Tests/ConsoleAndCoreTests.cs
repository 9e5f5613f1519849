/*
 * Unit tests for the console screen helpers, the bounded message spool and several core utilities,
 * checked through their visible results. The core utilities are the Begin/End async result, change
 * notification, generic event arguments, reflected property access, a property bag and a
 * self-zeroing byte array. Each fact builds its own objects, so the tests share no state.
 */
using System;
using System.Threading;
using MELRERO.Core.Cli;
using MELRERO.Core.Security;
using Xunit;

namespace MELRERO.Core.Tests
{
#pragma warning disable CS0618 // AsyncResult is marked obsolete (Begin/End pattern)
    public class ConsoleUITests
    {
        /// <summary>
        /// Run walks percent through 0, 50 and 100, so each render call runs three times while the
        /// message lists grow.
        /// </summary>
        private sealed class ProgressScreen : ConsoleUI
        {
            public void Run()
            {
                ConsoleUIBanner = "test";
                for (int percent = 0; percent <= 100; percent += 50)
                {
                    AddMessage("step " + percent);
                    AddErrorMessage("warning " + percent);
                    Render();
                    RenderCurrentTask("task " + percent);
                    RenderProgress(percent);
                    RenderStatus("status");
                }
            }
        }

        [Fact]
        public void ProgressScreenRunsWithRedirectedOutput()
        {
            // The test passes as long as no render call throws while the test runner has
            // redirected console output.
            new ProgressScreen().Run();
        }

        [Fact]
        public void SpoolKeepsNewestMessagesUpToCapacity()
        {
            var spool = new OutputMessageSpool(3);
            for (int i = 1; i <= 5; i++)
            {
                // Only the fifth message is an error, which lets the last assertion show that
                // index 0 holds the newest entry.
                spool.Add(new OutputMessage("m" + i, i == 5));
            }
            // With capacity 3 and five adds, m1 and m2 are dropped and the rest come back newest
            // first.
            Assert.Equal(new[] { "m5", "m4", "m3" }, new[] { spool.Messages[0].Message, spool.Messages[1].Message, spool.Messages[2].Message });
            Assert.Equal(3, spool.Messages.Count);
            Assert.True(spool.Messages[0].IsError);
        }
    }

    public class CoreTests
    {
        [Fact]
        public void AsyncResultCompletesThroughCallbackAndWrappedState()
        {
            var done = new ManualResetEventSlim();
            IAsyncResult seen = null;
            Func<AsyncCallback, object, IAsyncResult> begin = (callback, state) =>
            {
                var inner = new AsyncResult<int>(callback, state);
                // Completion happens on a pool thread, so the callback runs later and the test has
                // to wait on the event.
                ThreadPool.QueueUserWorkItem(_ => inner.SetAsCompleted(42, false));
                return inner;
            };
            // The callback is expected to see the caller's state as AsyncState, while "extra"
            // travels inside the wrapped state.
            AsyncState.Wrap("extra", begin, r => { seen = r; done.Set(); }, "caller state");
            Assert.True(done.Wait(5000));
            Assert.Equal("caller state", seen.AsyncState);
            // Unwrap returns the extra value and, through the ref, replaces seen with the inner
            // result. That is why the cast to AsyncResult<int> below works, and why the AsyncState
            // check has to come first.
            Assert.Equal("extra", AsyncState.Unwrap<string>(ref seen));
            Assert.Equal(42, ((AsyncResult<int>)seen).EndInvoke());
        }

        [Fact]
        public void AsyncResultEndsOnceRethrowsAndRefusesHandleWithCallback()
        {
            var plain = new AsyncResult<string>(null, null);
            plain.SetAsCompleted("x", true);
            Assert.True(plain.AsyncWaitHandle.WaitOne(0));
            Assert.Equal("x", plain.EndInvoke());
            // A second EndInvoke on the same result is expected to throw.
            Assert.Throws<InvalidOperationException>(() => plain.EndInvoke());

            var failed = new AsyncResult(null, null);
            failed.SetAsCompleted(new TimeoutException(), false);
            // An exception given to SetAsCompleted is rethrown by EndInvoke with its own type.
            Assert.Throws<TimeoutException>(() => failed.EndInvoke());

            // Reading the wait handle of a result created with a callback is expected to throw.
            Assert.Throws<InvalidOperationException>(() => new AsyncResult(r => { }, null).AsyncWaitHandle);
        }

        [Fact]
        public void ChangeNoticeEventArgsPropertiesAndZeroing()
        {
            var notify = new NotifyChanged<string>("a");
            int raised = 0;
            notify.StateChanged += (s, e) => raised++;
            string same = notify.State;
            // Assigning the current value must not raise, so raised is 1 only because of the
            // change to "b".
            notify.State = same;
            notify.State = "b";
            Assert.Equal(1, raised);
            // With RaiseAsync on, handlers may run on other threads, so the countdown of 2 waits
            // with a timeout until both new handlers have signalled.
            var both = new CountdownEvent(2);
            notify.RaiseAsync = true;
            notify.StateChanged += (s, e) => both.Signal();
            notify.StateChanged += (s, e) => both.Signal();
            notify.State = "c";
            Assert.True(both.Wait(5000));

            var args = GenericEventArgs.Create("x", 2, true);
            Assert.Equal(("x", 2, true), (args.Item1, args.Item2, args.Item3));

            Assert.Equal(5, new FastProperty(typeof(string), "Length").GetValue("hello"));
            Assert.Equal(7, new FastProperty(typeof(DateTime), "Day").GetValue(new DateTime(2020, 1, 7)));
            // An unknown property name fails when the FastProperty is built, not later in
            // GetValue.
            Assert.Throws<ArgumentException>(() => new FastProperty(typeof(string), "Missing"));

            var bag = new PropertyBag { ["n"] = 1 };
            Assert.Equal(1, bag.SelectValue<int>("n"));
            Assert.Equal("d", bag.SelectValue("absent", "d"));
            // An int stored under "n" is not converted to the string default's type, so the
            // mismatch throws instead of returning "d".
            Assert.Throws<InvalidCastException>(() => bag.SelectValue("n", "d"));

            var secret = new ZeroMemoryByteArray(new byte[] { 1, 2, 3 });
            var bytes = secret.Value;
            secret.Dispose();
            // bytes is the same array that Value returned, so Dispose clearing it shows up here as
            // three zero bytes.
            Assert.Equal(new byte[3], bytes);
            Assert.Throws<ObjectDisposedException>(() => secret.Value);
        }
    }
#pragma warning restore CS0618
}
