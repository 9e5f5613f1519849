/*
 * The library's trace output: Trace.Out() gives the writer and its levels go to the
 * System.Diagnostics trace listeners.
 */
namespace MELRERO.Core
{
    internal sealed class Trace
    {
        private static readonly Trace _out = new Trace();

        public static Trace Out()
        {
            return _out;
        }

        public void Warning(string format, params object[] args)
        {
            System.Diagnostics.Trace.TraceWarning(format, args);
        }
    }
}
