/*
 * Stands in for System.Security.Principal.WindowsIdentity, whose User property Mono 6.8 does not
 * implement. The current Unix user is given the SID Samba maps Unix users to: S-1-22-1-<uid>.
 * Only the members the library calls.
 */
using System.Runtime.InteropServices;

namespace System.Security.Principal
{
    internal sealed class WindowsIdentity : IDisposable
    {
        private WindowsIdentity(SecurityIdentifier user)
        {
            User = user;
        }

        public SecurityIdentifier User { get; }

        public static WindowsIdentity GetCurrent()
        {
            return new WindowsIdentity(new SecurityIdentifier("S-1-22-1-" + getuid()));
        }

        public void Dispose() {}

        [DllImport("libc")]
        private static extern uint getuid();
    }
}
