/*
 * Owns a block of unmanaged memory (HGlobal) returned by an encode/decode call; Initialize (from
 * SafeBuffer) sets its length before it is read.
 */
using System;
using System.Runtime.InteropServices;

namespace MELRERO.Core.Win32
{
    internal sealed class SafeHGlobalBuffer : SafeBuffer
    {
        internal SafeHGlobalBuffer(IntPtr memory) : base(true)
        {
            SetHandle(memory);
        }

        public T ToStructure<T>() where T : struct
        {
            return Read<T>(0);
        }

        public T[] ToArray<T>(int count) where T : struct
        {
            var array = new T[count];
            ReadArray(0, array, 0, count);
            return array;
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
