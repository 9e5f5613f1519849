/*
 * Owns a buffer returned by a NetApi call and frees it when disposed.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace MELRERO.Core.Win32
{
    internal sealed class SafeNetApiBufferHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal SafeNetApiBufferHandle(IntPtr buffer) : base(true)
        {
            SetHandle(buffer);
        }

        public string ToStringUnicode()
        {
            return IsInvalid ? null : Marshal.PtrToStringUni(handle);
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
