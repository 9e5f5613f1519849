/*
 * Stand-in for the thread's Win32 last-error value (SetLastError): the replacements below set it so
 * that Marshal.GetLastWin32Error returns what the Windows function would have left there.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Win32Api
{
    internal static class LastError
    {
        private static readonly MethodInfo _setLastWin32Error =
            typeof(Marshal).GetMethod("SetLastWin32Error", BindingFlags.NonPublic | BindingFlags.Static);

        public const int ERROR_INVALID_PARAMETER = 87;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_MORE_DATA = 234;
        public const int ERROR_NONE_MAPPED = 1332;

        /// <summary>Sets the last error and returns false, the usual failure result.</summary>
        public static bool Fail(int error)
        {
            _setLastWin32Error.Invoke(null, new object[] { error });
            return false;
        }

        /// <summary>Copies a value into a caller's character buffer the way Win32 name functions do:
        /// on a short buffer the needed size (with the terminator) comes back with ERROR_MORE_DATA,
        /// on success the size is the count of characters written without the terminator.</summary>
        public static bool CopyOut(string value, char[] buffer, ref uint size, int shortBufferError)
        {
            if (buffer == null || size < value.Length + 1 || buffer.Length < value.Length + 1)
            {
                size = (uint)value.Length + 1;
                return Fail(shortBufferError);
            }
            value.CopyTo(0, buffer, 0, value.Length);
            buffer[value.Length] = '\0';
            size = (uint)value.Length;
            return true;
        }
    }
}
