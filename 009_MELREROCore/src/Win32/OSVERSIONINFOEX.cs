/*
 * Win32 OSVERSIONINFOEX layout filled by GetVersionEx.
 */
using System.Runtime.InteropServices;

namespace MELRERO.Core.Win32
{
    /// <summary>
    /// Sequential layout with the Unicode character set makes szCSDVersion marshal inline as 128
    /// UTF-16 characters, matching the wide-character form of the native structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct OSVERSIONINFOEX
    {
        /// <summary>
        /// Set this to Marshal.SizeOf of the structure before calling GetVersionEx, which reads it
        /// to tell which structure layout it was given.
        /// </summary>
        public uint dwOSVersionInfoSize;
        public uint dwMajorVersion;
        public uint dwMinorVersion;
        public uint dwBuildNumber;
        public uint dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public ushort wServicePackMajor;
        public ushort wServicePackMinor;
        public ushort wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }
}
