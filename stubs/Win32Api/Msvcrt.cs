/*
 * Stands in for msvcrt.dll memcmp (Windows only): compares count bytes, giving the difference of the
 * first differing pair.
 */
using System;

namespace Win32Api
{
    internal static class Msvcrt
    {
        public static int memcmp(byte[] b1, byte[] b2, IntPtr count)
        {
            for (long i = 0; i < count.ToInt64(); i++)
            {
                if (b1[i] != b2[i])
                {
                    return b1[i] - b2[i];
                }
            }
            return 0;
        }
    }
}
