/*
 * Keeps a byte array pinned in memory for the object's lifetime and overwrites it with zeros on
 * disposal. Because the array is pinned, the garbage collector does not move it and leave stray
 * copies.
 */
using System;
using System.Runtime.InteropServices;

namespace MELRERO.Core.Security {
    //https://msdn.microsoft.com/en-us/library/system.gchandle.free(v=vs.110).aspx
    public sealed class ZeroMemoryByteArray:IDisposable {
        private byte[] _data;
        private GCHandle _gch;

        public ZeroMemoryByteArray(int size) {
            _data = new Byte[size];
            _gch = GCHandle.Alloc(_data, GCHandleType.Pinned);
        }

        public ZeroMemoryByteArray(Byte[] data) {
            Argument.NotNull(data, "data");
            // The caller's own array is pinned and later zeroed; no copy is made.
            _data = data;
            _gch = GCHandle.Alloc(_data, GCHandleType.Pinned);
        }//ctor

        public Byte[] Value {
            get {
                if (_data == null) {
                    throw new ObjectDisposedException(GetType().Name);
                }//if
                return _data;
            }
        }//Value

        public void Dispose() {
            // A second Dispose returns here, so the handle is freed once only.
            if (_data == null) {
                return;
            }//if
            // The array is zeroed before the handle is freed, while it is still pinned.
            Array.Clear(_data, 0, _data.Length);
            _data=null;
            _gch.Free();
        }//Dispose()
    }//ZeroMemoryByteArray
}//ns
