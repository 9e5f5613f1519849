/*
 * Owns a block of unmanaged memory (HGlobal) holding native structures and data.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace MELRERO.Core.Win32
{
    internal sealed class SafeHGlobalHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal SafeHGlobalHandle(IntPtr memory) : base(true)
        {
            SetHandle(memory);
        }

        /// <summary>Allocates size bytes, zero-filled.</summary>
        public static SafeHGlobalHandle Allocate(int size)
        {
            var result = new SafeHGlobalHandle(Marshal.AllocHGlobal(size));
            Marshal.Copy(new byte[size], 0, result.handle, size);
            return result;
        }

        /// <summary>Copies a blittable structure into a new block of its size.</summary>
        public static SafeHGlobalHandle FromStructure(object structure)
        {
            var result = Allocate(Marshal.SizeOf(structure));
            Marshal.StructureToPtr(structure, result.handle, false);
            return result;
        }

        public T ToStructure<T>()
        {
            return Marshal.PtrToStructure<T>(handle);
        }

        public byte[] ToArray(int length)
        {
            var bytes = new byte[length];
            Marshal.Copy(handle, bytes, 0, length);
            return bytes;
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
